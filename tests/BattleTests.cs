/*
 * Drives the game end to end against a server fixture: each test starts the village or the world
 * map, feeds the host text commands (taps, clicks, frame counts, dumps) and checks three things:
 * what the game shows, its model objects, and the commands the server logged. Server lines are
 * read only from the offset taken when the test class is built, and the main player's uid is
 * rewritten to ME, so expectations need no id. Enter is the shared path from the village to an
 * attack or scout scene, and TapOn turns a grid cell into the screen tap the host takes. The later
 * tests call the battle rules (stars, crowns, countdown, items, state checks) directly, without a
 * scene.
 */
using System;
using System.Linq;
using GarnoVik.MemStream;
using GarnoVik.Replay;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>Attack and scout an enemy base from the world map, spells, the end of a battle, replays and the defense alert.</summary>
public class BattleTests : GameWorld
{
    readonly int from;
    /// <summary>
    /// The fixture's log already holds earlier output, so its length now marks where this test's
    /// lines begin.
    /// </summary>
    public BattleTests(ServerFixture s) : base(s) { from = s.Lines().Length; }

    /// <summary>What the server has printed in this test, the main player's uid as "ME".</summary>
    // A second start, once the server knows the village has shown (UpdateAreaQuests): Bob's attack comes with it.
    void Restart()
    {
        Assert.True(RunUntil(() => Lines().Contains("cmd UpdateAreaQuests uid=ME")));
        PlayerLoop.Reset();
        StartVillage();
    }

    /// <summary>
    /// Counts the main player's logged SpawnUnit lines since the test began, one per unit sent; the
    /// spell test uses it to tell sent units from summoned ones.
    /// </summary>
    int SpawnUnits() => Lines().Split('\n').Count(l => l.Contains("cmd SpawnUnit uid=ME"));

    /// <summary>
    /// Takes the server log past the saved offset and turns uid=&lt;main player id&gt; into uid=ME;
    /// the \b keeps a longer id from matching, so with id 12 the text uid=123 stays as it is.
    /// </summary>
    string Lines() => System.Text.RegularExpressions.Regex.Replace(server.Lines().Substring(from), "uid=" + DataPersistent.Instance.getMainPlayer().getPlayerInfo().getPlayerID() + @"\b", "uid=ME");

    /// <summary>
    /// Looked up on every read, so it follows whichever battle scene is loaded, a replay's
    /// included.
    /// </summary>
    static BattleManager Battle => BattleMap.Instance.getAttackManager();

    /// <summary>The village, then the world map: the node's option sends the army (scout), which arrives (the server's
    /// FinishNowMove event, without the wait), and the node's enter option opens its attack (scout) scene.</summary>
    void Enter(string node, string send, string enter, Action<Player> setUp = null)
    {
        StartVillage();
        // The set-up runs in the village before the map opens, so whatever it buys or levels is in
        // place when the battle builds its army and spells.
        setUp?.Invoke(DataPersistent.Instance.getMainPlayer());
        Host("click GUIManager/HUD/Buttons/MapButton");
        // The node's info can be missing until the map has loaded, so the wait checks both before
        // the cell is read.
        Assert.True(RunUntil(() => BigMap.Instance.getGraph().getNodeInfo(node) != null && !SceneManager.Instance.isLoadingScene()));
        Point cell = BigMap.Instance.getGraph().getNodeInfo(node).cell;
        Host(TapOn(cell, Constants.BIG_MAP_GRID_SPACE), "click BigMap/NodeOptions/" + send);
        var player = DataPersistent.Instance.getMainPlayer();
        // An attack and a scout travel as separate moves, so the move to finish is picked by the
        // option that was clicked.
        var move = send == "Attack" ? player.getAttackSys().getMoveInfo() : player.getScoutSys().getMoveInfo();
        // Finishing the move now skips the travel time; the wait after it lets the arrival reach
        // WaitAtDest before the enter option is tapped.
        BigMap.Instance.getMoveController().finishNowMove(move.moveID);
        Assert.True(RunUntil(() => move.moveState == BigMapMoveInfo.MoveState.WaitAtDest));
        Host(TapOn(cell, Constants.BIG_MAP_GRID_SPACE), "click BigMap/NodeOptions/" + enter);
        // The attack or scout scene counts as open once nothing is loading and the map scene is
        // gone.
        Assert.True(RunUntil(() => !SceneManager.Instance.isLoadingScene() && !SceneManager.Instance.isBigMapScene()));
    }

