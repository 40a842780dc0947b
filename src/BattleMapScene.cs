/// <summary>
/// Stores a player ID and open mode for a battle map scene, and exposes them through IScene getters
/// along with the fixed battle map TID and a name built from the mode.
/// </summary>
public class BattleMapScene: IScene
{
    public string playerID;
    public EScene openMode;

    public GarnoVik.Game.ClientAction clientAction;

    public BattleMapScene(string playerID, EScene openMode)
    {
        this.playerID = playerID;
        this.openMode = openMode;
    }
    public TID getTID()
    {
        return TID.TID_SCENE_BATTLEMAP;
    }
    public string getPlayerID()
    {
        return this.playerID;
    }
    public string getSceneName()
    {
        // The name is the enum member's name plus "Scene", so a mode named X gives "XScene".
        return this.openMode.ToString() + "Scene";
    }
    public EScene getOpenMode()
    {
        return this.openMode;
    }
    public void setPlayerID(string pId)
    {
        this.playerID = pId;
    }

}
