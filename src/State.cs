using UnityEngine;
/// <summary>
/// States keep no per-entity data and receive the entity on every call. One instance can therefore
/// serve every entity.
/// </summary>
public abstract class State
{
    //this will execute when the state is entered
    public abstract void enter(BaseGameEntity entity);

    //this is the states normal update function
    public abstract void execute(BaseGameEntity entity, float dt);

    //this will execute when the state is exited. 
    public abstract void exit(BaseGameEntity entity);

    //this executes if the agent receives a message from the 
    //message dispatcher
    public abstract bool onMessage(BaseGameEntity entity, Telegram msg);


}
