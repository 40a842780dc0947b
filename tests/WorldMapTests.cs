/*
 * Plays the world map from a started game. OpenMap waits for sign-in and an army with housing
 * space, opens the map with its button, and waits for the map scene and the camp node pve3. Tests
 * tap cells, click node options and the confirmation dialog, and read node texts, GUI dumps and
 * the server's logged commands. Moves are made through the GUI; Sent waits until a move info
 * carries the server's ID, and FinishNow asks the server to end a move and waits for the state the
 * caller names. The last test feeds sector states and node updates straight into the map's refresh
 * object.
 */
using System;
using GarnoVik.Game;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>The world map: its nodes, the army and scout moves, moving the base and the teleport, from the game's start.</summary>
public class WorldMapTests : GameWorld
{
    public WorldMapTests(ServerFixture s) : base(s) { }

    /// <summary>
    /// The accept button of the two-button confirmation dialog.
    /// </summary>
    const string Accept = "click BothGUIManager/ConfirmationDialog/Dialog/Content/TwoButtons/ButtonAccept";
    static Player Me => DataPersistent.Instance.getMainPlayer();
    static BigMapGraph Graph => BigMap.Instance.getGraph();
    static MoveController Moves => BigMap.Instance.getMoveController();

    // Starts the game and opens the world map with the map button.
    void OpenMap()
    {
        StartVillage();
        // The map is opened only after the server has logged authenticate and the army has housing
        // space, because the attack tests send that army.
        Assert.True(RunUntil(() => server.Lines().Contains("authenticate uid=") && Me.getAttackSys().getUnitProfiles().getHousingSpace() > 0));
        Host("click GUIManager/HUD/Buttons/MapButton");
        // The tests tap pve3 first, so its node must exist before any tap.
        Assert.True(RunUntil(() => SceneManager.Instance.isBigMapScene() && Graph.getNodeInfo("pve3") != null));
    }

    // A tap on the middle of the cell where the camera shows it.
    static void Tap(Point cell)
    {
        // Half a cell is added to x and y to hit the middle of the cell.
        var p = Camera.main.WorldToScreenPoint(new Vector3(cell.x + 0.5f, cell.y + 0.5f, 0));
        // Invariant formatting with no decimals keeps the numbers in the same form whatever the
        // culture.
        Host(FormattableString.Invariant($"tap {p.x:0} {p.y:0}"));
    }

    /// <summary>
    /// The text of a named child of a node's object, read through its TMP_Text component.
    /// </summary>
    static string Text(string nodeID, string field) => Graph.getNode(nodeID).transform.Find(field).GetComponent<TMPro.TMP_Text>().text;

    /// <summary>
    /// The options the selected node offers, joined with commas.
    /// </summary>
    static string Options() => string.Join(",", PVEBigMapNodeSelected.getCurrent().getOptions());

    static string Alert() => Host("dump BothGUIManager/AlertMessages");

    // The server's move of the main player's system (its own ID once the CreateMove push has come).
    BigMapUnitMoveInfo Sent(UnitsSys sys)
    {
        // RunUntil fails the assert if that ID never comes.
        Assert.True(RunUntil(() => sys.getMoveInfo() != null && sys.getMoveInfo().moveID > 1000000, 60));
        return sys.getMoveInfo();
    }

    void FinishNow(BigMapMoveInfo move, Func<bool> then)
    {
        // FinishNowMove goes straight through the client with the move's ID; the call then waits
        // for the caller's condition.
        Client.sendCmd(CMD.FinishNowMove, move.moveID.ToString());
        Assert.True(RunUntil(then, 150));
    }

    [Fact]
    public void OpeningTheMapAsksForTheSectorsAroundTheBaseAndShowsTheNodesWhichTheServersEventsChange()
    {
        OpenMap();
        Point home = Me.getPlayerInfo().getMapCell();
        // The first request asks for the cell state of a sector worked out from the home cell.
        Assert.Contains("io GetBigMapCellState uid=" + Me.getPlayerInfo().getPlayerID() + " {\"i\":" + (BigMapGraph.sectorOf(home) + 37) + "}", server.Lines());
        // A nearby NPC node shows its name, level and clan tag.
        Assert.Equal(("Bob", "1"), (Text("npc1", "nameText"), Text("npc1", "levelText")));
        Assert.Contains("[WOLF]", Text("npc1", "clanTagText"));
        Assert.Equal("(686,682)", Text("pve3", "tileText"));
        Assert.Contains("nameText: " + Me.getPlayerInfo().getPlayerName(), Host("dump BigMap"));

        // A new level goes to the server (NodeUpdate), which pushes the node back to every player.
        Me.getPlayerInfo().setPlayerLevel(2);
        // The node's model level is awaited as the pushed node comes back.
        Assert.True(RunUntil(() => Graph.getNodeInfo(home).model.Level == 2, 60));
        Assert.Equal("2", Text(Me.getPlayerInfo().getPlayerID(), "levelText"));
    }

