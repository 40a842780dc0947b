namespace GarnoVik.Game
{
    /// <summary>
    /// Signs up a new player: the answer is {"uid","token"}, the credentials for GameClient.setCredentials(token, uid).
    /// </summary>
    public class SignUpAction : ClientAction
    {
        public SignUpAction(HttpClient client, ActionComplete onComplete) : base(client, onComplete, "POST", "/signup")
        {
        }
    }
}