    static string TapOn(Point cell, GridSpace space)
    {
        // Adds half of both step vectors to the cell's grid position to aim at the cell's middle,
        // then asks the main camera for its pixel; with orthographicSize 5 on a 600-pixel-high
        // screen, a point one world unit right of the camera lands 60 pixels right of the screen's
        // center.
        Vector3 p = Camera.main.WorldToScreenPoint(GridExtensions.gridSpaceToWorldSpace(cell.x, cell.y, space) + (space.xStep + space.yStep) * 0.5f);
        // Rounded to whole pixels and formatted invariantly, so the command text reads the same
        // under any culture.
        return FormattableString.Invariant($"tap {p.x:0} {p.y:0}");
    }

    /// <summary>
    /// Battle cells use the battle map's grid, while Enter taps map nodes in the big map's grid.
    /// </summary>
    static string Tap(int x, int y) => TapOn(new Point(x, y), Constants.BATTLE_MAP_GRID_SPACE);

    [Fact]
    public void AnAttackFromTheMapDeploysTroopsByTapOutsideTheProtectedArea()
    {
        Enter("pve1", "Attack", "EnterBattle");
        // A map attack opens in attack mode, not scout or replay mode.
        Assert.IsType<BattleAttackMode>(Battle.getBattleMode());
        Assert.Equal(19, BattleMap.Instance.getAllBuidings().Count);
        string screen = Host("dump GUIManager/Battle");
        Assert.Contains("0: > Footman x5", screen);
        Assert.Contains("Send your army: 30s", screen);

        Host(Tap(70, 70));                      // on the town hall: protected
        Assert.False(Battle.getBattleController().isBattleStarted());
        // Deploys at 30,100, selects item 1 and deploys it at 30,104; the 60 frames give the game
        // time to report the start.
        Host(Tap(30, 100), "click GUIManager/Battle/Items/1", Tap(30, 104), "frames 60");
        Assert.True(Battle.getBattleController().isBattleStarted());
        // Each of the two items has spawned once, one for each tap outside the protected area.
        Assert.Equal(new[] { 1, 1 }, Battle.getAttackItems().getItems().Select(i => i.getSpawnCount()));
        Assert.Contains("cmd StartBattle uid=ME args=[\"pve1\"]", Lines());
        // The last two args of each SpawnUnit are the tapped cell, which ties each item's unit to
        // its own tap.
        Assert.Contains("cmd SpawnUnit uid=ME args=[\"90000\",\"1\",\"30\",\"100\"]", Lines());
        Assert.Contains("cmd SpawnUnit uid=ME args=[\"90001\",\"1\",\"30\",\"104\"]", Lines());
        Assert.Contains("io NodeUpdate uid=ME {\"i\":\"pve1\"", Lines());
        Host("click GUIManager/Battle/EndButton");

        // The node's under-attack window (made short here) ends at home, where the battle's load has taken the node out of
        // the registry; the next attack's window is set up again.
        var graph = BigMap.Instance.getGraph();
        var clock = SingletonEntity<GlobalTimePlanner>.Instance;
        // Waits until the node's under-attack timer is running, which the attack starts.
        Assert.True(RunUntil(() => !clock.isComplete(graph.getNodeInfo("pve1").underAttack), 60));
        // Moves the window's end 5 seconds ahead, so it runs out while the player is back home.
        Assert.True(graph.updateNodeById("pve1", new BigMapNodeInfo(graph.getNodeInfo("pve1")) { underAttack = clock.nowSec() + 5 }));
        Host("click GUIManager/Battle/ReturnButton", "frames 30", "click GUIManager/HUD/Buttons/HomeButton");
        Assert.True(RunUntil(VillageLoaded));
        Assert.Contains("No receiver with id " + graph.getNode("pve1").getID(), Host("frames 300"));
        // A 15-second window this time, long enough to still be running once the map has reopened
        // and its nodes have registered.
        Assert.True(graph.updateNodeById("pve1", new BigMapNodeInfo(graph.getNodeInfo("pve1")) { underAttack = clock.nowSec() + 15 }));
        Host("click GUIManager/HUD/Buttons/MapButton");                  // the map's nodes get their timers again
        Assert.True(RunUntil(() => SceneManager.Instance.isBigMapScene() && !SceneManager.Instance.isLoadingScene()));
        // The 450 frames go past the window's end; with the map open, the message finds its node.
        Assert.DoesNotContain("No receiver with id", Host("frames 450"));
    }

