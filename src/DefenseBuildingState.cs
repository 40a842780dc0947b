using UnityEngine;

public abstract class DefenseBuildingState
{
    /// <summary>
    /// this will execute when the state is entered
    /// </summary>
    public abstract void enter(DefenseBuilding entity);

    /// <summary>
    /// this is the states normal update function
    /// </summary>
    public abstract void execute(DefenseBuilding entity, float dt);

    /// <summary>
    /// this will execute when the state is exited.
    /// </summary>
    public abstract void exit(DefenseBuilding entity);

    //this executes if the agent receives a message from the 
    //message dispatcher
    public abstract bool onMessage(DefenseBuilding entity, Telegram msg);

    /// <summary>
    /// Debug label for the state's type name. Each call moves pos.y down by 10, so repeated calls
    /// stack their lines. y is flipped with Screen.height to turn a bottom-origin position into GUI
    /// coordinates. This uses GUI.skin, so it must run inside OnGUI.
    /// </summary>
    public virtual void renderAtPos(ref Vector2 pos)
    {
        pos.y = pos.y - 10 ;
        GUIStyle fontStyle = new GUIStyle(GUI.skin.label);
        fontStyle.fontSize = 17;
        fontStyle.fontStyle = FontStyle.Bold;
        GUI.Label(new Rect(pos.x, (Screen.height - pos.y), 100 + pos.x, 22), this.GetType().ToString(), fontStyle);
    }

}
