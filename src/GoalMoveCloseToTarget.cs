using System.Collections.Generic;

/// <summary>
/// Gets the unit within attack reach of a target: plans a path to where it can attack it (or, with no
/// target, searches for the nearest building to attack and takes it as target) and follows it until
/// the target is in reach (GoalFollowPathCheckingToAttack). A walking target is followed by planning
/// again once it has moved away from the path's end. An attacker whose path crosses walls takes the
/// nearest wall as target first (Msg_wallObstructingMyPath) and remembers the rest. A target no path
/// reaches is marked unreachable; no building found (of the unit's preferred kind, then of any kind)
/// marks buildings unreachable for now. Pooled (PoolSystem.GMoveCloseToTargetPool): take one and init it.
/// </summary>
public class GoalMoveCloseToTarget : GoalComposite
{
    /// <summary>How far (squared, in cells) a walking target may move from the path's end before the path is planned again.</summary>
    private const int REPLAN_DIST_SQ = 16;

    private BattleMapGameEntity target;
    private TID lookingFor;
    private bool waitingPath;
    private Point destination;

    public GoalMoveCloseToTarget() : base(null, GoalType.goal_move_close_to_target)
    {
    }

    /// <summary>target null: search for the nearest building.</summary>
    public GoalMoveCloseToTarget init(Unit owner, BattleMapGameEntity target)
    {
        this.owner = owner;
        this.target = target;
        waitingPath = false;
        destination = null;
        status = GoalResults.inactive;
        return this;
    }

    public BattleMapGameEntity getTarget()
    {
        return target;
    }

    public override void activate()
    {
        status = GoalResults.active;
        removeAllSubgoals();
        PathPlanner planner = owner.getPathPlanner();
        if (target == null)
        {
            lookingFor = buildingsToLookFor();
            waitingPath = planner.requestPathToTID(lookingFor);
        }
        else
        {
            waitingPath = planner.requestPathToEntity(target);
        }
        if (!waitingPath)
        {
            status = GoalResults.failed;
            if (target != null)
            {
                setTargetUnreachable();
            }
        }
    }

    /// <summary>The unit's preferred kind of building while one is left, else any building but walls.</summary>
    private TID buildingsToLookFor()
    {
        string prefered = owner.unitModel.PreferedTargetBuildingClass;
        if (!string.IsNullOrEmpty(prefered))
        {
            TID tid = TIDExtensions.buildingClassToTID(prefered);
            IList<Building> buildings = owner.battleMap.getAllBuidings();
            for (int i = 0; buildings != null && i < buildings.Count; i++)
            {
                if (!buildings[i].isDisabled() && buildings[i].isDetectable() && PathFinderExtensions.isTid(buildings[i].buildingModel.TID, tid))
                {
                    return tid;
                }
            }
        }
        return TID.ANY_BUILDING_BUT_WALL;
    }

    public override GoalResults process()
    {
        activateIfInactive();
        if (status != GoalResults.active)
        {
            return status;
        }
        TargetingSystem targSys = owner.getTargetSys();
        if (target != null)
        {
            if (target.isDead() || target.isDisabled() || targSys.getTarget() != target ||
                targSys.isTargetAttackable())
            {
                return status = GoalResults.completed;
            }
            if (!waitingPath && !(target is Building) && destination != null && target.cell.distSq(destination) > REPLAN_DIST_SQ)
            {
                activate();
                return status;
            }
        }
        if (!waitingPath)
        {
            status = processSubgoals();
        }
        return status;
    }

    public override bool handleMessage(Telegram msg)
    {
        PathPlanner planner = owner.getPathPlanner();
        if (!waitingPath || msg.extraInfo != planner)
        {
            return forwardMessageToFrontMostSubgoal(msg);
        }
        switch (msg.msg)
        {
            case MessageType.Msg_PathReady:
            case MessageType.Msg_DijkstraPathReady:
                waitingPath = false;
                onPathReady(planner, msg.msg == MessageType.Msg_DijkstraPathReady);
                return true;
            case MessageType.Msg_NoPathAvailable:
                waitingPath = false;
                setTargetUnreachable();
                status = GoalResults.failed;
                return true;
            case MessageType.Msg_NoDijkstraPathAvailable:
                if (lookingFor != TID.ANY_BUILDING_BUT_WALL)
                {
                    // None of the preferred kind can be reached: any building will do.
                    lookingFor = TID.ANY_BUILDING_BUT_WALL;
                    waitingPath = planner.requestPathToTID(lookingFor);
                    if (waitingPath)
                    {
                        return true;
                    }
                }
                waitingPath = false;
                ((UnitSensorMemory)owner.getSensorMem()).setBuildingsReachablesNow(false);
                status = GoalResults.failed;
                return true;
        }
        return forwardMessageToFrontMostSubgoal(msg);
    }

    private void onPathReady(PathPlanner planner, bool buildingSearch)
    {
        TargetingSystem targSys = owner.getTargetSys();
        if (buildingSearch)
        {
            target = planner.getBuildingFound();
            targSys.setTarget(target, true);
            // From its first building on, an attacker also watches for units to fight.
            owner.getSensorMem().setActive(true);
            targSys.setActive(true);
        }
        IList<Building> walls = planner.getWallsOnPath();
        if (walls.Count > 0 && target is Building)
        {
            List<Building> wallsToDestroy = new List<Building>(walls);
            wallsToDestroy.Reverse();
            ((UnitSensorMemory)owner.getSensorMem()).setTargetedWallMemory(wallsToDestroy, (Building)target);
            Singleton<MessageDispatcher>.Instance.DispatchMsg(0, owner.getID(), owner.getID(), MessageType.Msg_wallObstructingMyPath, walls[0], true, true);
            target = targSys.getTarget();
        }
        destination = planner.getDestination();
        addSubgoal(PoolSystem.GFPathCheckAttackPool.newObject().init(owner, planner.getPath()));
    }

    private void setTargetUnreachable()
    {
        if (target == null)
        {
            return;
        }
        ((UnitSensorMemory)owner.getSensorMem()).setEntityUnReachable(target);
        if (owner.getTargetSys().getTarget() == target)
        {
            owner.getTargetSys().clearTarget();
        }
    }

    public override void terminate()
    {
        if (waitingPath)
        {
            owner.getPathPlanner().cancel();
            waitingPath = false;
        }
        removeAllSubgoals();
        // The place around a walking target is kept when the unit goes on to attack from it.
        TargetingSystem targSys = owner.getTargetSys();
        bool attacksNext = targSys.getTarget() == target && target != null && targSys.isTargetAttackable();
        if (target != null && !(target is Building) && !attacksNext)
        {
            owner.battleMap.getTPS().setPointStateOfTarget(owner, target, (byte)TPS.Point_State.GROUND, null);
        }
    }

    public override void release()
    {
        base.release();
        target = null;
        PoolSystem.GMoveCloseToTargetPool.free(this);
    }
}
