using System.Collections.Generic;
using GarnoVik.Game;
using UnityEngine;

/// <summary>
/// The moves on the world map, each shown by a MovableItem (made from the item prefab, with its
/// MovableItemLine) and run every frame by BigMap. A move is added when the main player sends it
/// (UnitsSys) or the server pushes it (CreateMove, AllMoves), changed when it is recalled, boosted or
/// finished now, and ends on arrival (or when canceled) through a MovableItemFinishBehaviour: the
/// item hides at once and is removed MovableItemFinishBehaviour.MOVABLE_ITEM_PAST_DEAD_ZONE_SEC later,
/// so pushes that still name it find it ended. Moves between the same two cells share a
/// BigMapPositionGroup.
/// </summary>
public class MoveController
{
    public const string ITEM_PREFAB = "items/bigmap/MovableItem";
    public const string LINE_PREFAB = "items/bigmap/MovableItemLine";

    public delegate void MoveAdded(MovableItem move);
    public event MoveAdded OnMoveAdded;

    /// <summary>Makes the move infos, with the journey's duration and the part done by now.</summary>
    public class MovesFactory
    {
        public BigMapUnitMoveInfo createBigMapUnitMoveInfo(int id, string name, string playerID, string nodeOriginID, string nodeDestinationID,
            Point origin, Point dest, BigMapMoveInfo.Action actionOnStart, BigMapMoveInfo.Action actionOnComplete, double completeTime,
            UnitProfiles army, UnitProfiles supportArmy, TID moveTID, int level, BigMapPositionGroup posGroup)
        {
            BigMapUnitMoveInfo info = new BigMapUnitMoveInfo();
            info.army = army;
            info.supportArmy = supportArmy;
            // A scout's or a village's journey does not depend on troops (its army is a scouter or a donkey).
            int housing = 0;
            if (moveTID != TID.TID_BIG_MAP_MOVABLE_UNIT_SCOUT && moveTID != TID.TID_BIG_MAP_MOVABLE_BASE)
                housing = (army == null ? 0 : army.getHousingSpace()) + (supportArmy == null ? 0 : supportArmy.getHousingSpace());
            fill(info, id, name, playerID, nodeOriginID, nodeDestinationID, origin, dest, actionOnStart, actionOnComplete, completeTime, moveTID, level, housing, posGroup);
            return info;
        }

        public BigMapResourceMoveInfo createBigMapResourceMoveInfo(int id, string name, string playerID, string nodeOriginID, string nodeDestinationID,
            Point origin, Point dest, BigMapMoveInfo.Action actionOnStart, BigMapMoveInfo.Action actionOnComplete, double completeTime,
            int gold, int food, int gems, int stones, IList<ChestModel> chests, BigMapPositionGroup posGroup)
        {
            BigMapResourceMoveInfo info = new BigMapResourceMoveInfo();
            info.goldReward = gold;
            info.foodReward = food;
            info.gemsReward = gems;
            info.stonesReward = stones;
            info.chestsModels = chests;
            fill(info, id, name, playerID, nodeOriginID, nodeDestinationID, origin, dest, actionOnStart, actionOnComplete, completeTime,
                TID.TID_BIG_MAP_MOVABLE_RESOURCE, 1, 0, posGroup);
            return info;
        }

        /// <summary>
        /// A move goes home (comingBack) when it heads to its owner's base from elsewhere. Its
        /// duration follows BigMapExtensions.getDuration; the part done is what the completion time
        /// leaves of it (all of it once the time has passed).
        /// </summary>
        private static void fill(BigMapMoveInfo info, int id, string name, string playerID, string nodeOriginID, string nodeDestinationID,
            Point origin, Point dest, BigMapMoveInfo.Action actionOnStart, BigMapMoveInfo.Action actionOnComplete, double completeTime,
            TID moveTID, int level, int housing, BigMapPositionGroup posGroup)
        {
            info.moveID = id;
            info.name = name;
            info.playerID = playerID;
            info.nodeOriginID = nodeOriginID;
            info.nodeDestinationID = nodeDestinationID;
            info.origin = origin;
            info.dest = dest;
            info.actionOnStart = actionOnStart;
            info.actionOnComplete = actionOnComplete;
            info.completeTime = completeTime;
            info.moveTID = moveTID;
            info.level = level;
            info.posGroup = posGroup;
            info.comingBack = nodeDestinationID == playerID && nodeOriginID != playerID;
            info.boostsTimeStamps = new List<double>();
            info.durationMove = BigMapExtensions.getDuration(moveTID, level, origin, dest, housing);
            info.moveState = BigMapMoveInfo.MoveState.NotStarted;
            setElapsed(info);
        }
    }

    private readonly BigMap world;
    private readonly MovesFactory factory = new MovesFactory();
    private readonly List<MovableItem> items = new List<MovableItem>();
    private readonly List<BigMapPositionGroup> groups = new List<BigMapPositionGroup>();

    public MoveController(BigMap world)
    {
        this.world = world;
    }

    public MovesFactory getBigMapMovesFactory()
    {
        return factory;
    }

