using C5;

/// <summary>
/// Waits a number of seconds: on activation it sends its unit a Msg_WaitFinish that far in the future
/// and completes when it comes back. Pooled (PoolSystem.GoalWaitPool): take one and init it.
/// </summary>
public class GoalWait : Goal
{
    private float seconds;
    private IPriorityQueueHandle<Telegram> waitMsg;

    public GoalWait() : base(null, GoalType.goal_wait)
    {
    }

    public GoalWait init(Unit owner, float seconds)
    {
        this.owner = owner;
        this.seconds = seconds;
        waitMsg = null;
        status = GoalResults.inactive;
        return this;
    }

    public override void activate()
    {
        status = GoalResults.active;
        waitMsg = Singleton<MessageDispatcher>.Instance.DispatchMsg(seconds, owner.getID(), owner.getID(), MessageType.Msg_WaitFinish, this, true, true);
    }

    public override GoalResults process()
    {
        activateIfInactive();
        return status;
    }

    public override bool handleMessage(Telegram msg)
    {
        if (msg.msg != MessageType.Msg_WaitFinish || msg.extraInfo != this)
        {
            return false;
        }
        waitMsg = null;
        status = GoalResults.completed;
        return true;
    }

    public override void terminate()
    {
        if (waitMsg != null)
        {
            Telegram pending = null;
            if (Singleton<MessageDispatcher>.Instance.FindMsg(waitMsg, ref pending))
            {
                Singleton<MessageDispatcher>.Instance.DeleteMsg(waitMsg);
            }
            waitMsg = null;
        }
    }

    public override void release()
    {
        PoolSystem.GoalWaitPool.free(this);
    }
}
