namespace GarnoVik.Game
{
    /// <summary>
    /// Downloads the long log of the recorded battle replayID, for its replay scene: the defender's base ("dgs") and
    /// the battle's frames, as GameStateVP400 reads them in a replay.
    /// </summary>
    public class GetReplay : ClientAction
    {
        public GetReplay(HttpClient client, string replayID, ActionComplete onComplete) : base(client, onComplete, "GET", "/replay?i=" + System.Uri.EscapeDataString(replayID))
        {
        }
    }
}
