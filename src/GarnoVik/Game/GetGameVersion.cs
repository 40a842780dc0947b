namespace GarnoVik.Game
{
    /// <summary>
    /// Asks the server's game version: the answer is {"v"}.
    /// </summary>
    public class GetGameVersion : ClientAction
    {
        public GetGameVersion(HttpClient client, ActionComplete onComplete) : base(client, onComplete, "GET", "/version")
        {
        }
    }
}