    [Fact]
    public void TappingACampOffersAttackAndScoutWhichSendTheArmyAndTheScoutThere()
    {
        OpenMap();
        Tap(Graph.getNodeInfo("pve3").cell);
        // A camp offers exactly Attack and Scout, in that order.
        Assert.Equal("Attack,Scout", Options());
        Host("click BigMap/NodeOptions/Attack", "click BigMap/NodeOptions/Scout");
        var army = Sent(Me.getAttackSys());
        // The army goes to pve3 with all 10 housing, which leaves the attack system empty.
        Assert.Equal((TID.TID_BIG_MAP_MOVABLE_UNIT_ARMY, "pve3", 10), (army.moveTID, army.nodeDestinationID, army.army.getHousingSpace()));
        Assert.True(Me.getAttackSys().getUnitProfiles().isEmpty());
        Assert.Equal("pve3", Sent(Me.getScoutSys()).nodeDestinationID);
        Assert.Contains("cmd CreateMove uid=" + army.playerID + " args=[\"{\\\"i\\\":", server.Lines());
        Assert.Contains("\\\"t\\\":70013,", server.Lines());

        // Neither goes twice: ActionConstraints says why.
        Host("click BigMap/NodeOptions/Attack");
        Assert.Contains("Your army is not at your village", Alert());
        // The existing move object stays the system's.
        Assert.Same(army, Me.getAttackSys().getMoveInfo());

        // Troops donated to a player the map does not show go to the cell the dialog found.
        var troops = new UnitProfiles();
        troops.addUnits(TID.TID_FOOTMAN, 1, 1);
        // Sending returns non-null, and the move's destination is the cell that was passed.
        Assert.NotNull(Me.getSupportSys().sendUnitsToAndRemoveThemFromSystem(new Point(900, 900), "far", troops, Me.getAttackSys()));
        Assert.Equal(new Point(900, 900), Me.getSupportSys().getMoveInfo().dest);
    }

    [Fact]
    public void ArmyMovesFollowTheServersEventsAndTheSurvivorsComeBackToTheArmyOnArrival()
    {
        OpenMap();
        Tap(Graph.getNodeInfo("pve3").cell);
        Host("click BigMap/NodeOptions/Attack", "click BigMap/NodeOptions/Scout");
        var army = Sent(Me.getAttackSys());
        // Finished at once, the army waits at the camp.
        FinishNow(army, () => army.moveState == BigMapMoveInfo.MoveState.WaitAtDest);

        // Home (RecallMove), then sped up (BoostMove): both come back as pushes of the server's copy.
        MovableItem item = null;
        // The recall is sent at once, and item receives the move's map object.
        Assert.True(Me.getAttackSys().sendUnitMoveToMyBase(ref item, BigMapMoveInfo.Action.SendInmediate, BigMapMoveInfo.Action.MoveRecall));
        Assert.True(RunUntil(() => army.moveState == BigMapMoveInfo.MoveState.GoToOrigin, 30));
        // The move is rebuilt as JSON with its complete time 5 s earlier, written in invariant
        // form, and sent as BoostMove.
        var boosted = JSONNode.Parse(GameStateVP400.getBigMapMoveInfoAsJSON(army));
        boosted["ct"] = (army.completeTime - 5).ToString(System.Globalization.CultureInfo.InvariantCulture);
        double ct = army.completeTime;
        Client.sendCmd(CMD.BoostMove, boosted.ToString());
        // Any drop of more than 4 seconds passes the check.
        Assert.True(RunUntil(() => army.completeTime < ct - 4, 60));

        // Three footmen fell in the battle: seven units come back.
        army.armyDead = new UnitProfiles();
        army.armyDead.addUnits(TID.TID_FOOTMAN, 1, 3);
        FinishNow(army, () => Me.getAttackSys().isAtMyBase());
        // 10 sent less 3 dead leaves 7 housing.
        Assert.Equal(7, Me.getAttackSys().getUnitProfiles().getHousingSpace());
        // The move's map object is hidden once the army is home.
        Assert.False(item.gameObject.activeSelf);

        // The scout's move is canceled on the server (CancelMove): it is back at once.
        var scout = Sent(Me.getScoutSys());
        Me.getScoutSys().askToCancelMove();
        // The cancel asks for confirmation, and Accept answers it.
        Host(Accept);
        // The scout is back at base at once, before the server has logged CancelMove.
        Assert.True(Me.getScoutSys().isAtMyBase());
        Assert.True(RunUntil(() => server.Lines().Contains("cmd CancelMove uid=" + scout.playerID + " args=[\"" + scout.moveID + "\"]"), 60));
    }

