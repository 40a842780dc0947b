/// <summary>
/// The scene shown from the start until the main player's village has loaded for the first time.
/// </summary>
public class StartScene : IScene
{
    public string playerID;

    public StartScene(string playerID)
    {
        this.playerID = playerID;
    }
    public TID getTID()
    {
        return TID.TID_SCENE_START;
    }
    public string getPlayerID()
    {
        return playerID;
    }
    public string getSceneName()
    {
        return "StartScene";
    }
    public EScene getOpenMode()
    {
        return EScene.Loading;
    }
    public void setPlayerID(string pId)
    {
        playerID = pId;
    }
}
