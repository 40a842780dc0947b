/// <summary>
/// Drives a unit's UnitState, the same flow as DefenseBuildingStateMachine: the current state runs
/// on every update and gets messages first.
/// </summary>
public class UnitStateMachine
{
    private Unit owner;
    private UnitState currentState;
    private UnitState previousState;

    public UnitStateMachine(Unit owner)
    {
        this.owner = owner;
    }

    /// <summary>Sets the state without exit or enter (the first state).</summary>
    public void setCurrentState(UnitState s)
    {
        currentState = s;
    }

    public void update(float dt)
    {
        if (currentState != null)
        {
            currentState.execute(owner, dt);
        }
    }

    public bool handleMessage(Telegram msg)
    {
        return currentState != null && currentState.onMessage(owner, msg);
    }

    /// <summary>Exits the current state and enters the new one; the current state must be set.</summary>
    public void changeState(UnitState newState)
    {
        DebugUtils.Assert(newState != null, "<UnitStateMachine::changeState>:trying to assign null state to current");
        previousState = currentState;
        currentState.exit(owner);
        currentState = newState;
        currentState.enter(owner);
    }

    public UnitState getCurrentState()
    {
        return currentState;
    }

    public UnitState getPreviousState()
    {
        return previousState;
    }
}
