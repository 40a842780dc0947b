/*
 * Builds the JSON body of a POST /cmd request for one game command, and keeps the command, its
 * string arguments and an optional CMDCheck for the client to read back through the getters.
 */
using SimpleJSON;

namespace GarnoVik.Game
{
    /// <summary>
    /// A game command: POST /cmd {"cmd":"UpgradeBuilding","args":["12",...]}. Made with a CMDCheck, the check's
    /// resHandler takes the answer and the check's object keys GameClient's per-object command queue.
    /// </summary>
    public class SendCmd : ClientAction
    {
        private CMD cmd;
        private string[] args;
        private CMDCheck cmdCheck;

        public SendCmd(HttpClient client, CMD cmd, ActionComplete onCmdComplete, params string[] args) : base(client, onCmdComplete, "POST", "/cmd")
        {
            this.cmd = cmd;
            // Null args become an empty array, so getBody and getArgsArr never see null, and no
            // arguments give "args":[].
            this.args = args ?? new string[0];
        }

        /// <summary>
        /// The check's resHandler becomes the completion callback, and the check itself is then
        /// kept, so hasCmdCheck returns true.
        /// </summary>
        public SendCmd(HttpClient client, CMD cmd, CMDCheck cmdCheck, params string[] args) : this(client, cmd, cmdCheck.resHandler, args)
        {
            this.cmdCheck = cmdCheck;
        }

        protected override string getBody()
        {
            JSONNode body = new JSONClass();
            // The enum member's name is sent, and every argument goes as a JSON string.
            body["cmd"] = cmd.ToString();
            JSONArray arr = new JSONArray();
            for (int i = 0; i < args.Length; i++)
            {
                arr.Add(args[i]);
            }
            body["args"] = arr;
            return body.ToString();
        }

        public CMD getCmd()
        {
            return cmd;
        }

        public string[] getArgsArr()
        {
            return args;
        }

        public CMDCheck getCmdCheck()
        {
            return cmdCheck;
        }

        public bool hasCmdCheck()
        {
            return cmdCheck != null;
        }
    }
}
