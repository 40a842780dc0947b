/*
 * Tests game start, sign-in, loading of the server's state, the command queue and session upkeep
 * against the running server. Each test starts the village through the host, then inspects the
 * scene, the player's data and the server log. Two pacing helpers share the frame loop: Skip runs
 * one game second per frame to reach long timeouts quickly, and Wait runs real-time frames to let
 * socket traffic arrive. Tests that quit reset the quitting flag and abort the socket afterwards
 * so that later tests can run. StartCmdQueueTests checks the queue's id rules without a server.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using GarnoVik.Game;
using UnityEngine;
using Xunit;

public class StartTests : GameWorld
{
    public StartTests(ServerFixture server) : base(server) { }

    [Fact]
    public void TheGameSignsUpLoadsTheVillageAndSignsInAgainOnTheNextStart()
    {
        StartVillage();
        Assert.True(VillageLoaded());
        var names = new System.Collections.Generic.List<string>();
        // The loaded village must contain a Town Hall, a Cannon and exactly five Walls.
        foreach (Building b in BattleMap.Instance.getAllBuidings()) names.Add(b.buildingModel.Name);
        Assert.Contains("Town Hall", names);
        Assert.Contains("Cannon", names);
        Assert.Equal(5, names.FindAll(n => n == "Wall").Count);
        Assert.True(RunUntil(() => server.Lines().Contains("io authenticate")));
        // The sign-up leaves the user id in local storage; the second start reads it from there.
        string uid = SaveSys.getString(SaveSys.Persistent.LOGIN_USER_ID.ToString(), "", SaveSys.Mode.Local);
        Assert.NotEqual("", uid);

        PlayerLoop.Reset();
        // Sign-ups are counted before the restart so that any from earlier tests in the same log
        // do not matter.
        int signUps = Count(server.Lines(), "POST /signup");
        StartVillage();
        Assert.True(VillageLoaded());
        Assert.Equal(signUps, Count(server.Lines(), "POST /signup"));
        // Two logins with the same uid, one per start, and no new sign-up.
        Assert.Equal(2, Count(server.Lines(), "POST /login uid=" + uid + " "));
    }

    [Fact]
    public void TheLoadedVillageIsTheStateTheServerSent()
    {
        StartVillage();
        var client = Client.getClientSingleton();
        var get = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, HttpClient.getServerUrl() + "/state");
        // The state is fetched with the client's own uid, token and session headers, so it is this
        // player's.
        foreach (var h in new[] { "uid", "token", "session" }) get.Headers.Add(h, client.headers[h]);
        var state = JsonNode.Parse(new System.IO.StreamReader(new System.Net.Http.HttpClient().Send(get).Content.ReadAsStream()).ReadToEnd());
        var bm = state["bm"];

        var entities = GarnoVik.BattleMapGameEntity.getAllEntities();
        // Every building, trap and element in the state, and nothing else, is an entity in the
        // scene.
        Assert.Equal(bm["b"].AsArray().Count + bm["t"].AsArray().Count + bm["e"].AsArray().Count, entities.Count);
        foreach (var e in bm["b"].AsArray().Concat(bm["t"].AsArray()).Concat(bm["e"].AsArray()))
        {
            var entity = entities.Single(x => x.ID == Num(e["i"]));
            Assert.Equal(Num(e["t"]), (int)entity.getCommonModel().getTID());
            // Only entries that carry a level are checked against one.
            if (e["l"] != null) Assert.Equal(Num(e["l"]), entity.getCommonModel().getLevel());
            Assert.Equal((Num(e["x"]), Num(e["y"])), (entity.getCell().x, entity.getCell().y));
        }
        // The first defence unit entry must be a DefenseArmy entity whose squad is full.
        var army = (DefenseArmy)entities.Single(x => x.ID == Num(bm["du"][0]["i"]));
        Assert.Equal(Num(bm["du"][0]["t"]), (int)army.getUnitModel().TID);
        Assert.NotEmpty(army.getSquad());
        Assert.Equal(army.getMaxUnits(), army.getSquad().Count);

        var player = Singleton<DataPersistent>.Instance.getMainPlayer();
        var pi = state["pi"];
        Assert.Equal((string)pi["pn"], player.getPlayerInfo().getPlayerName());
        Assert.Equal((Num(pi["g"]), Num(pi["f"]), Num(pi["ge"])), (player.getResourceM().getCurrentValue(EResource.GOLD),
            player.getResourceM().getCurrentValue(EResource.FOOD), player.getResourceM().getCurrentValue(EResource.GEMS)));
        int troops = 0;
        // Troop counts are summed through the attack system's iterator and compared with the
        // counts in the state.
        for (var it = player.getAttackSys().getCurUnitsIter(); it.hasNext();) troops += ((UnitProfiles.UnitP)it.next()).count;
        Assert.Equal(state["au"].AsArray().Sum(u => Num(u["c"])), troops);
        foreach (var r in state["ri"].AsArray()) Assert.Equal(Num(r["l"]), player.getReserachInfo().getLevel((TID)Num(r["t"])));
    }

    [Fact]
    public void CommandsReachTheServerAndTheirAnswersTheirCallbacks()
    {
        StartVillage();
        string uid = Client.getClientSingleton().getID();
        ClientAction answered = null;
        // The callback only runs when the server's answer arrives.
        Client.sendCmd(CMD.IdToCell, a => answered = a, "npc1");
        Client.sendCmd(CMD.AddResource, "5", "0", "0", "0");
        // Waiting for both the callback and the log line covers the command that has no callback.
        Assert.True(RunUntil(() => answered != null && server.Lines().Contains("cmd AddResource uid=" + uid + " ")));
        Assert.Contains("cmd IdToCell uid=" + uid + " args=[\"npc1\"]", server.Lines());
        Assert.Contains("cmd AddResource uid=" + uid + " args=[\"5\",\"0\",\"0\",\"0\"]", server.Lines());
        Assert.True(answered.success());
        Assert.Equal("700", answered.getResponse()["m"]["x"].Value);
    }

    [Fact]
    public void ACommandWhoseIdIsNotValidWaitsInItsObjectsQueueUntilTheObjectsNextCommandIsAnswered()
    {
        StartVillage();
        string uid = Client.getClientSingleton().getID();
        var building = BattleMap.Instance.getAllBuidings()[0];
        string id = building.ID.ToString();
        // The array is passed as the command's arguments; "0" is not a valid id, so the command
        // waits in the building's queue.
        string[] collect = { "0" };
        Client.sendCmd(CMD.CollectResources, building, collect);
        // "-1" stays invalid and must never be sent.
        Client.sendCmd(CMD.BoostBuilding, building, "-1");
        Client.sendCmd(CMD.ClearObstacle, (object)null, "0");       // no object to wait in: dropped
        Client.sendCmd(CMD.MoveBuilding, building, "[]");            // no id to check: sent; the queue is retried, still not valid
        Assert.True(RunUntil(() => server.Lines().Contains("cmd MoveBuilding uid=" + uid + " ")));

        // The assertion below expects the queued CollectResources to go out with this new id.
        collect[0] = id;                                              // the id became valid
        // A command with a valid id is answered, and that answer retries the building's queue.
        Client.sendCmd(CMD.FinishNowBuilding, building, id);
        Assert.True(RunUntil(() => server.Lines().Contains("cmd CollectResources uid=" + uid + " ")));
        Assert.Contains("cmd CollectResources uid=" + uid + " args=[\"" + id + "\"]", server.Lines());
        // Fifteen more frames give any wrongly sent command time to show up in the log.
        RunUntil(() => false, 15);
        Assert.DoesNotContain("cmd BoostBuilding uid=" + uid + " ", server.Lines());
        Assert.DoesNotContain("cmd ClearObstacle uid=" + uid + " ", server.Lines());
    }

    [Fact]
    public void AnIdlePlayerIsAskedIfStillThereWithoutAnAnswerIsDisconnectedAndReconnects()
    {
        StartSession();
        string uid = Client.getClientSingleton().getID();
        // Skip runs one game second per frame, so 400 frames reach the idle timeout quickly.
        Assert.True(Skip(() => Host("dump ModalPanel").Contains("Title: Are you still there?"), 400));
        // Reads the "o" value of each heartbeat NodeUpdate that the player sent for its own node.
        long[] Online() => System.Text.RegularExpressions.Regex.Matches(server.Lines(),     // the heartbeat: its node online until "o"
            "io NodeUpdate uid=" + uid + " \\{\"i\":\"" + uid + "\".*\"n\":\\{\"o\":\"(\\d+)\"").Select(m => long.Parse(m.Groups[1].Value)).ToArray();
        Assert.True(Wait(() => Online().Length == 3));                  // every 110 s
        // Consecutive heartbeat values differ by 110 or 111.
        Assert.All(Online().Zip(Online().Skip(1), (a, b) => b - a), d => Assert.InRange(d, 110, 111));
        Assert.True(Skip(() => Host("dump ModalPanel").Contains("Title: Disconnected"), 40));
        Assert.True(Wait(() => server.Lines().Contains("io disconnect uid=" + uid)));

        Host("click ModalPanel/Panel/Button");
        // Clicking the dialog button reconnects, which is seen as a second login with the same
        // uid.
        Assert.True(Wait(() => VillageLoaded() && Count(server.Lines(), "POST /login uid=" + uid + " ") == 2));
    }

    [Fact]
    public void AnAnswerKeepsTheSessionAShortPauseMovesTheClockOnALongOneReloads()
    {
        StartSession();
        string uid = Client.getClientSingleton().getID();
        Assert.True(Skip(() => Host("dump ModalPanel").Contains("Are you still there?"), 400));
        Host("click ModalPanel/Panel/Button");
        // Answering the question leaves no dialog open for the next 60 game seconds.
        Assert.False(Skip(() => Host("dump ModalPanel").Contains("Title:"), 60));

        var clock = SingletonEntity<GlobalTimePlanner>.Instance;
        double before = clock.nowSec();
        Host("pause 30");                                               // the app in the background: no frame, only the real time passes
        // The game clock moves on by the 30 paused seconds once, compared at one decimal place,
        // and the session is still alive.
        Assert.Equal(30, clock.nowSec() - before, 1);                  // the paused time, once
        Assert.False(Wait(() => server.Lines().Contains("io disconnect uid=" + uid), 1000));

        // A 61-second pause is long enough to cause a reload; it happens after a disconnect and a
        // new login.
        Host("pause 61");
        Assert.True(Wait(() => VillageLoaded() && Count(server.Lines(), "POST /login uid=" + uid + " ") == 2));
        Assert.Contains("io disconnect uid=" + uid, server.Lines());
    }

    [Fact]
    public void AServerNoticeShowsTheShutdownTimeAndThenDisconnects()
    {
        StartSession();
        string uid = Client.getClientSingleton().getID();
        // The shutdown is 270 seconds away, which the alert shows as 5 minutes.
        Notify("{\"t\":270001,\"ct\":" + (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 270) + "}");
        Assert.True(RunUntil(() => Host("dump BothGUIManager/AlertMessages").Contains("The server shuts down for maintenance in 5 minutes")));
        Notify("{\"t\":270002}");
        Assert.True(Wait(() => server.Lines().Contains("io disconnect uid=" + uid)));
        Assert.True(Skip(() => Host("dump ModalPanel").Contains("Title: Disconnected"), 10));
    }

    [Fact]
    public void EscapeAsksToQuitCancelClosesTheQuestionAcceptQuits()
    {
        const string dialog = "BothGUIManager/ConfirmationDialog", buttons = dialog + "/Dialog/Content/TwoButtons/";
        StartVillage();
        var socket = UnityEngine.Object.FindObjectOfType<GameClientSocket>();
        try
        {
            Assert.Contains("Text: Do you want to quit the game?", Host("key Escape", "dump " + dialog));
            // The dialog is gone 15 frames after Decline.
            Assert.Contains("nothing at " + dialog, Host("click " + buttons + "ButtonDecline", "frames 15", "dump " + dialog));
            Assert.Contains("Text: Do you want to quit the game?", Host("key Escape", "dump " + dialog));
            Host("click " + buttons + "ButtonAccept");
            Assert.True(PlayerLoop.QuitRequested);
            Assert.True(GameApplication.quitting);
        }
        finally
        {
            GameApplication.quitting = false;   // a process that quits ends: here the next test goes on
            // The socket is aborted so that the quit test leaves no session open.
            socket.abort();
        }
    }

    [Fact]
    public void QuittingDuringAnAttackEndsTheBattle()
    {
        StartVillage();
        SceneManager.Instance.loadBigMapScene();                      // an army goes to a camp on the world map and attacks it
        Assert.True(RunUntil(() => BigMap.Instance.getGraph().getNodeInfo("pve1") != null && !SceneManager.Instance.isLoadingScene()));
        var camp = BigMap.Instance.getGraph().getNodeInfo("pve1").cell;
        TouchController.Instance.getTouchOnBigMap().selectNodeAt(camp);
        // Choosing Attack starts a move; finishNowMove makes the army arrive right away.
        PVEBigMapNodeSelected.getCurrent().choose(PVEBigMapNodeSelected.Option.Attack);
        var move = DataPersistent.Instance.getMainPlayer().getAttackSys().getMoveInfo();
        BigMap.Instance.getMoveController().finishNowMove(move.moveID);
        Assert.True(RunUntil(() => move.moveState == BigMapMoveInfo.MoveState.WaitAtDest));
        // The node is selected again so that its options change to EnterBattle now that the army
        // is waiting there.
        TouchController.Instance.getTouchOnBigMap().removeNodeSelection(camp);
        TouchController.Instance.getTouchOnBigMap().selectNodeAt(camp);
        PVEBigMapNodeSelected.getCurrent().choose(PVEBigMapNodeSelected.Option.EnterBattle);
        Assert.True(RunUntil(() => SceneManager.Instance.isAttack() && !SceneManager.Instance.isLoadingScene()));
        var battle = BattleMap.Instance.getAttackManager().getBattleController();
        string uid = Client.getClientSingleton().getID();
        var socket = UnityEngine.Object.FindObjectOfType<GameClientSocket>();
        try
        {
            Assert.False(battle.isBattleEnded());
            // The battle is ended as part of the quit call, before any frame runs; EndBattle
            // reaches the server afterwards.
            Application.Quit();
            Assert.True(battle.isBattleEnded());
            Assert.True(Wait(() => server.Lines().Contains("cmd EndBattle uid=" + uid + " ")));
        }
        finally
        {
            GameApplication.quitting = false;
            socket.abort();
        }
    }

    // The village, and the session upkeep started (all start tasks done, the socket authenticated).
    void StartSession()
    {
        StartVillage();
        // The status component turns on only after start-up, which is the point where session
        // upkeep begins.
        Assert.True(RunUntil(() => GameObject.Find("GarnoVikGameClientStatus").GetComponent<GameClientStatus>().enabled));
    }

    // Game time runs at one second a frame, no longer paced by the wall clock, until cond holds or the seconds pass.
    static bool Skip(Func<bool> cond, int seconds)
    {
        // Game time is no longer tied to the wall clock, and each frame is one second, so the
        // seconds limit is also a count of frames.
        PlayerLoop.RealTime = false;
        Time.captureDeltaTime = 1;
        try { return RunUntil(cond, seconds); }
        finally { Time.captureDeltaTime = 1f / 30; }
    }

    // Frames of 1/30 s each about 1/30 s apart (game time is ahead of the wall clock after a Skip), until cond or ms pass.
    static bool Wait(Func<bool> cond, int ms = 10000)
    {
        PlayerLoop.RealTime = false;
        // Real sleeps between frames give the server time to answer.
        for (var clock = Stopwatch.StartNew(); !cond() && clock.ElapsedMilliseconds < ms; Thread.Sleep(30)) PlayerLoop.RunFrame();
        return cond();
    }

    static void Notify(string body) =>
        new System.Net.Http.HttpClient().PostAsync(HttpClient.getServerUrl() + "/notify", new System.Net.Http.StringContent(body)).Wait();

    static int Num(JsonNode n) => int.Parse((string)n);

    /// <summary>
    /// Counts non-overlapping occurrences by the length removed: each of the 3 matches of an
    /// 8-character string removes 8 characters, so 24 / 8 = 3.
    /// </summary>
    static int Count(string s, string what) => (s.Length - s.Replace(what, "").Length) / what.Length;
}

public class StartCmdQueueTests : TestWorld
{
    /// <summary>
    /// 99999999999 is a whole number above zero but is rejected along with zero, negatives and
    /// text.
    /// </summary>
    [Theory]
    [InlineData("12", true)]
    [InlineData("1", true)]
    [InlineData("0", false)]
    [InlineData("-3", false)]
    [InlineData("abc", false)]
    [InlineData("99999999999", false)]
    public void AnIdIsValidWhenItIsAWholeNumberAboveZero(string id, bool valid)
    {
        Assert.Equal(valid, CmdQueue.isIdValid(new SendCmd(null, CMD.UpgradeBuilding, (ClientAction.ActionComplete)null, id)));
    }

    [Fact]
    public void OnlyCommandsOnAnObjectOfTheVillageNeedAValidId()
    {
        // Commands on buildings, units, items, the Town Hall and traps wait for a valid id; moves,
        // resources, spells, battles and names do not.
        foreach (var cmd in new[] { CMD.UpgradeBuilding, CMD.CollectResources, CMD.TrainUnit, CMD.UseItem, CMD.RepairTownHall, CMD.CancelTrap })
            Assert.True(CmdQueue.requieresValidateId(cmd), cmd.ToString());
        foreach (var cmd in new[] { CMD.MoveBuilding, CMD.AddResource, CMD.SetSpell, CMD.CreateMove, CMD.EndBattle, CMD.ChangeName })
            Assert.False(CmdQueue.requieresValidateId(cmd), cmd.ToString());
    }
}
