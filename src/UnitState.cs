using UnityEngine;

/// <summary>
/// Same contract as DefenseBuildingState, for units, without the debug drawing.
/// </summary>
public abstract class UnitState
{
    //this will execute when the state is entered
    public abstract void enter(Unit entity);

    //this is the states normal update function
    public abstract void execute(Unit entity, float dt);

    //this will execute when the state is exited. 
    public abstract void exit(Unit entity);

    //this executes if the agent receives a message from the 
    //message dispatcher
    public abstract bool onMessage(Unit entity, Telegram msg);
}
