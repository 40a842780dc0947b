namespace GarnoVik.Game
{
    /// <summary>
    /// Downloads the base of the world-map node nodeID (another player's village or a camp), for its attack or scout
    /// scene, as GameStateVP400.loadEnemyPlayerGameState reads it.
    /// </summary>
    public class GetEnemyGameState : ClientAction
    {
        public GetEnemyGameState(HttpClient client, string nodeID, ActionComplete onComplete) : base(client, onComplete, "GET", "/enemy?i=" + System.Uri.EscapeDataString(nodeID))
        {
        }
    }
}
