using GarnoVik.Ai.TPS;

/// <summary>
/// Attacks the unit's current target from where the unit stands (the unit's weapon fires on its
/// attack animation). Completes when the target is gone or changed, fails when it is out of reach.
/// Pooled (PoolSystem.GAttackTargetPool): take one and init it.
/// </summary>
public class GoalAttackTarget : Goal
{
    private BattleMapGameEntity target;

    public GoalAttackTarget() : base(null, GoalType.goal_attack_target)
    {
    }

    public GoalAttackTarget init(Unit owner)
    {
        this.owner = owner;
        target = null;
        status = GoalResults.inactive;
        return this;
    }

    public override void activate()
    {
        status = GoalResults.active;
        TargetingSystem targSys = owner.getTargetSys();
        target = targSys.getTarget();
        if (target == null)
        {
            status = GoalResults.completed;
            return;
        }
        owner.getSteering().moveToOff();
        if (!owner.isAttacking())
        {
            // A unit attacked tells its target, which may then fight back (Msg_IAttackYou).
            owner.attack(!targSys.isTargetingABuilding());
        }
        owner.battleMap.getTPS().setPointStateOfTarget(owner, target, (byte)Point_State.OCCUPIED, null);
    }

    public override GoalResults process()
    {
        activateIfInactive();
        if (status != GoalResults.active)
        {
            return status;
        }
        TargetingSystem targSys = owner.getTargetSys();
        if (targSys.getTarget() != target || target.isDead() || target.isDisabled() || !owner.isAttacking())
        {
            status = GoalResults.completed;
        }
        else if (!targSys.isTargetAttackable())
        {
            status = GoalResults.failed;
        }
        return status;
    }

    public override void terminate()
    {
        if (owner.isAttacking())
        {
            owner.stopAttack();
        }
        if (target != null)
        {
            owner.battleMap.getTPS().setPointStateOfTarget(owner, target, (byte)Point_State.GROUND, null);
        }
        target = null;
    }

    public override void release()
    {
        PoolSystem.GAttackTargetPool.free(this);
    }
}