    [Fact]
    public void AfterASignInAllMovesPutsTheArmyAwayAgain()
    {
        OpenMap();
        Tap(Graph.getNodeInfo("pve3").cell);
        Host("click BigMap/NodeOptions/Attack");
        int id = Sent(Me.getAttackSys()).moveID;

        // The game loop is reset and the game started again, as on a new sign-in.
        PlayerLoop.Reset();
        StartVillage();
        // The move comes back from the server with the same ID; the army stays empty, and the move
        // controller lists the move.
        Assert.True(RunUntil(() => Me.getAttackSys().getMoveInfo() != null, 150));
        Assert.Equal(id, Me.getAttackSys().getMoveInfo().moveID);
        Assert.True(Me.getAttackSys().getUnitProfiles().isEmpty());
        Assert.NotEqual(-1, Moves.indxOfMoveInfo(id));
    }

    [Fact]
    public void MovingTheBaseToAFreeCellAsksFirstAndBeforeTheCooldownEndsCostsGems()
    {
        OpenMap();
        string me = Me.getPlayerInfo().getPlayerID();
        Point home = Me.getPlayerInfo().getMapCell(), to = new Point(home.x, home.y - 4);
        Tap(to);
        // Tapping a free cell offers only MoveBase and puts a node with ID -1000 there.
        Assert.Equal(("MoveBase", to), (Options(), Graph.getNodeInfo("-1000").cell));
        Assert.Contains("Move your village to " + to.x + ", " + to.y + "?", Host("click BigMap/NodeOptions/MoveBase", "dump BothGUIManager/ConfirmationDialog"));
        Host(Accept);
        var move = Sent(Me.getBigMapMoveBaseSys());
        // After the accept, the destination holds a node with ID -1001 while the base moves.
        Assert.Equal(("-1001", TID.TID_BIG_MAP_MOVABLE_BASE), (Graph.getNodeInfo(to).ID, move.moveTID));
        FinishNow(move, () => Me.getBigMapMoveBaseSys().isAtMyBase());
        Assert.Equal(to, Me.getPlayerInfo().getMapCell());
        // On arrival the player's node is at the new cell under the player's ID, and the old cell
        // is empty.
        Assert.Equal(me, Graph.getNodeInfo(to).ID);
        Assert.Null(Graph.getNodeInfo(home));

        // Next to another node: refused. Then a free cell, while the cool-down runs: 11 gems to move now.
        Tap(new Point(685, 683));
        Assert.Contains("Too close to another place", Host("click BigMap/NodeOptions/MoveBase", "dump BothGUIManager/AlertMessages"));
        int gems = Me.getResourceM().getCurrentValue(EResource.GEMS);
        Tap(home);
        // Moving back home during the cool-down asks for 11 gems.
        Assert.Contains("Move now for 11 gems?", Host("click BigMap/NodeOptions/MoveBase", "dump BothGUIManager/ConfirmationDialog"));
        // OneButton accepts the gem offer, then Accept confirms the move.
        Host("click BothGUIManager/ConfirmationDialog/Dialog/Content/OneButton/Button", Accept);
        Assert.Equal(gems - 11, Me.getResourceM().getCurrentValue(EResource.GEMS));
        Assert.Equal(home, Sent(Me.getBigMapMoveBaseSys()).dest);
        Assert.Contains("cmd FinishNowMoveBaseColdDownTime uid=" + me, server.Lines());
    }

