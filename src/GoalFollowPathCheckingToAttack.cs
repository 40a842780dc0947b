using System.Collections.Generic;

/// <summary>
/// Walks a path leg by leg, and stops as soon as the unit's target is within attack reach. Completes
/// then or at the end of the path. Pooled (PoolSystem.GFPathCheckAttackPool): take one and init it
/// with a path it then owns (its stack goes back to PoolSystem.stacksPool).
/// </summary>
public class GoalFollowPathCheckingToAttack : Goal
{
    private Stack<PathEdge> path;
    private PathEdge curEdge;

    public GoalFollowPathCheckingToAttack() : base(null, GoalType.goal_follow_path_checking_to_attack)
    {
    }

    public GoalFollowPathCheckingToAttack init(Unit owner, Stack<PathEdge> path)
    {
        this.owner = owner;
        this.path = path;
        curEdge = null;
        status = GoalResults.inactive;
        return this;
    }

    public override void activate()
    {
        status = GoalResults.active;
        owner.becomeStatic(false);
        nextEdge();
    }

    public override GoalResults process()
    {
        activateIfInactive();
        if (status != GoalResults.active)
        {
            return status;
        }
        TargetingSystem targSys = owner.getTargetSys();
        if (targSys.isTargetPresent() && targSys.isTargetAttackable())
        {
            owner.getSteering().moveToOff();
            status = GoalResults.completed;
        }
        else if (owner.getSteering().isAtTarget())
        {
            nextEdge();
        }
        else if (!owner.getSteering().isMoving())
        {
            // Stopped from outside (e.g. a spell): goes on along the same leg.
            owner.getSteering().moveTo(curEdge.destination);
        }
        return status;
    }

    private void nextEdge()
    {
        if (path == null || path.Count == 0)
        {
            owner.getSteering().moveToOff();
            status = GoalResults.completed;
            return;
        }
        curEdge = path.Pop();
        owner.getSteering().moveTo(curEdge.destination);
    }

    public override void terminate()
    {
        owner.getSteering().moveToOff();
        if (path != null)
        {
            path.Clear();
            PoolSystem.stacksPool.free(path);
            path = null;
        }
        curEdge = null;
    }

    public override void release()
    {
        PoolSystem.GFPathCheckAttackPool.free(this);
    }
}
