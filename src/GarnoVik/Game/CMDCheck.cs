using UnityEngine;

namespace GarnoVik.Game
{
    /// <summary>
    /// The answer handler of a command sent without a callback of its own: a refused or unanswered command is
    /// logged. The object (the building, system... that sent it) keys GameClient's per-object command queue.
    /// </summary>
    public class CMDCheck
    {
        private CMD cmd;
        private object objCheck;

        public CMDCheck(CMD cmd, object objCheck)
        {
            this.cmd = cmd;
            this.objCheck = objCheck;
        }

        public object getobject()
        {
            return objCheck;
        }

        public void resHandler(ClientAction action)
        {
            if (!action.success())
            {
                Debug.LogError("CMD " + cmd + " failed, HTTP status " + action.getStatus());
            }
        }
    }
}