    [Fact]
    public void TheTeleportOpensInTheGateAndTakesTheVillageToTheNextAreaButNotWhileItMoves()
    {
        OpenMap();
        var teleport = Me.getTeleport();
        // At the start the teleport cannot be used, and its button says nothing is there.
        Assert.False(ActionConstraints.checkCanTeleport(teleport, false));
        Assert.Contains("nothing at", Host("dump GUIManager/TeleportButton"));

        // The village moves into the gate (a sector whose rule opens the portal), and on again.
        Point home = Me.getPlayerInfo().getMapCell(), gate = new Point(681, 688);
        Tap(gate);
        Host("click BigMap/NodeOptions/MoveBase", Accept);
        // The teleport becomes active once the move into the gate at 681,688 ends.
        FinishNow(Sent(Me.getBigMapMoveBaseSys()), () => teleport.isActive());
        Tap(new Point(gate.x - 2, gate.y));
        // A second move, two cells to the left during the cool-down, is confirmed through the gem
        // offer and then the accept.
        Host("click BigMap/NodeOptions/MoveBase", "click BothGUIManager/ConfirmationDialog/Dialog/Content/OneButton/Button", Accept);
        Host("click GUIManager/TeleportButton", Accept);
        // While that move is under way the teleport is refused.
        Assert.Contains("You cannot teleport while your troops or village are on the move", Alert());
        FinishNow(Sent(Me.getBigMapMoveBaseSys()), () => Me.getBigMapMoveBaseSys().isAtMyBase());

        Host("click GUIManager/TeleportButton", Accept);
        var next = new Point(720, 720);
        Assert.True(RunUntil(() => Me.getPlayerInfo().getMapCell() != new Point(gate.x - 2, gate.y), 60));
        // From the cell beside the gate, the teleport takes the village to a cell whose y is 720.
        Assert.Equal(next.y, Me.getPlayerInfo().getMapCell().y);
        Host("frames 90");
        // After 90 frames the player's node and the camera's x follow the new cell, and the
        // teleport is no longer active.
        Assert.Equal(Me.getPlayerInfo().getMapCell(), Graph.getNodeInfo(Me.getPlayerInfo().getPlayerID()).cell);
        Assert.Equal(Me.getPlayerInfo().getMapCell().x, (int)Camera.main.transform.position.x);
        Assert.False(teleport.isActive());
        Assert.Contains("cmd Teleport uid=" + Me.getPlayerInfo().getPlayerID(), server.Lines());
    }

    [Fact]
    public void ASectorsStateReplacesItsNodesAndNodeUpdatesWaitForTheSectorAskedFor()
    {
        OpenMap();
        // A sector state for the sector of pve3's cell that lists only pve9.
        var state = JSONNode.Parse("{\"i\":" + BigMapGraph.sectorOf(new Point(686, 682)) + ",\"n\":[" +
            "{\"_id\":\"pve9\",\"t\":\"70006\",\"l\":\"1\",\"m\":{\"x\":\"685\",\"y\":\"690\"},\"n\":\"\",\"c\":{}}]}");
        // reqDone replaces that sector's nodes: pve3 goes and pve9 appears at 685,690.
        BigMap.Instance.getBigMapRefresh().reqDone(state);
        Assert.Null(Graph.getNodeInfo("pve3"));
        Assert.Equal(new Point(685, 690), Graph.getNodeInfo("pve9").cell);

        // A node of a sector on its way is put on the map when the sector's state comes.
        var far = new Point(1000, 1000);
        // Heading for a far cell marks its sector as asked for.
        BigMap.Instance.getBigMapRefresh().goingToBigMapTargetCell(far);
        // The node update is accepted (true) but held back, so the node is not on the map yet.
        Assert.True(BigMap.Instance.getBigMapRefresh().tryToEnqueNodeUpdate(BigMapGraph.sectorOf(far),
            new BigMapNodeInfo { ID = "late", cell = far, playerName = "", model = BaseModel<BigMapNodeModel>.getByTID(TID.TID_BIG_MAP_NODE_PVE_GOLD_A, 1) }));
        Assert.Null(Graph.getNodeInfo("late"));
        Assert.True(RunUntil(() => Graph.getNodeInfo("late") != null, 60));
    }
}
