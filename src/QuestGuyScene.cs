/// <summary>
/// The quest guy on the world map, visited by the main player (playerID).
/// </summary>
public class QuestGuyScene : IScene
{
    public string playerID;

    public QuestGuyScene(string playerID)
    {
        this.playerID = playerID;
    }
    public TID getTID()
    {
        return TID.TID_SCENE_QUEST_GUY;
    }
    public string getPlayerID()
    {
        return playerID;
    }
    public string getSceneName()
    {
        return "QuestGuyScene";
    }
    public EScene getOpenMode()
    {
        return EScene.QuestGuy;
    }
    public void setPlayerID(string pId)
    {
        playerID = pId;
    }
}
