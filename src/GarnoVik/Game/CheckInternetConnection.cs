namespace GarnoVik.Game
{
    /// <summary>
    /// Asks the server for an empty answer: success() means it is reachable.
    /// </summary>
    public class CheckInternetConnection : ClientAction
    {
        public CheckInternetConnection(HttpClient client, ActionComplete onComplete) : base(client, onComplete, "GET", "/ping")
        {
        }
    }
}