    [Fact]
    public void TheEndButtonEndsTheBattleSendsTheResultAndTheArmyHomeWithItsLosses()
    {
        Enter("pve1", "Attack", "EnterBattle");
        // Two footmen go down, and the battle is ended by hand after 150 frames.
        Host(Tap(30, 100), Tap(30, 102), "frames 150", "click GUIManager/Battle/EndButton");
        var info = Battle.getBattleController().getBattleInfo();
        string screen = Host("dump GUIManager/Battle/Result");
        // The screen shows the destroyed share as a rounded percent, so 0.456 shows as 46%.
        Assert.Contains("Destruction: Total destruction " + Mathf.RoundToInt(info.getCurPercentageDestroyed() * 100) + "%", screen);
        Assert.Contains("Gold: " + info.getCurResourceReward(EResource.GOLD), screen);
        int gold = info.getCurResourceReward(EResource.GOLD);   // a storage hit after the end adds nothing
        GarnoVik.BattleMapGameEntity.onResourceStolen(BattleMap.Instance.getAllBuidings().OfType<BuildingResource>().First(b => b.resourceModel.TID == TID.TID_GOLD), 7);
        Assert.Equal(gold, info.getCurResourceReward(EResource.GOLD));
        Assert.True(RunUntil(() => Lines().Contains("cmd EndBattle")));
        // The EndBattle args carry the result as JSON inside a string, so its quotes show up
        // escaped with backslashes in the log line.
        string end = Lines().Split('\n').First(l => l.StartsWith("cmd EndBattle"));
        Assert.Contains("\\\"s\\\":\\\"" + info.getCurStars() + "\\\"", end);
        // The single unit entry names 90000 with a count of 2, matching the two taps.
        Assert.Contains("\\\"u\\\":[{\\\"t\\\":\\\"90000\\\",\\\"l\\\":\\\"1\\\",\\\"s\\\":\\\"2\\\"}]", end);
        var home = DataPersistent.Instance.getMainPlayer().getAttackSys().getMoveInfo();
        // After the end, the attack's move points home: its destination is the player's own id.
        Assert.Equal(DataPersistent.Instance.getMainPlayer().getPlayerInfo().getPlayerID(), home.nodeDestinationID);
        Assert.Equal(3, home.army.getUnitPrototype(TID.TID_FOOTMAN, 1).count);   // 5 sent, 2 put down

        Host("click GUIManager/Battle/ReturnButton");
        Assert.True(RunUntil(() => SceneManager.Instance.isBigMapScene() && !SceneManager.Instance.isLoadingScene()));
        // Home while the army is away (the state loads again), then its arrival on the map: 3 footmen, at the next start too.
        Host("click GUIManager/HUD/Buttons/HomeButton");
        Assert.True(RunUntil(VillageLoaded));
        Host("click GUIManager/HUD/Buttons/MapButton");
        Assert.True(RunUntil(() => SceneManager.Instance.isBigMapScene() && !SceneManager.Instance.isLoadingScene()));
        var army = DataPersistent.Instance.getMainPlayer().getAttackSys();
        // Finishing the move skips the walk home; the army's count must hold through the arrival
        // and the restart that follows.
        BigMap.Instance.getMoveController().finishNowMove(army.getMoveInfo().moveID);
        Assert.True(RunUntil(() => army.isAtMyBase()));
        Assert.Equal(3, army.getUnitProfiles().getUnitPrototype(TID.TID_FOOTMAN, 1).count);
        PlayerLoop.Reset();
        StartVillage();
        Assert.Equal(3, DataPersistent.Instance.getMainPlayer().getAttackSys().getUnitProfiles().getUnitPrototype(TID.TID_FOOTMAN, 1).count);
    }

