/// <summary>
/// A scene SceneManager can show: its TID, its name, the player it belongs to and its open mode.
/// </summary>
public interface IScene
{
    TID getTID();
    string getPlayerID();
    string getSceneName();
    EScene getOpenMode();
    void setPlayerID(string pId);
}
