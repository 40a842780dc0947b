using UnityEngine;

namespace GarnoVik.Game
{
    /// <summary>
    /// Static front of the game's connection: commands go over HTTP through the scene's GameClient, events over
    /// its GameClientSocket, and a disconnect goes through the GameClientStatus on "GarnoVikGameClientStatus".
    /// </summary>
    public static class Client
    {
        private static GameClient client;
        private static GameClientSocket socket;

        public static GameClient getClientSingleton()
        {
            if (client == null)
            {
                client = Object.FindObjectOfType<GameClient>();
            }
            return client;
        }

        private static GameClientSocket getSocket()
        {
            if (socket == null)
            {
                socket = Object.FindObjectOfType<GameClientSocket>();
            }
            return socket;
        }

        public static ClientAction sendCmd(CMD cmd, params string[] args)
        {
            return getClientSingleton().sendCmd(cmd, args);
        }

        public static ClientAction sendCmd(CMD cmd, ClientAction.ActionComplete onCmdComplete, params string[] args)
        {
            return getClientSingleton().sendCmd(cmd, onCmdComplete, args);
        }

        public static ClientAction sendCmd(CMD cmd, object objCheck, params string[] args)
        {
            return getClientSingleton().sendCmd(cmd, objCheck, args);
        }

        /// <summary>Emits the socket event named cmd, with data (JSON text) as its argument when given.</summary>
        public static void emitCmd(CMD cmd, string data = null)
        {
            GameClientSocket s = getSocket();
            if (s == null)
            {
                return;
            }
            if (data == null)
            {
                s.Emit(cmd.ToString());
            }
            else
            {
                s.Emit(cmd.ToString(), data);
            }
        }

        public static void turnBigMapMovesNotificationsOn(bool on)
        {
            GameClientSocket s = getSocket();
            if (s != null)
            {
                s.turnBigMapMovesNotificationsOn(on);
            }
        }

        /// <summary>
        /// Sets the client status to disconected: GameClient drops its pending requests and GameClientSocket closes.
        /// </summary>
        public static void disconnect()
        {
            GameObject status = GameObject.Find("GarnoVikGameClientStatus");
            if (status != null)
            {
                status.GetComponent<GameClientStatus>().setState(GameClientStatus.State.disconected);
            }
        }
    }
}
