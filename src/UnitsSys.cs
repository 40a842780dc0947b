using GarnoVik.Game;

/// <summary>
/// The main player's moves of one kind (moveTID: army, scout, support or base), one at a time: the
/// system sends units from the player's base to a node (sendUnitsToDest), brings them home
/// (sendUnitMoveToMyBase) or cancels the move, and tells the server each time (CreateMove,
/// RecallMove, CancelMove). While its move has not ended the system is away (isAtMyBase false).
/// </summary>
public class UnitsSys
{
    protected readonly TID moveTID;
    protected BigMapUnitMoveInfo moveInfo;
    private BigMapUnitMoveInfo unitsAway;

    public UnitsSys(TID moveTID)
    {
        this.moveTID = moveTID;
    }

    /// <summary>The system's move while it has not ended, else null.</summary>
    public BigMapUnitMoveInfo getMoveInfo()
    {
        if (moveInfo == null || moveInfo.moveState == BigMapMoveInfo.MoveState.ToBeDestroyed)
            return null;
        return moveInfo;
    }

    public void setBigMapMoveInfo(BigMapUnitMoveInfo info)
    {
        moveInfo = info;
    }

    public bool isAtMyBase()
    {
        return getMoveInfo() == null;
    }

    /// <summary>True when the units of move have already left the base's count (sent from here, or identified as away).</summary>
    public bool areUnitsAway(BigMapUnitMoveInfo move)
    {
        return move != null && unitsAway != null && (unitsAway == move || unitsAway.moveID == move.moveID);
    }

    public void setUnitsAway(BigMapUnitMoveInfo move)
    {
        unitsAway = move;
    }

    /// <summary>Sends the units to the node destNodeID, at the cell the map knows for it (null when the map does not know it).</summary>
    public MovableItem sendUnitsToDest(string destNodeID, UnitProfiles army, UnitProfiles supportArmy, BigMapMoveInfo.Action actionOnComplete)
    {
        BigMapNodeInfo dest = Singleton<BigMap>.Instance.getGraph().getNodeInfo(destNodeID);
        if (dest == null)
            return null;
        return sendUnitsToDest(destNodeID, dest.cell, army, supportArmy, actionOnComplete);
    }

    /// <summary>
    /// Sends army (and supportArmy) from the main player's base to the node destNodeID on destCell:
    /// a move of the system's kind, at the player's research level for it, that arrives after
    /// BigMapExtensions.getDuration and then does actionOnComplete. Null while the system is away.
    /// </summary>
    public MovableItem sendUnitsToDest(string destNodeID, Point destCell, UnitProfiles army, UnitProfiles supportArmy, BigMapMoveInfo.Action actionOnComplete)
    {
        if (!isAtMyBase())
            return null;
        Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
        Player.PlayerInfo pi = p.getPlayerInfo();
        string me = pi.getPlayerID();
        int level = p.getReserachInfo().getLevel(moveTID);
        if (level < 1)
            level = 1;
        MoveController mc = Singleton<BigMap>.Instance.getMoveController();
        BigMapUnitMoveInfo info = mc.getBigMapMovesFactory().createBigMapUnitMoveInfo(AdminID.getNextValidID(), pi.getPlayerName(), me, me, destNodeID,
            pi.getMapCell(), new Point(destCell.x, destCell.y), BigMapMoveInfo.Action.SendInmediate, actionOnComplete, 0,
            army, supportArmy, moveTID, level, null);
        info.completeTime = SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + info.durationMove;
        MoveController.setElapsed(info);
        moveInfo = info;
        unitsAway = info;
        MovableItem item = mc.createAndAddMovableItem(info, info.moveID);
        Client.sendCmd(CMD.CreateMove, GameStateVP400.getBigMapMoveInfoAsJSON(info));
        return item;
    }

    /// <summary>
    /// Turns the system's move home: from where it is, the way back takes as long as the way there
    /// took so far (all of it from the destination), with the troops sent less those put down in its
    /// battle (armyDead): the move home, and the server's copy of it, carry the losses from here on.
    /// It starts with actionOnStart and ends at the base; reason goes to the server with it. False
    /// (item untouched) when there is no move out.
    /// </summary>
    public bool sendUnitMoveToMyBase(ref MovableItem item, BigMapMoveInfo.Action actionOnStart, BigMapMoveInfo.Action reason)
    {
        BigMapUnitMoveInfo m = getMoveInfo();
        if (m == null || m.nodeDestinationID == m.playerID)
            return false;
        MoveController mc = Singleton<BigMap>.Instance.getMoveController();
        int indx = mc.indxOfMoveInfo(m.moveID);
        if (indx == -1)
            return false;
        MoveController.setElapsed(m);
        double back = SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + m.elapsedMove;
        UnitProfiles army = m.army;
        if (m.army != null && m.armyDead != null)
        {
            army = new UnitProfiles();
            foreach (UnitProfiles.UnitP p in m.army.getUnitPrototypes())
            {
                UnitProfiles.UnitP dead = m.armyDead.getUnitPrototype(p.tid, p.level);
                army.addUnits(p.tid, p.level, p.count - (dead == null ? 0 : dead.count));
            }
        }
        BigMapUnitMoveInfo home = mc.getBigMapMovesFactory().createBigMapUnitMoveInfo(m.moveID, m.name, m.playerID, m.nodeDestinationID, m.playerID,
            m.dest, m.origin, actionOnStart, BigMapMoveInfo.Action.Destroy, back, army, m.supportArmy, m.moveTID, m.level, null);
        home.supportArmyDead = m.supportArmyDead;
        mc.updateMoveAt(indx, home);
        item = mc.getMovableItems()[indx];
        moveInfo = (BigMapUnitMoveInfo)item.moveInfo;
        moveInfo.actionOnStart = actionOnStart;
        Client.sendCmd(CMD.RecallMove, GameStateVP400.getBigMapMoveInfoAsJSON(moveInfo), ((int)reason).ToString());
        return true;
    }

    /// <summary>Asks the player to confirm, then cancels the system's move.</summary>
    public void askToCancelMove()
    {
        if (getMoveInfo() == null)
            return;
        GUIConfirmationDialogInfo dialog = new GUIConfirmationDialogInfo();
        dialog.oneButton = false;
        dialog.headerText = TID.TID_TEXT_BIG_MAP_COMFIRMATION_CANCEL_MOVEMENT_HEADER;
        dialog.mainText = TID.TID_TEXT_BIG_MAP_COMFIRMATION_CANCEL_MOVEMENT;
        dialog.acceptMethod = delegate { cancelMove(); };
        Singleton<BothGUIManager>.Instance.showConfirmationDialog(dialog);
    }

    /// <summary>
    /// Cancels the system's move here and on the server (MovableItemFinishBehaviour.moveCanceled:
    /// units are back at once). The move info stays, ended. False when there is no move.
    /// </summary>
    protected virtual bool cancelMove()
    {
        BigMapUnitMoveInfo m = getMoveInfo();
        if (m == null)
            return false;
        Client.sendCmd(CMD.CancelMove, m.moveID.ToString());
        MoveController mc = Singleton<BigMap>.Instance.getMoveController();
        int indx = mc.indxOfMoveInfo(m.moveID);
        if (indx != -1)
            mc.cancelMoveAt(indx);
        else
            m.moveState = BigMapMoveInfo.MoveState.ToBeDestroyed;
        return true;
    }
}
