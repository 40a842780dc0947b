/*
 * Runs a Socket.IO connection on SocketIOComponent that authenticates with the HTTP client's
 * headers and routes server push events to one shared GameUpdate. connectEvent opens the socket
 * and registers connection handlers. When the server emits authenticate, the client replies with
 * the headers, and the authenticated reply marks the socket opened and raises
 * OnSocketConnectStateChanged(true). The turn...On methods attach or detach groups of GameUpdate
 * handlers by event name. A server disconnect, or a disconected status from GameClientStatus,
 * tears the connection down; the opened flag keeps the true notification and disconnectSocket's
 * teardown to one run per authenticated connection.
 */
using SocketIO;
using UnityEngine;

namespace GarnoVik.Game
{
    public class GameClientSocket : SocketIOComponent
    {
        /// <summary>
        /// Raised with true on the first authenticated event of a connection and with false on
        /// every disconnect.
        /// </summary>
        public delegate void SocketConnectStateChanged(bool connected);
        public event SocketConnectStateChanged OnSocketConnectStateChanged;

        /// <summary>
        /// Set only by authenticatedEvent and cleared by disconnectEvent. It gates disconnectSocket
        /// and the call to Client.disconnect.
        /// </summary>
        private bool opened = false;

        /// <summary>
        /// One GameUpdate instance receives every push event and is shared with callers through
        /// getGameUpdate.
        /// </summary>
        private GameUpdate gameUpdate = new GameUpdate();

        public override void Awake()
        {
            base.Awake();
            this.opened = false;

            GameClientStatus status = GameObject.Find("GarnoVikGameClientStatus").GetComponent<GameClientStatus>();
            status.OnGameClientStatusChanged += onGameClientStatusChanged;
        }

        public void connectEvent()
        {
            url = "ws://203.0.113.10:18001/socket.io/?EIO=4&transport=websocket";
            // The socket is initialised and connected before handlers are registered. The handler
            // passed for "connect" is the private overload connectEvent(SocketIOEvent), not this
            // method.
            base.init();
            base.Connect();
            base.On("connect", connectEvent);
            base.On("disconnect", disconnectEvent);
            base.On("authenticated", authenticatedEvent);
            base.On("authenticate", authenticateEvent);
        }

        public void turnBigMapMovesNotificationsOn(bool on)
        {
            if (on)
            {
                base.On(CMD.CreateMove.ToString(), gameUpdate.CreateMove);
                base.On(CMD.RecallMove.ToString(), gameUpdate.RecallMove);
                base.On(CMD.CancelMove.ToString(), gameUpdate.CancelMove);
                base.On(CMD.FinishNowMove.ToString(), gameUpdate.FinishNowMove);
                base.On(CMD.BoostMove.ToString(), gameUpdate.BoostMove);
                base.On(CMD.AllMoves.ToString(), gameUpdate.AllMoves);
                base.On(CMD.CaravanCreated.ToString(), gameUpdate.CaravanCreated);
                
            }
            else
            {
                base.Off(CMD.CreateMove.ToString(), gameUpdate.CreateMove);
                base.Off(CMD.RecallMove.ToString(), gameUpdate.RecallMove);
                base.Off(CMD.CancelMove.ToString(), gameUpdate.CancelMove);
                base.Off(CMD.FinishNowMove.ToString(), gameUpdate.FinishNowMove);
                base.Off(CMD.BoostMove.ToString(), gameUpdate.BoostMove);
                base.Off(CMD.AllMoves.ToString(), gameUpdate.AllMoves);
                base.Off(CMD.CaravanCreated.ToString(), gameUpdate.CaravanCreated);
            }
        }