    [Fact]
    public void ScoutingShowsTheBaseWithItsTrapsHiddenAndDeploysNothing()
    {
        Enter("pve1", "Scout", "EnterScout");
        Assert.IsType<BattleScoutMode>(Battle.getBattleMode());
        // Scouting has no attack items, so there is nothing to deploy.
        Assert.Null(Battle.getAttackItems());
        Assert.Equal(3, BattleMap.Instance.getAllTraps().Count);
        // The traps stay on the map, but their sprites have zero alpha.
        Assert.All(BattleMap.Instance.getAllTraps(), t => Assert.Equal(0f, t.transform.Search("Sprite").GetComponent<SpriteRenderer>().color.a));
        Host(Tap(30, 100), "frames 30");
        // A tap that would deploy in an attack adds no unit here and starts no battle on the
        // server.
        Assert.Equal(0, BattleMap.Instance.getAttackerTeam().getNumUnits());
        Assert.DoesNotContain("cmd StartBattle", Lines());
        // The return button leads back to the map instead of ending a battle.
        Assert.Equal("ReturnButton: Go to map", Host("dump GUIManager/Battle/ReturnButton").Trim());
    }

    [Fact]
    public void SpellsEquippedInTheSpellHouseAreCastByTapWithTheirManaAndAnAntiMagicTowerRefusesItsCells()
    {
        // The path prefix of the spell dialog's parts, shared by the clicks below.
        const string Spells = "GUIManager/BuildingDialogs/SpellDialog/Dialog/Content/";
        Enter("pve1", "Attack", "EnterBattle", player =>
        {
            player.getResourceM().modifyCurrentValue(EResource.EXPERIENCE, 80); // player level 3: the town hall's level 2, which unlocks rage
            player.getResourceM().setCurrentValue(EResource.GOLD, 2500);
            ArmyTests.LevelUp(ArmyTests.B("Town Hall"));
            // Opens the spell house's spell dialog, fills its mana at once and confirms in the
            // dialog that follows.
            Host("frames 8", ArmyTests.Tap(ArmyTests.B("Spell House")), "frames 3", "click GUIManager/BuildingsButtons/Buttons/SpellsButton",
                "click " + Spells + "Mana/RechargeButton", "click " + Spells + "Mana/Production/FinishNowButton",
                "click BothGUIManager/ConfirmationDialog/Dialog/Content/OneButton/Button", "frames 3");
            // Chooses Heal and Rage in the book, fills slots 0 and 1, empties slot 1 again and
            // closes the dialog.
            Host("click " + Spells + "Book/List/Heal", "click " + Spells + "Book/List/Rage", "click " + Spells + "Battle/Slot0",
                "click " + Spells + "Battle/Slot1", "click " + Spells + "Battle/Slot1/Remove", "click GUIManager/BuildingDialogs/SpellDialog/Dialog/CloseButton");
            // Each change of the slots sends a SetSpell; all three lists must arrive, and the last
            // keeps only one spell, in the first slot.
            foreach (string slots in new[] { "30001\",\"30007\",\"0", "30007\",\"30001\",\"0", "30007\",\"0\",\"0" })
                Assert.True(RunUntil(() => Lines().Contains("cmd SetSpell uid=ME args=[\"" + slots + "\",\"0\"]")));
        });
        var items = Battle.getAttackItems();
        // The one equipped spell comes after the two unit items, as item 2.
        Assert.Equal(TID.TID_SPELL_EMPOWER, items.getItems()[2].getTID());
        Assert.Contains("2: Rage (15)", Host("frames 1", "dump GUIManager/Battle/Items"));

        // An anti-magic tower placed at 20,150 after the battle has loaded; the tap at 24,140
        // falls on cells it refuses.
        BattleMap.Instance.createAndAddBuilding(TID.TID_BUILDING_ANTI_MAGIC_TOWER, 1, new Point(20, 150), -1);
        Host("click GUIManager/Battle/Items/2", Tap(24, 140));
        Assert.Empty(BattleMap.Instance.getSpells());
        // 30,100 is outside the tower's reach, so this cast goes through.
        Host(Tap(30, 100), "frames 5");
        Assert.IsType<RageSpell>(Assert.Single(BattleMap.Instance.getSpells()));
        Assert.Equal(5, items.getCurrentMana());
        Host(Tap(30, 90));                      // 5 mana left: not enough for another
        Assert.Single(BattleMap.Instance.getSpells());
        // The cast is logged with the spell's numeric TID, 1, and the tapped cell.
        Assert.True(RunUntil(() => Lines().Contains("cmd CastSpell uid=ME args=[\"" + (int)TID.TID_SPELL_EMPOWER + "\",\"1\",\"30\",\"100\"]")));
        Host("click GUIManager/Battle/EndButton");
    }

