namespace GarnoVik.Game
{
    /// <summary>
    /// Downloads the main player's game state, as GameStateVP400.loadPlayerGameState reads it.
    /// </summary>
    public class GetGameState : ClientAction
    {
        public GetGameState(HttpClient client, ActionComplete onComplete) : base(client, onComplete, "GET", "/state")
        {
        }
    }
}