        public void turnBigMapNodeNotificationsOn(bool on)
        {
            if (on)
            {
                // NodeUpdate and NodeRemoved are attached as a pair, guarded only by
                // base.isAddedAndIsSingleOn on the NodeUpdate name.
                if (!base.isAddedAndIsSingleOn(CMD.NodeUpdate.ToString()))
                {
                    base.On(CMD.NodeUpdate.ToString(), gameUpdate.NodeUpdate);
                    base.On(CMD.NodeRemoved.ToString(), gameUpdate.NodeRemoved);
                }
                if (!base.isAddedAndIsSingleOn(CMD.NodeUpdate.ToString()))
                {
                    base.On(CMD.NodeUpdate.ToString(), gameUpdate.NodeUpdate);
                    base.On(CMD.NodeRemoved.ToString(), gameUpdate.NodeRemoved);
                }
                var mapCellEvent = CMD.GetBigMapCellState.ToString();
                // The map cell handler has its own guard on its own event name.
                if (!base.isAddedAndIsSingleOn(mapCellEvent))
                {
                    base.On(mapCellEvent, gameUpdate.GetBigMapCellState);
                }
            }
            else
            {
                base.Off(CMD.NodeUpdate.ToString(), gameUpdate.NodeUpdate);
                base.Off(CMD.NodeRemoved.ToString(), gameUpdate.NodeRemoved);
            }
        }

        public void turnServerNotificationsOn(bool on)
        {
            if (on)
            {
                //NOTIFICATION
                base.On(CMD.Notification.ToString(), gameUpdate.Notification);
            }
            else
            {
                base.Off(CMD.Notification.ToString(), gameUpdate.Notification);
            }
        }

        private void connectEvent(SocketIOEvent e)
        {
            if(opened)
            {
                return;
            }
        }

        private void authenticatedEvent(SocketIOEvent e)
        {
            // Later authenticated events on an already opened connection are ignored.
            if (opened)
            {
                return;
            }
            opened = true;
            if (OnSocketConnectStateChanged != null)
            {
                OnSocketConnectStateChanged(true);
            }
        }

        private void authenticateEvent(SocketIOEvent e)
        {
            // Replies with the header dictionary of Client.getClientSingleton() serialised as
            // JSON, so uid, token and session must already be set for the server to accept it.
            var auth = new JSONObject(Client.getClientSingleton().headers);
            base.Emit("authenticate", auth);
        }

        private void disconnectEvent(SocketIOEvent e)
        {
            // The component is disabled and the socket aborted first. Client.disconnect runs only
            // if this connection had authenticated, and listeners are told false before opened is
            // cleared.
            base.enabled = false;
            base.abort();
            if(opened)
            {
                Client.disconnect();
            }
            if (OnSocketConnectStateChanged != null)
            {
                OnSocketConnectStateChanged(false);
            }
            opened = false;
        }

        public GameUpdate getGameUpdate()
        {
            return this.gameUpdate;
        }

        public void disconnectSocket()
        {
            // Does nothing unless authenticated. It detaches all notification groups, closes the
            // socket and removes the connect and disconnect handlers, then runs the same teardown
            // as OnDestroy.
            if (opened)
            {
                turnBigMapMovesNotificationsOn(false);
                turnBigMapNodeNotificationsOn(false);
                turnServerNotificationsOn(false);
                Close();
                base.Off("connect", connectEvent);
                base.Off("disconnect", disconnectEvent);
                OnDestroy();
            }
        }

        private void onGameClientStatusChanged(GameClientStatus.State state)
        {
            switch (state)
            {
                case GameClientStatus.State.disconected:
                    disconnectSocket();
                    break;
                default:
                    break;
            }
        }

        public override void OnDestroy()
        {
            //if acivity destroyed
            if (GarnoVik.Loading.StartGameFlow.reLoading|| GameApplication.quitting)
            {
                // During a reload or quit the base teardown and unsubscription are skipped
                // entirely.
                return;
            }
            base.OnDestroy();

            //to avoid destroy from during the ad reward async "reontest nulled error" 
            GameObject gameClientStatus = GameObject.Find("GarnoVikGameClientStatus");
            if (gameClientStatus != null)
            {
                GameClientStatus status = gameClientStatus.GetComponent<GameClientStatus>();
                status.OnGameClientStatusChanged -= onGameClientStatusChanged;
            }
            // Drops all listeners so nothing is notified after teardown.
            OnSocketConnectStateChanged = null;
        }

        public bool isOpened()
        {
            return this.opened;
        }
    }
}
