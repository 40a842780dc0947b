/// <summary>
/// A unit's brain: the goal at the top of its goals. arbitrate (run often) picks what the unit does
/// and replaces the current goal only when that changes:
/// - under a spell (Unit.getSpellSys): Move To Area walks the unit to its centre (GoalMoveToCell) until the spell
///   counts it arrived; Attack Building makes the spell's building its target;
/// - with a target: attack it when in reach (GoalAttackTarget), else get close to it (GoalMoveCloseToTarget);
/// - an attacker without target: search for the nearest building to attack; when none could be reached,
///   wait a while and search again;
/// - a defender with a building (army camp): walk into it and, once there (Msg_UnitArrivedAtArmyCamp),
///   stay about in it (GoalMoveInsideArmyCamp);
/// - else stand and wait.
/// </summary>
public class GoalThink : GoalComposite
{
    /// <summary>Seconds an attacker waits after finding no building it can reach, before searching again.</summary>
    private const float RETRY_SEARCH_SECONDS = 2f;
    private const float IDLE_SECONDS = 1f;

    public GoalThink(Unit owner) : base(owner, GoalType.goal_think)
    {
        ((UnitSensorMemory)owner.getSensorMem()).setBuildingsReachablesNow(true);
    }

    /// <summary>The brain runs while its unit is alive (not dead, disabled or asleep).</summary>
    public bool isBrainActive()
    {
        return !owner.isDead() && !owner.isDisabled() && !owner.isSleeping();
    }

    public override void activate()
    {
        status = GoalResults.active;
        arbitrate();
    }

    public override GoalResults process()
    {
        activateIfInactive();
        GoalResults subgoalsStatus = processSubgoals();
        if (subgoalsStatus == GoalResults.completed || subgoalsStatus == GoalResults.failed)
        {
            status = GoalResults.inactive;
        }
        return status;
    }

    public override void terminate()
    {
        removeAllSubgoals();
    }

    public void arbitrate()
    {
        TargetingSystem targSys = owner.getTargetSys();
        BattleMapGameEntity target = targSys.getTarget();
        if (target != null && (target.isDead() || target.isDisabled()))
        {
            targSys.clearTarget();
            target = null;
        }
        // A spell holding the unit leads it while it lasts (MoveToAreaSpell lets it go at its inner circle); under
        // Attack Building, a unit or a wall on the way is fought first.
        Spell spell = owner.getSpellSys() != null ? owner.getSpellSys().getCurSpell() : null;
        if (spell != null && spell.isValidSpellForEntity(owner))
        {
            if (spell.spellModel.TID == TID.TID_SPELL_MOVE_TO_AREA)
            {
                targSys.clearTarget();
                if (!isFront(GoalType.goal_move_to_cell))
                {
                    replaceBy(new GoalMoveToCell(owner, spell.cell));
                }
                return;
            }
            if (target == null || targSys.isTargetingABuilding() && !((Building)target).isWall)
            {
                target = spell.getTarget();
                targSys.setTarget(target, true);
            }
        }
        Goal front = frontSubgoal();
        if (target != null)
        {
            if (targSys.isTargetAttackable())
            {
                if (!isFront(GoalType.goal_attack_target))
                {
                    replaceBy(PoolSystem.GAttackTargetPool.newObject().init(owner));
                }
            }
            else if (!isMovingCloseTo(front, target))
            {
                replaceBy(PoolSystem.GMoveCloseToTargetPool.newObject().init(owner, target));
            }
            return;
        }
        if (owner.getTeamAction() == TeamAction.attack)
        {
            if (isMovingCloseTo(front, null) || isFront(GoalType.goal_wait))
            {
                return;
            }
            UnitSensorMemory sensorMem = (UnitSensorMemory)owner.getSensorMem();
            if (sensorMem.isAnyBuildingReachable())
            {
                replaceBy(PoolSystem.GMoveCloseToTargetPool.newObject().init(owner, null));
            }
            else
            {
                // Searched in vain: waits, then searches again.
                sensorMem.setBuildingsReachablesNow(true);
                becomeIdle(RETRY_SEARCH_SECONDS);
            }
            return;
        }
        if (owner.hasBuildingAssociated())
        {
            EntityLocalArea area = EntityLocalArea.create(owner.getBuildingAssociated());
            if (owner.isAtBuilding())
            {
                if (!isFront(GoalType.goal_move_inside_army_camp))
                {
                    replaceBy(new GoalMoveInsideArmyCamp(owner));
                }
            }
            else if (area.contains(owner.cell))
            {
                Singleton<MessageDispatcher>.Instance.DispatchMsg(0, owner.getID(), owner.getID(), MessageType.Msg_UnitArrivedAtArmyCamp, null, true, true);
            }
            else if (!isFront(GoalType.goal_move_to_cell))
            {
                owner.getAnimSys().setAnim("walk", 0);
                replaceBy(new GoalMoveToCell(owner, TileUtils.getRandEmptyCell(owner.battleMap.map.navGrid, area.lowerLeft, area.topRight)));
            }
            return;
        }
        if (!isFront(GoalType.goal_wait))
        {
            becomeIdle(IDLE_SECONDS);
        }
    }

    private void becomeIdle(float seconds)
    {
        owner.becomeStatic(true);
        owner.getAnimSys().setAnim("idle", 0);
        replaceBy(PoolSystem.GoalWaitPool.newObject().init(owner, seconds));
    }

    /// <summary>Adds a goal to attack the unit's target (the unit does so when that target attacks it, after dropping its goals).</summary>
    public void addGoalAttackTarget()
    {
        addSubgoal(PoolSystem.GAttackTargetPool.newObject().init(owner));
    }

    public override bool handleMessage(Telegram msg)
    {
        if (msg.msg == MessageType.Msg_UnReachableEntityListUpdated)
        {
            // Something the unit could not reach has gone: an attacker waiting to search again searches now.
            ((UnitSensorMemory)owner.getSensorMem()).setBuildingsReachablesNow(true);
            if (owner.getTeamAction() == TeamAction.attack && isFront(GoalType.goal_wait))
            {
                removeAllSubgoals();
            }
            return true;
        }
        return forwardMessageToFrontMostSubgoal(msg);
    }

    private bool isFront(GoalType goalType)
    {
        Goal front = frontSubgoal();
        return front != null && front.getType() == goalType && !front.isComplete() && !front.hasFailed();
    }

    private static bool isMovingCloseTo(Goal front, BattleMapGameEntity target)
    {
        GoalMoveCloseToTarget moving = front as GoalMoveCloseToTarget;
        return moving != null && moving.getTarget() == target && !moving.isComplete() && !moving.hasFailed();
    }

    private void replaceBy(Goal goal)
    {
        removeAllSubgoals();
        addSubgoal(goal);
    }
}
