/*
 * Keeps one header dictionary for the client's requests, holding the JSON content type, the uid
 * and token credentials, and the session, and caches the credentials through SaveSys. Each request
 * is built as a ClientAction, added to the actions list and sent; its completion comes back to
 * removeAction. removeAction retries commands that were held in per-object queues because their ID
 * had not yet validated, then drops the action. Awake has to run before anything else, since it
 * creates the headers, the action list and the queue dictionary and subscribes to
 * GameClientStatus. A disconnected status cancels every pending action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarnoVik.Game
{
    public class GameClient : HttpClient
    {
        /// <summary>
        /// When enabled, setCredentials swaps whatever values it is given for the two fields below.
        /// </summary>
        [Header("Fake Credentials")]
        public bool _useFakeCredentials = false;
        public string _userID;
        public string _fbToken;

        /// <summary>
        /// Only setState writes this: removeAction sets peekReq after an action that finished with
        /// an accepted result, and a disconnected status sets disconected.
        /// </summary>
        enum State : byte
        {
            waitForReq = 0,
            peekReq = 1,
            waitForRes = 2,
            disconected = 3
        };

        private State state;

        private const short TIME_OUT_REQ_SEC = 5;
        private const short AUTO_DISCONECT_SEC = 5;
        private const short AUTO_ARE_YOU_HERE_SEC = 5;
        /// <summary>
        /// False to reuse the same client between different sessions
        /// </summary>
        public bool newClientPerSessionDebug = false;
        /// <summary>
        /// All the headers to be sent
        /// </summary>
        public Dictionary<string, string> headers;
        /// <summary>
        /// Indicates if it's all set, ready to be used
        /// </summary>
        private bool hasCredentialsSet = false;
        /// <summary>
        /// To measure ping game server latency 
        /// </summary>
        private LatencyMeasure latencyMeasure;
        /// <summary>
        /// All of the current actions
        /// </summary>
        private IList<ClientAction> actions;
        /// <summary>
        /// Holds commands whose ID failed validation, keyed by the objCheck object passed to
        /// sendCmd. A key stays until its queue has been fully drained.
        /// </summary>
        private IDictionary<object, Queue<SendCmd>> cmdPerObjectQueue;

        // Use this for initialization
        public void Awake()
        {
            hasCredentialsSet = false;
            state = State.waitForReq;

            // The initial capacity of 1 is only a hint; uid, token and session are added later.
            headers = new Dictionary<string, string>(1);
            headers.Add("Content-Type", "application/json");

            // Restores the cached login so the uid and token headers exist before the first
            // action. setCredentials writes the same values back to SaveSys.
            if (hasCredentials())
            {
                var fbAccessToken = SaveSys.getString(SaveSys.Persistent.LOGIN_FB_TOKEN.ToString(), string.Empty, SaveSys.Mode.Local);
                var userID = SaveSys.getString(SaveSys.Persistent.LOGIN_USER_ID.ToString(), string.Empty, SaveSys.Mode.Local);
                setCredentials(fbAccessToken, userID);
            }

            this.actions = new List<ClientAction>(2);
            // Relies on a scene object with this exact name carrying a GameClientStatus; Find
            // returns null if that object is absent.
            GameClientStatus status = GameObject.Find("GarnoVikGameClientStatus").GetComponent<GameClientStatus>();
            status.OnGameClientStatusChanged += onGameClientStatusChanged;
            cmdPerObjectQueue = new Dictionary<object, Queue<SendCmd>>();
        }

        /// <summary>
        /// Sets the authentication token
        /// </summary>
        /// <param name="sessionID"></param>
        public void setSessionID(String sessionID)
        {
            // A null or empty value only logs and leaves any earlier session header in place.
            if (!string.IsNullOrEmpty(sessionID))
            {
                headers["session"] = sessionID.ToString();
            }
            else
            {
                Debug.Log("Client Login  , Fail");
            }
        }

        /// <summary>
        /// Sets the credentials
        /// </summary>
        /// <param name="fbToken"></param>
        /// <param name="userID"></param>
        public void setCredentials(String fbToken, String userID)
        {
            // In fake mode both arguments are replaced, so the caller's values are ignored even if
            // they are valid.
            if (_useFakeCredentials)
            {
                fbToken = _fbToken;
                userID = _userID;
                Debug.LogWarning("Using fake Credentials, be sure that the user \"" + userID + "\" with fb \"" + fbToken + "\" Exist");
            }
            // Both values must be non-empty. For example, ("abc", "") gives false, leaves any
            // earlier uid and token headers as they were and saves nothing.
            hasCredentialsSet = !string.IsNullOrEmpty(fbToken) && !string.IsNullOrEmpty(userID);

            if (hasCredentialsSet)
            {
                headers["uid"] = userID.ToString();
                headers["token"] = fbToken.ToString();
                SaveSys.setString(SaveSys.Persistent.LOGIN_FB_TOKEN.ToString(), fbToken, SaveSys.Mode.Local);
                SaveSys.setString(SaveSys.Persistent.LOGIN_USER_ID.ToString(), userID, SaveSys.Mode.Local);
            }
            else
            {
                Debug.LogError("Client has credentials: NOT OK");
            }
        }

        /// <summary>
        /// Check if it has a cached credentials
        /// </summary>
        public bool hasCredentials()
        {
            // Looks only at local storage, not at the current headers.
            var uid = SaveSys.getString(SaveSys.Persistent.LOGIN_USER_ID.ToString(), string.Empty, SaveSys.Mode.Local);
            var token = SaveSys.getString(SaveSys.Persistent.LOGIN_FB_TOKEN.ToString(), string.Empty, SaveSys.Mode.Local);
            return !string.IsNullOrEmpty(uid) && !string.IsNullOrEmpty(token);
        }

        public bool hasSessionId()
        {
            // True once setSessionID has received a non-empty value.
            return headers.ContainsKey("session");
        }

        public int getLatencyAvgMS()
        {
            // The measurer is created on first use, so the null check after it always passes.
            if (latencyMeasure == null)
            {
                latencyMeasure = new LatencyMeasure(this);
            }
            int result = 0;
            if (latencyMeasure != null)
            {
                result = latencyMeasure.getLatencyAvgMS();
            }
            return result;
        }

        public ClientAction singUp(ClientAction.ActionComplete onCmdComplete)
        {
            ClientAction singUp = null;
            singUp = new SignUpAction(this, onCmdComplete);
            this.sendAction(singUp);
            return singUp;
        }

        public ClientAction login(ClientAction.ActionComplete onCmdComplete)
        {
            ClientAction login = null;
            login = new Login(this, onCmdComplete);
            this.sendAction(login);
            return login;
        }

        public ClientAction sendCmd(CMD cmd, params string[] args)
        {
            ClientAction request = null;
            // The default handler comes from a CMDCheck with no object. Like the overload below,
            // this path skips the per-object queue.
            request = new SendCmd(this, cmd, new ClientAction.ActionComplete(new CMDCheck(cmd, null).resHandler), args);
            this.sendAction(request);
            return request;
        }

        public ClientAction sendCmd(CMD cmd, ClientAction.ActionComplete onCmdComplete, params string[] args)
        {
            ClientAction request = null;
            request = new SendCmd(this, cmd, onCmdComplete, args);
            this.sendAction(request);
            return request;
        }

        /// <summary>
        /// Only this overload goes through the validation and queueing step.
        /// </summary>
        public ClientAction sendCmd(CMD cmd, object objCheck, params string[] args)
        {
            ClientAction request = null;
            var sendCmd = new SendCmd(this, cmd, new CMDCheck(cmd, objCheck), args);
            request = sendCmd;
            sendOrEnqueCMD(sendCmd);
            return request;
        }

        private void sendOrEnqueCMD(SendCmd sendCmd)
        {
            // Commands that need no ID check are sent at once. Commands that need one are sent if
            // their ID is valid and otherwise parked under their objCheck. With a null objCheck,
            // the command is neither sent nor stored.
            if (CmdQueue.requieresValidateId(sendCmd.getCmd()))
            {
                if (CmdQueue.isIdValid(sendCmd))
                {
                    this.sendAction(sendCmd);
                }
                else
                {
                    Queue<SendCmd> cmdQueue = null;
                    object objCheck = sendCmd.getCmdCheck().getobject();
                    if (objCheck != null)
                    {
                        if (!cmdPerObjectQueue.TryGetValue(objCheck, out cmdQueue))
                        {
                            cmdQueue = new Queue<SendCmd>(1);
                            cmdPerObjectQueue.Add(objCheck, cmdQueue);
                        }
                        cmdQueue.Enqueue(sendCmd);
                        Debug.LogError("CMD GOT ENQUEUED: " + sendCmd.getCmd() + " objHC " + sendCmd.getCmdCheck().getobject());
                    }

                }
            }
            else
            {
                this.sendAction(sendCmd);
            }            
        }

        private void tryToSendOtherCmdsInQueue(SendCmd sendCmd)
        {
            var objCheck = sendCmd.hasCmdCheck() ? sendCmd.getCmdCheck().getobject() : null;
            if (objCheck != null)
            {
                Queue<SendCmd> cmdQueue = null;
                if (cmdPerObjectQueue.TryGetValue(objCheck, out cmdQueue))
                {
                    // The count is taken first because sendOrEnqueCMD can put a command back into
                    // this same queue. For example, with 3 queued and 2 still invalid, the loop
                    // runs 3 times and leaves 2 behind.
                    var cmdQueueCount = cmdQueue.Count;
                    while(cmdQueueCount-- > 0)
                    {
                        SendCmd cmd = cmdQueue.Dequeue();
                        Debug.LogError("CMD GOT DEQUEUED: " + cmd.getCmd() + " objHC " + cmd.getCmdCheck().getobject());
                        sendOrEnqueCMD(cmd);

                    }
                    cmdQueueCount = cmdQueue.Count;
                    // The key is dropped only when every command it held has left the queue.
                    if (cmdQueueCount == 0) cmdPerObjectQueue.Remove(objCheck);
                }
            }
        }

        public void sendAction(ClientAction cAction)
        {
            this.actions.Add(cAction);
            // The handler is attached before send, so removeAction also runs for a completion
            // raised inside send.
            cAction.OnActionComplete += removeAction;
            
            cAction.send();            
        }

        
        private void removeAction(ClientAction action)
        {
            var sendCmd = action as SendCmd;
            // Queued commands for the same object are retried whenever any SendCmd completes,
            // whatever its result.
            if(sendCmd != null)
            {
                tryToSendOtherCmdsInQueue(sendCmd);
            }
            // For success, notImplemented, notFound or teapot, the handler is detached and the
            // state moves to peekReq. For any other result the action only leaves the list, and
            // its handler stays attached.
            if (action.success() || action.notImplemented() || action.notFound() || action.teapot())
            {
                action.OnActionComplete -= removeAction;
                setState(State.peekReq);
                this.actions.Remove(action);
            }
            else
            {
                this.actions.Remove(action);
            }
        }

        private void clear()
        {
            // Each action is cancelled before the list is emptied; cmdPerObjectQueue is left as it
            // is.
            for (int i = 0; i < actions.Count; i++)
            {
                actions[i].cancel();
            }
            actions.Clear();
        }

        public ClientAction checkInternetConnection(ClientAction.ActionComplete onCmdComplete)
        {
            ClientAction action = null;
            action = new CheckInternetConnection(this, onCmdComplete);
            this.sendAction(action);
            return action;
        }

        public ClientAction getGameVersion(ClientAction.ActionComplete onCmdComplete)
        {
            ClientAction getGameVersion = null;
            getGameVersion = new GetGameVersion(this, onCmdComplete);
            this.sendAction(getGameVersion);
            return getGameVersion;
        }

        public ClientAction getServerStatus(ClientAction.ActionComplete onCmdComplete)
        {
            ClientAction action = null;
            action = new GetServerStatus(this, onCmdComplete);
            this.sendAction(action);
            return action;
        }

        public ClientAction downloadBigMapTmpl(ClientAction.ActionComplete onCmdComplete)
        {
            ClientAction action = null;
            action = new DownloadBigMapTmpl(this, onCmdComplete);
            this.sendAction(action);
            return action;
        }

        void setState(State newState)
        {
            state = newState;
        }

        private void onGameClientStatusChanged(GameClientStatus.State state)
        {
            switch (state)
            {
                // Only a disconnect is handled; every other status change is ignored.
                case GameClientStatus.State.disconected:
                    clear();
                    this.setState(State.disconected);
                    break;
                default:
                    break;
            }
        }

        void OnDestroy()
        {
            //if acivity destroyed
            if (GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting)
            {
                return;
            }
            GameObject gameClientStatus = GameObject.Find("GarnoVikGameClientStatus");
            if (gameClientStatus != null)
            {
                GameClientStatus status = gameClientStatus.GetComponent<GameClientStatus>();
                status.OnGameClientStatusChanged -= onGameClientStatusChanged;
            }
        }

        /// <summary>
        /// Reads the header set by setCredentials; Dictionary throws KeyNotFoundException if no
        /// valid credentials were ever set.
        /// </summary>
        public String getID()
        {
            return headers["uid"];
        }

        public string getFbToken()
        {
            // Same as getID: fails the same way until setCredentials has accepted a token.
            return headers["token"];
        }
    }
}