    [Fact]
    public void AnAttackIsRecordedFrameByFrameAndSentWithTheEndOfTheBattle()
    {
        Enter("pve1", "Attack", "EnterBattle");
        // About 60 frames pass between the first tap and the end click: 40, then 20.
        Host(Tap(30, 100), "frames 40", Tap(30, 102), "frames 20", "click GUIManager/Battle/EndButton");
        JSONNode log = DataPersistent.Instance.getMainPlayer().getReplaySys().getMediaRecorder().getLongReplay();
        JSONArray frames = log["bi"]["sq"].AsArray;
        // The range allows for a few frames more around the taps and the end.
        Assert.InRange(frames.Count, 60, 64);
        // The first recorded frame holds the first tap as an action: 0, then the cell 30,100.
        Assert.Equal("[[0,30,100]]", frames[0]["a"].ToString().Replace(" ", ""));
        Assert.Equal(2, frames.Children.Count(f => f["a"] != null));
        // Every tenth frame carries an ms entry, the first included: (Count + 9) / 10 rounds up,
        // so 62 frames give 7.
        Assert.Equal((frames.Count + 9) / 10, frames.Children.Count(f => f["ms"] != null));
        // The log's defender part names the attacked node.
        Assert.Equal("pve1", log["dgs"]["pi"]["pid"].Value);
        Assert.True(RunUntil(() => Lines().Contains("cmd EndBattle")));
        // The EndBattle args embed this replay's id.
        Assert.Contains("\\\"ry\\\":{\\\"sry\\\":{\\\"i\\\":\\\"" + log["i"].Value, Lines());
    }

    [Fact]
    public void ARecordedAttackReplaysFromTheBattleLogToTheSameResult()
    {
        Enter("pve1", "Attack", "EnterBattle");
        // Footmen at the cannon and one on the chicken trap (its chicken is a new unit), until two have died: a dead troop's
        // unit comes back from the pool in the replay; then the defense army walks back to random cells of its camp.
        Host(Tap(140, 40), Tap(140, 42), Tap(142, 40), Tap(134, 132), "click GUIManager/Battle/Items/1", Tap(32, 100));
        // Runs until at least two troops have died, the case the replay has to rebuild from its
        // pool.
        Assert.True(RunUntil(() => BattleMap.Instance.getDeadCharacters().Count > 1, 2000));
        Host("frames 300", "click GUIManager/Battle/EndButton");
        Assert.True(RunUntil(() => Lines().Contains("cmd EndBattle")));
        var attacked = Battle.getBattleController().getBattleInfo();
        // The attack's result, kept as a tuple so the replay's result can be compared in one
        // assertion.
        var result = (attacked.getCurPercentageDestroyed(), attacked.getCurStars(), attacked.getCurResourceReward(EResource.GOLD));
        Host("click GUIManager/Battle/ReturnButton", "frames 30", "click GUIManager/HUD/Buttons/HomeButton");
        Assert.True(RunUntil(VillageLoaded));
        // The defense alert is dismissed first, then the battle log is opened.
        Host("click GUIManager/AlertBattleLog/Dialog/Content/OkButton", "click GUIManager/HUD/Buttons/BattleLogButton");
        Assert.Contains("Attacker: Player", Host("dump GUIManager/BattleLogDialog"));

        // Clicking the log's entry starts the replay; its host output is kept and scanned later
        // for mismatch messages.
        string output = Host("click GUIManager/BattleLogDialog/Dialog/Content/ListContainer/Scroll/List/battleLogElementPrefab(Clone)");
        Assert.True(RunUntil(() => SceneManager.Instance.isReplay() && !SceneManager.Instance.isLoadingScene()));
        Assert.IsType<BattleReplayMode>(Battle.getBattleMode());
        var replayed = Battle.getBattleController();
        output += Host("frames 800");
        Assert.True(replayed.isBattleEnded());
        // The replay must reach the same destruction, stars and gold as the attack.
        Assert.Equal(result, (replayed.getBattleInfo().getCurPercentageDestroyed(), replayed.getBattleInfo().getCurStars(), replayed.getBattleInfo().getCurResourceReward(EResource.GOLD)));
        Assert.DoesNotContain("differs from the recording", output);
        // A GET for the replay reached the server.
        Assert.Contains("req GET /replay uid=ME", Lines());
    }

