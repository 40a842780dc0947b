using System;

/// <summary>
/// One thing a unit tries to do, as in a goal-driven agent: activate sets it going, process steps it
/// once a frame and returns its status, terminate cleans up when it ends or is dropped. A goal that is
/// inactive activates on its next process; a failed one may be set inactive to be tried again.
/// </summary>
public abstract class Goal
{
    public enum GoalResults { active, inactive, completed, failed }

    protected Unit owner;
    protected GoalType type;
    protected GoalResults status;

    protected Goal(Unit owner, GoalType type)
    {
        this.owner = owner;
        this.type = type;
        status = GoalResults.inactive;
    }

    public abstract void activate();

    public abstract GoalResults process();

    public abstract void terminate();

    /// <summary>True when the goal used the telegram; other telegrams go on to the unit.</summary>
    public virtual bool handleMessage(Telegram msg)
    {
        return false;
    }

    public virtual void addSubgoal(Goal goal)
    {
        throw new InvalidOperationException("An atomic goal has no subgoals: " + type);
    }

    public virtual void render()
    {
    }

    /// <summary>
    /// Called once the goal has been terminated and dropped: pooled goals go back to their pool here,
    /// composite goals drop their subgoals.
    /// </summary>
    public virtual void release()
    {
    }

    public bool isComplete() { return status == GoalResults.completed; }
    public bool isActive() { return status == GoalResults.active; }
    public bool isInactive() { return status == GoalResults.inactive; }
    public bool hasFailed() { return status == GoalResults.failed; }
    public GoalType getType() { return type; }

    protected void activateIfInactive()
    {
        if (status == GoalResults.inactive)
        {
            activate();
        }
    }

    /// <summary>A failed goal becomes inactive, so its next process activates it again.</summary>
    protected void reactivateIfFailed()
    {
        if (status == GoalResults.failed)
        {
            status = GoalResults.inactive;
        }
    }
}
