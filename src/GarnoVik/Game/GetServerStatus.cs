namespace GarnoVik.Game
{
    /// <summary>
    /// Asks whether the server is up: the answer is {"status","s"} ("online", server time).
    /// </summary>
    public class GetServerStatus : ClientAction
    {
        public GetServerStatus(HttpClient client, ActionComplete onComplete) : base(client, onComplete, "GET", "/status")
        {
        }
    }
}