    [Fact]
    public void TheVillageShowsTheDefensesSinceTheLastVisitUntilOk()
    {
        StartVillage();
        Assert.Equal("nothing at GUIManager/AlertBattleLog", Host("dump GUIManager/AlertBattleLog").Trim());   // not attacked yet
        Restart();                                                       // Bob attacked while the player was away
        string alert = Host("dump GUIManager/AlertBattleLog");
        Assert.Contains("Attacker: Bob", alert);
        Assert.Contains("Destruction: 62%", alert);
        Assert.Contains("LifesText: 2/3", alert);
        Assert.Contains("Crowns\n        Text: 10", alert.Replace("\r", ""));
        Assert.Contains("TopText: Your village was attacked", alert);
        Host("click GUIManager/AlertBattleLog/Dialog/Content/OkButton");
        Assert.Equal("nothing at GUIManager/AlertBattleLog", Host("dump GUIManager/AlertBattleLog").Trim());
        var replays = DataPersistent.Instance.getMainPlayer().getReplaySys();
        // OK hides the alert but leaves the replay marked NotSeen.
        Assert.Equal(ReplayLog.State.NotSeen, replays.getReplays()[0].getState());
        // No crowns are counted as lost in defenses.
        Assert.Equal(0, replays.getCrownsLostInDefenderBattles());
    }

    // The rules the jobs rest on.

