/*
 * A general finite state machine for a BaseGameEntity, holding a current, a previous and a global
 * State. update runs the global state's execute before the current state's. handleMessage offers a
 * telegram to the current state first and to the global state only when the current one declines.
 */
using System;

public class StateMachine
{
    private BaseGameEntity owner;

    private State currentState;

    private State previousState;

    private State globalState;

    public StateMachine(BaseGameEntity owner)
    {
        this.owner = owner;
    }

    public void setCurrentState(State s) { currentState = s; }
    public void setGlobalState(State s) { globalState = s; }
    public void setPreviousState(State s) { previousState = s; }

    public void update(float dt)
    {
        if (globalState != null)
        {
            globalState.execute(owner, dt);
        }

        if (currentState != null)
        {
            currentState.execute(owner, dt);
        }
    }


    public bool handleMessage(Telegram msg)
    {
        if (currentState != null && currentState.onMessage(owner, msg))
            return true;
        if (globalState != null && globalState.onMessage(owner, msg))
            return true;
        return false;
    }


    public void changeState(State newState)
    {
        // changeState saves the old state as previous, calls its exit, swaps in the new state and
        // calls its enter. setCurrentState must have set a state first, because exit is called on
        // it.
        DebugUtils.Assert(newState != null, "<StateMachine::ChangeState>:trying to assign null state to current");

        previousState = currentState;

        currentState.exit(owner);

        currentState = newState;

        currentState.enter(owner);
    }


    public void revertToPreviousState()
    {
        // Two reverts in a row toggle between the same two states, since each change stores the
        // state being left.
        changeState(previousState);
    }


    /// <summary>
    /// returns true if the current state is the state passed as a parameter.
    /// </summary>
    public bool isInState(State st)
    {
        // A reference comparison, so it matches a specific state object rather than any instance
        // of its type.
        if (currentState == st)
        { return true; }

        return false;
    }

    public State getCurrentState() { return currentState; }
    public State getGlobalState() { return globalState; }
    public State getPreviousState() { return previousState; }
    public String getNameOfCurrentState()
    {
        return currentState.ToString();
    }

}