    /// <summary>Every item, ended ones too (the live list).</summary>
    public IList<MovableItem> getMovableItems()
    {
        return items;
    }

    /// <summary>The part of the journey done by now: the duration less the time left, within 0..duration.</summary>
    public static void setElapsed(BigMapMoveInfo info)
    {
        double left = SingletonEntity<GlobalTimePlanner>.Instance.remainingTimeSec(info.completeTime);
        info.elapsedMove = Mathf.Clamp(info.durationMove - (float)left, 0, info.durationMove);
    }

    /// <summary>Shows the move info as a new item, under moveID, and tells OnMoveAdded.</summary>
    public MovableItem createAndAddMovableItem(BigMapMoveInfo info, int moveID)
    {
        info.moveID = moveID;
        joinGroup(info);
        GameObject go = Object.Instantiate(Resources.Load<GameObject>(ITEM_PREFAB), world.transform);
        go.name = "Move " + moveID;
        MovableItem item = go.GetComponent<MovableItem>();
        GameObject lineGo = Object.Instantiate(Resources.Load<GameObject>(LINE_PREFAB), world.transform);
        lineGo.name = "Line " + moveID;
        item.init(this, info, lineGo.GetComponent<MovableItemLine>());
        items.Add(item);
        item.update(0);
        if (OnMoveAdded != null)
            OnMoveAdded(item);
        return item;
    }

    /// <summary>The index of the item of that move ID (an ended one too, during its dead zone), or -1.</summary>
    public int indxOfMoveInfo(int moveID)
    {
        for (int i = 0; i < items.Count; i++)
            if (items[i].moveInfo.moveID == moveID)
                return i;
        return -1;
    }

