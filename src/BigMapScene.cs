/// <summary>
/// The world map, seen by the main player (playerID).
/// </summary>
public class BigMapScene : IScene
{
    public string playerID;

    public BigMapScene(string playerID)
    {
        this.playerID = playerID;
    }
    public TID getTID()
    {
        return TID.TID_SCENE_BIGMAP;
    }
    public string getPlayerID()
    {
        return playerID;
    }
    public string getSceneName()
    {
        return "BigMapScene";
    }
    public EScene getOpenMode()
    {
        return EScene.BigMap;
    }
    public void setPlayerID(string pId)
    {
        playerID = pId;
    }
}