    [Fact]
    public void EachDefenseOfHalfTheBaseTakesALifeAndMoreThanTheTownHallHadIsTheKickOut()
    {
        StartVillage();
        Restart();                                                       // the second start: Bob's attack
        // The alert is looked up as a child of GUIManager through Transform.Find, which also
        // reaches inactive children.
        var alert = GameObject.Find("GUIManager").transform.Find("AlertBattleLog").GetComponent<GUIAlertBattleLog>();
        var townHall = BattleMap.Instance.getAllBuidingsByType<TownHall>(TID.TID_BUILDING_TOWN_HALL)[0];
        // Sets the town hall's lives, asks the alert's private check whether the village was
        // moved, then shows the alert so its text follows that answer.
        bool KickedOut(int lives)
        {
            townHall.setCurrentLifes(lives);
            // The check is private, so it is reached by reflection.
            bool kicked = (bool)typeof(GUIAlertBattleLog).GetMethod("checkIfBeenTeleport", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(alert, null);
            alert.show();
            return kicked;
        }
        Assert.False(KickedOut(2));                 // 2 lives left after one lost (62 %): the lives lost show
        Assert.True(KickedOut(3));                  // 3 + 1 lost > 3: the town hall ran out, the village was moved
        string kickOut = Host("dump GUIManager/AlertBattleLog");
        Assert.Contains("KickOut", kickOut);
        Assert.Contains("BotText: Your town hall lost all its lives and your village was moved", kickOut);
    }

    [Fact]
    public void EachSpellIsMadeByItsKindAndTakesItsEffect()
    {
        Enter("pve2", "Attack", "EnterBattle");
        var map = BattleMap.Instance;
        int townHallLevels = BaseModel<BuildingModel>.getLevelCount(TID.TID_BUILDING_TOWN_HALL); // each spell of the book comes at one of them
        Assert.All(SpellModel.getAllExcelRows(), s => Assert.InRange(s.SpellHouseLevel, 1, townHallLevels));
        Host(Tap(30, 100), "frames 5");
        // Waits for the tapped footman to reach the server before anything is counted.
        Assert.True(RunUntil(() => SpawnUnits() > 0));
        Host("frames 30");
        int sent = SpawnUnits();                                          // the tapped footman's
        // Each row gives a spell, a target cell and the class the map must make; MOVE_TO_AREA
        // gives MoveToAreaSpell at 40,100 but AttackBuildingSpell at 70,74, and FREEZE makes a
        // SleepSpell, so the class depends on the target as well as the TID.
        foreach (var (tid, x, y, kind) in new[] { (TID.TID_SPELL_EMPOWER, 30, 100, typeof(RageSpell)), (TID.TID_SPELL_FREEZE, 70, 70, typeof(SleepSpell)),
            (TID.TID_SPELL_SLEEP, 70, 70, typeof(SleepSpell)), (TID.TID_SPELL_RESURRECTION, 30, 100, typeof(ReviveSpell)),
            (TID.TID_SPELL_UNDETECTABLE_BUILDING, 70, 70, typeof(UndetectectableBuildingSpell)), (TID.TID_SPELL_MOVE_TO_AREA, 40, 100, typeof(MoveToAreaSpell)),
            (TID.TID_SPELL_MOVE_TO_AREA, 70, 74, typeof(AttackBuildingSpell)), (TID.TID_SPELL_UNIT_TRANSFORM, 80, 80, typeof(UnitTransformSpell)),
            (TID.TID_SPELL_UNIT_SPAWNER, 30, 110, typeof(UnitSpawnerSpell)) })
        {
            // addSpell takes the level-1 model and the cell directly, with no mana or attack item
            // involved.
            map.addSpell(BaseModel<SpellModel>.getByTID(tid, 1), new Point(x, y));
            Assert.IsType(kind, map.getSpells().Last());
        }
        Host("frames 60");
        Assert.True(map.getBuildingIgnoredAmount() > 0);                   // undetectable buildings
        Assert.Contains(map.getAttackerTeam().getUnits(), u => u.isCreatedFromSpell() && u.unitModel.Name == "Footman");
        Assert.Equal(sent, SpawnUnits());                                  // summoned ones are not sent
        var invisibility = map.getSpells().OfType<UndetectectableBuildingSpell>().Single();
        MessageDispatcher.Instance.DispatchMsg(0.1, 0, invisibility.getID(), MessageType.Msg_DestroyEntity, 0, true); // it ends in a frame
        Host("frames 5");
        Assert.All(invisibility.getBuildingIgnored(), b => Assert.True(b.isDetectable()));  // its buildings are found again
        Host("click GUIManager/Battle/EndButton");
    }

    [Fact]
    public void StarsComeFromHalfTheBaseTheTownHallAndTheWholeBase()
    {
        // Thresholds: below 50% gives no star, 50% gives one, the town hall gives one even at 20%,
        // the town hall with 60% gives two, and the whole base gives three.
        var stars = new PVEStarsBehaviour(new BattleInfo(3, 30, 180));
        Assert.Equal(0, stars.calculateStars(0.49f, false));
        Assert.Equal(1, stars.calculateStars(0.5f, false));
        Assert.Equal(1, stars.calculateStars(0.2f, true));
        Assert.Equal(2, stars.calculateStars(0.6f, true));
        Assert.Equal(3, stars.calculateStars(1f, true));
        // With 1 as BattleInfo's first argument, a full win gives one star, not three.
        Assert.Equal(1, new PVEStarsBehaviour(new BattleInfo(1, 30, 180)).calculateStars(1f, true));
    }

    [Fact]
    public void TheCountdownStartsTheBattleAndTheClockEndsIt()
    {
        // BattleInfo(3, 2, 5) gives a 2-second countdown and a 5-second battle, as the updates
        // below show.
        var ctrl = new BattleController(new BattleInfo(3, 2, 5), new PVEStarsBehaviour(new BattleInfo(3, 2, 5)));
        string events = "";
        ctrl.OnStartBattle += () => events += "start ";
        ctrl.OnEndBattle += () => events += "end ";
        ctrl.OnPostEndBattle += () => events += "post";
        ctrl.update(1.5f);
        // 1.5 of the 2 countdown seconds are gone.
        Assert.Equal(0.5f, ctrl.getTimeLeft());
        ctrl.update(0.5f);
        Assert.True(ctrl.isBattleStarted() && BattleController.BATTLE_STARTED);
        // 4.9 of the 5 battle seconds; the next 0.1 ends it.
        ctrl.update(4.9f);
        Assert.False(ctrl.isBattleEnded());
        ctrl.update(0.1f);
        // The end fires both end events in the same update, after the start.
        Assert.Equal("start end post", events);
        Assert.False(BattleController.BATTLE_STARTED);
        ctrl.clear();
    }

    [Fact]
    public void CrownsGoWithTheStarsAgainstAPlayerOnly()
    {
        var pvp = new BigMapNodeModel { TID = TID.TID_BIG_MAP_NODE_PVP };
        BattleUtils.calculateCrownsAfterBattle(pvp, 100, 140, 3, out int a, out int d);
        Assert.Equal((132, 108), (a, d));           // 30 + (140 - 100) / 20 = 32, all three stars
        BattleUtils.calculateCrownsAfterBattle(pvp, 100, 140, 1, out a, out d);
        // One star moves 10 crowns from the defender to the attacker.
        Assert.Equal((110, 130), (a, d));
        BattleUtils.calculateCrownsAfterBattle(pvp, 10, 140, 0, out a, out d);
        Assert.Equal((0, 150), (a, d));             // no star: loses what the defender would win, at most all
        // The most an attacker can win: 60 against a far higher defender, 5 against a far lower
        // one.
        Assert.Equal(60, BattleUtils.getAtkWinCrownsMax(0, 5000));
        Assert.Equal(5, BattleUtils.getAtkWinCrownsMax(5000, 0));
        BattleUtils.calculateCrownsAfterBattle(new BigMapNodeModel { TID = TID.TID_BIG_MAP_NODE_PVE_GOLD_A }, 100, 140, 3, out a, out d);
        // Against a PVE node, neither side's crowns change.
        Assert.Equal((100, 140), (a, d));
    }

    [Fact]
    public void AnItemSpawnsUntilUsedUpAndASpellWhileTheManaPays()
    {
        var unit = new AttackItem(TID.TID_ATTACK_ITEM_UNIT, TID.TID_FOOTMAN, 1, 2);
        var spell = new AttackItem(TID.TID_ATTACK_ITEM_SPELL, TID.TID_SPELL_EMPOWER, 1, 0);
        // A footman item that can spawn twice, a spell item, and 20 mana.
        var items = new AttackItems(new[] { unit, spell }, 20);
        Assert.True(ActionConstraints.checkCanSpawnUnitConstraints(null, null, items, unit, 5, 5));
        // Two spawns use up the unit item's count of 2.
        items.spawnSelectedItem(new Point(5, 5));
        items.spawnSelectedItem(new Point(6, 5));
        Assert.False(ActionConstraints.checkCanSpawnUnitConstraints(null, null, items, unit, 5, 5));
        Assert.False(items.hasArmyLeft());
        items.selectItem(1);
        Assert.True(spell.canSpawn());
        // The spell costs 15: the 20 mana drops to 5, too little for a second cast, and 10 more
        // make 15, enough again.
        items.spawnSelectedItem(new Point(7, 5));
        Assert.Equal(5, items.getCurrentMana());
        Assert.False(spell.canSpawn());
        items.addMana(10);
        Assert.True(spell.canSpawn());
        // Each spawn records its item index: two of item 0, one of item 1.
        Assert.Equal(new[] { 0, 0, 1 }, items.getSpawns().Select(s => s.item));
    }

    [Fact]
    public void AStateCheckReadsBackWhatWasRecordedAndNamesEachDifference()
    {
        var rec = new TMemoryStream();
        rec.WriteInt(3);
        rec.WriteFloat(1.5f);
        rec.WriteString("alive");
        var log = new System.Text.StringBuilder();
        var play = new TMemoryStream(rec.ToArray());
        // Each check reads the next recorded value in write order and compares it with the current
        // one; a match logs nothing.
        Assert.True(play.LogAssertValue(3, "count", log));
        Assert.False(play.LogAssertValue(2f, "x", log));
        Assert.True(play.LogAssertValue("alive", "state", log));
        // Past the end of the recording, the check fails and logs that nothing was recorded.
        Assert.False(play.LogAssertValue(7, "extra", log));
        Assert.Equal("x: recorded 1.5, now 2\nextra: nothing recorded, now 7\n", log.ToString().Replace("\r", ""));
    }
}