    /// <summary>The index of the item of that kind, road, player and completion time, or -1 (a pushed copy of a move shown).</summary>
    public int indxOfMoveInfo(TID moveTID, Point origin, Point dest, string playerID, double completeTime)
    {
        for (int i = 0; i < items.Count; i++)
        {
            BigMapMoveInfo m = items[i].moveInfo;
            if (m.moveTID == moveTID && m.origin == origin && m.dest == dest && m.playerID == playerID && m.completeTime == completeTime)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// The item at indx takes the pushed move info (its ID, road, times, troops with their losses:
    /// a move home carries what is left of the army). An ended item ignores it.
    /// </summary>
    public void updateMoveAt(int indx, BigMapMoveInfo info)
    {
        MovableItem item = items[indx];
        BigMapMoveInfo m = item.moveInfo;
        if (m.moveState == BigMapMoveInfo.MoveState.ToBeDestroyed)
            return;
        bool roadChanged = m.origin != info.origin || m.dest != info.dest;
        if (roadChanged)
            leaveGroup(m);
        m.moveID = info.moveID;
        m.moveTID = info.moveTID;
        m.level = info.level;
        m.name = info.name;
        m.playerID = info.playerID;
        m.nodeOriginID = info.nodeOriginID;
        m.nodeDestinationID = info.nodeDestinationID;
        m.origin = info.origin;
        m.dest = info.dest;
        m.completeTime = info.completeTime;
        m.actionOnComplete = info.actionOnComplete;
        m.comingBack = info.comingBack;
        m.durationMove = info.durationMove;
        setElapsed(m);
        BigMapUnitMoveInfo um = m as BigMapUnitMoveInfo;
        BigMapUnitMoveInfo uinfo = info as BigMapUnitMoveInfo;
        if (um != null && uinfo != null)
        {
            if (uinfo.army != null)
            {
                um.army = uinfo.army;
                um.armyDead = uinfo.armyDead;
            }
            if (uinfo.supportArmy != null)
                um.supportArmy = uinfo.supportArmy;
        }
        BigMapResourceMoveInfo rm = m as BigMapResourceMoveInfo;
        BigMapResourceMoveInfo rinfo = info as BigMapResourceMoveInfo;
        if (rm != null && rinfo != null)
        {
            rm.goldReward = rinfo.goldReward;
            rm.foodReward = rinfo.foodReward;
            rm.gemsReward = rinfo.gemsReward;
            rm.stonesReward = rinfo.stonesReward;
            rm.chestsModels = rinfo.chestsModels;
        }
        if (roadChanged)
            joinGroup(m);
        item.moveChanged(roadChanged);
        adopt(m);
    }

    /// <summary>
    /// The main player's system that holds another copy of this move (e.g. the one AllMoves gave
    /// it) takes the shown one, so both see the same changes.
    /// </summary>
    private static void adopt(BigMapMoveInfo m)
    {
        BigMapUnitMoveInfo um = m as BigMapUnitMoveInfo;
        if (um == null || !m.isMainPlayer())
            return;
        UnitsSys sys = Singleton<DataPersistent>.Instance.getMainPlayer().getUnitSys(m.moveTID);
        BigMapUnitMoveInfo held = sys.getMoveInfo();
        if (held != null && held != um && held.moveID == um.moveID)
            sys.setBigMapMoveInfo(um);
    }

    /// <summary>Ends the move at indx as canceled (MovableItemFinishBehaviour.moveCanceled). An ended item stays as it is.</summary>
    public void cancelMoveAt(int indx)
    {
        MovableItem item = items[indx];
        if (item.moveInfo.moveState == BigMapMoveInfo.MoveState.ToBeDestroyed)
            return;
        new MovableItemFinishBehaviour(item).moveCanceled();
        ended(item.moveInfo);
    }

    /// <summary>The move arrives now (on the next update).</summary>
    public void finishNowMove(int moveID)
    {
        int indx = indxOfMoveInfo(moveID);
        if (indx == -1)
            return;
        MovableItem item = items[indx];
        if (item.moveInfo.moveState == BigMapMoveInfo.MoveState.ToBeDestroyed)
            return;
        item.moveInfo.completeTime = SingletonEntity<GlobalTimePlanner>.Instance.nowSec();
        item.moveChanged(false);
    }

    /// <summary>The info of the live move of that kind by playerID to the node destNodeID, or null.</summary>
    public BigMapMoveInfo getMoveInfo(string playerID, string destNodeID, TID moveTID)
    {
        foreach (MovableItem item in items)
        {
            BigMapMoveInfo m = item.moveInfo;
            if (m.moveState != BigMapMoveInfo.MoveState.ToBeDestroyed && m.moveTID == moveTID && m.playerID == playerID && m.nodeDestinationID == destNodeID)
                return m;
        }
        return null;
    }

    /// <summary>The live items whose move starts or ends at node a or node b.</summary>
    public IList<MovableItem> getMovesThatInvolve(string a, string b)
    {
        List<MovableItem> found = new List<MovableItem>();
        foreach (MovableItem item in items)
        {
            BigMapMoveInfo m = item.moveInfo;
            if (m.moveState == BigMapMoveInfo.MoveState.ToBeDestroyed)
                continue;
            if (m.nodeOriginID == a || m.nodeOriginID == b || m.nodeDestinationID == a || m.nodeDestinationID == b)
                found.Add(item);
        }
        return found;
    }

    /// <summary>Cancels (here and on the server) the main player's moves that start or end at node a or node b.</summary>
    public void cancelMovesThatInvolveNodes(string a, string b)
    {
        foreach (MovableItem item in getMovesThatInvolve(a, b))
        {
            if (!item.moveInfo.isMainPlayer())
                continue;
            Client.sendCmd(CMD.CancelMove, item.moveInfo.moveID.ToString());
            new MovableItemFinishBehaviour(item).moveCanceled();
            ended(item.moveInfo);
        }
    }

    /// <summary>Removes at once the items of moves that neither the main player made nor head to the main player's base.</summary>
    public void clearMovesButInvolvesMainPlayer()
    {
        Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
        string me = p == null ? null : p.getPlayerInfo().getPlayerID();
        for (int i = items.Count - 1; i >= 0; i--)
        {
            BigMapMoveInfo m = items[i].moveInfo;
            if (m.playerID != me && m.nodeDestinationID != me)
                remove(i);
        }
    }

    /// <summary>Runs every item; ended items are removed once their dead zone has passed.</summary>
    public void update(float dt)
    {
        for (int i = items.Count - 1; i >= 0; i--)
        {
            if (i >= items.Count)
                continue;
            MovableItem item = items[i];
            if (item == null)
            {
                items.RemoveAt(i);
                continue;
            }
            BigMapMoveInfo m = item.moveInfo;
            if (m.moveState == BigMapMoveInfo.MoveState.ToBeDestroyed)
            {
                if (SingletonEntity<GlobalTimePlanner>.Instance.isComplete(m.completeTime))
                    remove(i);
                continue;
            }
            item.update(dt);
        }
    }

    /// <summary>The move arrived where it ends (MovableItemFinishBehaviour.moveArrivedDestination).</summary>
    public void moveArrived(MovableItem item)
    {
        new MovableItemFinishBehaviour(item).moveArrivedDestination();
        ended(item.moveInfo);
    }

    /// <summary>The main player's army or support move ended: the population is counted again (losses and troops left behind).</summary>
    private static void ended(BigMapMoveInfo m)
    {
        if ((m.moveTID == TID.TID_BIG_MAP_MOVABLE_UNIT_ARMY || m.moveTID == TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT) && m.isMainPlayer())
            Singleton<DataPersistent>.Instance.getMainPlayer().getAttackSys().updatePoblation();
    }

    private void remove(int indx)
    {
        MovableItem item = items[indx];
        items.RemoveAt(indx);
        leaveGroup(item.moveInfo);
        Object.Destroy(item.getMovableItemLine().gameObject);
        Object.Destroy(item.gameObject);
    }

    private void joinGroup(BigMapMoveInfo info)
    {
        BigMapPositionGroup group = groups.Find(g => g.holds(info.origin, info.dest));
        if (group == null)
        {
            group = new BigMapPositionGroup(info.origin, info.dest);
            groups.Add(group);
        }
        group.add(info);
        info.posGroup = group;
    }

    private void leaveGroup(BigMapMoveInfo info)
    {
        if (info.posGroup == null)
            return;
        info.posGroup.remove(info);
        if (info.posGroup.isEmpty())
            groups.Remove(info.posGroup);
        info.posGroup = null;
    }
}
