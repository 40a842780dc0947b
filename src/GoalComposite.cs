using System.Collections.Generic;

/// <summary>
/// A goal made of subgoals that run one after the other: the front one is processed, and finished or
/// failed ones are dropped (terminated and released). addSubgoal puts a goal at the front, so a plan
/// is added last step first.
/// </summary>
public abstract class GoalComposite : Goal
{
    protected readonly List<Goal> subgoals = new List<Goal>();

    protected GoalComposite(Unit owner, GoalType type) : base(owner, type)
    {
    }

    public override void addSubgoal(Goal goal)
    {
        subgoals.Insert(0, goal);
    }

    public void removeAllSubgoals()
    {
        // Copied first: a subgoal's terminate may reach back into this list.
        Goal[] goals = subgoals.ToArray();
        subgoals.Clear();
        for (int i = 0; i < goals.Length; i++)
        {
            goals[i].terminate();
            goals[i].release();
        }
    }

    /// <summary>
    /// Drops finished and failed subgoals from the front, then processes the next one. Returns its
    /// status, except that a completed subgoal with more to follow gives active; with no subgoal left
    /// it is completed.
    /// </summary>
    protected GoalResults processSubgoals()
    {
        while (subgoals.Count > 0 && (subgoals[0].isComplete() || subgoals[0].hasFailed()))
        {
            Goal done = subgoals[0];
            subgoals.RemoveAt(0);
            done.terminate();
            done.release();
        }
        if (subgoals.Count == 0)
        {
            return GoalResults.completed;
        }
        GoalResults result = subgoals[0].process();
        if (result == GoalResults.completed && subgoals.Count > 1)
        {
            return GoalResults.active;
        }
        return result;
    }

    protected bool forwardMessageToFrontMostSubgoal(Telegram msg)
    {
        return subgoals.Count > 0 && subgoals[0].handleMessage(msg);
    }

    public override bool handleMessage(Telegram msg)
    {
        return forwardMessageToFrontMostSubgoal(msg);
    }

    public override void render()
    {
        for (int i = 0; i < subgoals.Count; i++)
        {
            subgoals[i].render();
        }
    }

    public override void release()
    {
        removeAllSubgoals();
    }

    protected Goal frontSubgoal()
    {
        return subgoals.Count > 0 ? subgoals[0] : null;
    }
}
