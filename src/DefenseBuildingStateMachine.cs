/*
 * Drives a DefenseBuilding through DefenseBuildingState objects: a current state, the one before
 * it, and an optional global state that runs alongside. Each update calls the global state's
 * execute and then the current state's, with the same elapsed time. Transitions go through
 * changeState, which the detect and attack states call from their own execute.
 */
using UnityEngine;
using System;

public class DefenseBuildingStateMachine
{
    private DefenseBuilding owner;

    private DefenseBuildingState currentState;

    private DefenseBuildingState previousState;

    private DefenseBuildingState globalState;

    public DefenseBuildingStateMachine(DefenseBuilding owner)
    {
        this.owner = owner;
    }

    public void setCurrentState(DefenseBuildingState s) { currentState = s; }
    public void setGlobalState(DefenseBuildingState s) { globalState = s; }
    public void setPreviousState(DefenseBuildingState s) { previousState = s; }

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
        // The current state sees a telegram first, and the global state gets it only when the
        // current state returns false.
        if (currentState != null && currentState.onMessage(owner, msg))
            return true;
        if (globalState != null && globalState.onMessage(owner, msg))
            return true;
        return false;
    }


    public void changeState(DefenseBuildingState newState)
    {
        DebugUtils.Assert(newState != null, "<StateMachine::ChangeState>:trying to assign null state to current");

        // The order matters: previous is saved, then exit runs on the old state, and enter runs
        // only after the swap. A current state must already be set through setCurrentState,
        // because exit is called on it.
        previousState = currentState;

        currentState.exit(owner);

        currentState = newState;

        currentState.enter(owner);
    }


    public void revertToPreviousState()
    {
        // Since changeState stores the state being left as previous, two reverts in a row swap
        // back and forth between the same pair.
        changeState(previousState);
    }


    /// <summary>
    /// returns true if the current state's type is equal to the type of the class passed as a parameter. 
    /// </summary>
    public bool isInState(DefenseBuildingState st)
    {
        // Compares object references, which identifies a state because each shown state is reached
        // through one static Instance.
        if (currentState == st)
        { return true; }

        return false;
    }

    public DefenseBuildingState getCurrentState() { return currentState; }
    public DefenseBuildingState getGlobalState() { return globalState; }
    public DefenseBuildingState getPreviousState() { return previousState; }
    public String getNameOfCurrentState()
    {
        // Unless a state overrides ToString, this yields its type name.
        return currentState.ToString();
    }

    public void renderAtPos(ref Vector2 screenPos)
    {
        // Delegates drawing to the current state; the base state shifts pos.y down by 10 and
        // labels the state's type name there.
        currentState.renderAtPos(ref screenPos);
    }


}
