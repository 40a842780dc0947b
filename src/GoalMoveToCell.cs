/// <summary>
/// Walks the unit to a battle cell: asks its path planner for a path, then follows it
/// (GoalFollowPathCheckingToAttack). Fails when no path is found.
/// </summary>
public class GoalMoveToCell : GoalComposite
{
    private readonly Point cell;
    /// <summary>
    /// True from an accepted path request until the planner's ready or no-path message; while it is
    /// true, process runs no subgoals.
    /// </summary>
    private bool waitingPath;

    public GoalMoveToCell(Unit owner, Point cell) : base(owner, GoalType.goal_move_to_cell)
    {
        this.cell = cell;
    }

    public override void activate()
    {
        status = GoalResults.active;
        removeAllSubgoals();
        // A refused request fails the goal at once, with no message to wait for.
        waitingPath = owner.getPathPlanner().requestPathToCell(cell);
        if (!waitingPath)
        {
            status = GoalResults.failed;
        }
    }

    public override GoalResults process()
    {
        activateIfInactive();
        if (status == GoalResults.active && !waitingPath)
        {
            status = processSubgoals();
        }
        return status;
    }

    public override bool handleMessage(Telegram msg)
    {
        // Only messages from this unit's own planner, and only while a path is awaited, are
        // handled here; anything else goes to the front subgoal.
        if (waitingPath && msg.extraInfo == owner.getPathPlanner())
        {
            if (msg.msg == MessageType.Msg_PathReady)
            {
                waitingPath = false;
                // The follow subgoal comes from a pool and is given the planner's finished path.
                addSubgoal(PoolSystem.GFPathCheckAttackPool.newObject().init(owner, owner.getPathPlanner().getPath()));
                return true;
            }
            if (msg.msg == MessageType.Msg_NoPathAvailable)
            {
                waitingPath = false;
                status = GoalResults.failed;
                return true;
            }
        }
        return forwardMessageToFrontMostSubgoal(msg);
    }

    public override void terminate()
    {
        if (waitingPath)
        {
            // A pending request is cancelled so the planner stops working for a goal that has
            // ended.
            owner.getPathPlanner().cancel();
            waitingPath = false;
        }
        removeAllSubgoals();
    }
}
