namespace GarnoVik.Game
{
    /// <summary>
    /// Logs in with the uid and token headers: the answer is {"session","s"}, the session for GameClient.setSessionID and the server time (s).
    /// </summary>
    public class Login : ClientAction
    {
        public Login(HttpClient client, ActionComplete onComplete) : base(client, onComplete, "POST", "/login")
        {
        }
    }
}
