using System.Collections;
using System.Collections.Generic;
using GarnoVik.Data;
using GarnoVik.Game;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;

namespace GarnoVik.Loading
{
    /// <summary>
    /// Starts the game: runs the start tasks one after the other (internet check, game version, server
    /// status, sign-up or login with the saved credentials, the main player's game state, the world-map
    /// template, the socket connection) and raises OnTaskCountChanged (to do, done) at the start and after
    /// each task. A task that fails shows its prompt (ModalPanel), whose button starts the game again
    /// (reload). reload() loads the scene anew; reLoading is true from then until the new scene's flow
    /// wakes, so the objects being destroyed leave the others alone.
    /// </summary>
    public class StartGameFlow : Singleton<StartGameFlow>
    {
        public delegate void TaskCountChanged(short tasksTodoCount, short tasksDoneCount);
        public event TaskCountChanged OnTaskCountChanged;

        public static bool reLoading;

        /// <summary>The game's version; the server's must be the same.</summary>
        public string _gameVersion = "1.0.0";

        private delegate void StartTask();
        private StartTask[] tasks;
        private short tasksDone;
        private GameClient client;
        private GameClientSocket socket;

        void Awake()
        {
            reLoading = false;
            PoolSystem.clear(); // a new scene: the pools forget the objects of the scene before (a reload)
            tasks = new StartTask[] { checkInternetConnection, checkGameVersion, checkServerStatus, signUpOrLogin, loadGameState, loadBigMapTmpl, connectSocket };
        }

        void Start()
        {
            client = Client.getClientSingleton();
            socket = FindObjectOfType<GameClientSocket>();
            tasksDone = 0;
            taskCountChanged();
            tasks[0]();
        }

        private void taskDone()
        {
            tasksDone++;
            taskCountChanged();
            if (tasksDone < tasks.Length)
            {
                tasks[tasksDone]();
            }
        }

        private void taskCountChanged()
        {
            if (OnTaskCountChanged != null)
            {
                OnTaskCountChanged((short)tasks.Length, tasksDone);
            }
        }

        /// <summary>Starts the game again: the scene is loaded anew and its flow runs from the first task.</summary>
        public void reload()
        {
            reLoading = true;
            if (socket != null)
            {
                socket.abort();
            }
            StartCoroutine(reloadCo());
        }

        private IEnumerator reloadCo()
        {
            yield return null;
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        }

        #region tasks
        private void checkInternetConnection()
        {
            client.checkInternetConnection(delegate (ClientAction action)
            {
                if (action.success())
                {
                    taskDone();
                }
                else
                {
                    connectionError();
                }
            });
        }

        private void checkGameVersion()
        {
            client.getGameVersion(delegate (ClientAction action)
            {
                if (!action.success())
                {
                    connectionError();
                }
                else if (action.getResponse()["v"].Value != _gameVersion)
                {
                    // An old game can't play: the prompt's button closes it.
                    prompt(TID.TID_NOTIFICATION_UPDATE_TITLE_TEXT, TID.TID_NOTIFICATION_UPDATE_BODY_TEXT, TID.TID_NOTIFICATION_UPDATE_BTN_TEXT, Application.Quit);
                }
                else
                {
                    taskDone();
                }
            });
        }

        private void checkServerStatus()
        {
            client.getServerStatus(delegate (ClientAction action)
            {
                if (!action.success())
                {
                    connectionError();
                }
                else if (action.getResponse()["status"].Value != "online")
                {
                    prompt(TID.TID_NOTIFICATION_MAINTENANCE_BREAK_TITLE_TEXT, TID.TID_NOTIFICATION_MAINTENANCE_BREAK_BODY_TEXT, TID.TID_NOTIFICATION_MAINTENANCE_BREAK_BTN_TEXT, reload);
                }
                else
                {
                    SingletonEntity<GlobalTimePlanner>.Instance.startWithServerTimeSec(action.getResponse()["s"].AsDouble);
                    taskDone();
                }
            });
        }

        /// <summary>A new player (no saved credentials) signs up first; the credentials are saved (GameClient.setCredentials).</summary>
        private void signUpOrLogin()
        {
            if (client.hasCredentials())
            {
                login();
                return;
            }
            client.singUp(delegate (ClientAction action)
            {
                if (!action.success())
                {
                    prompt(TID.TID_NOTIFICATION_SIGNUP_ERROR_TITLE_TEXT, TID.TID_NOTIFICATION_SIGNUP_ERROR_BODY_TEXT, TID.TID_NOTIFICATION_SIGNUP_ERROR_BTN_TEXT, reload);
                    return;
                }
                client.setCredentials(action.getResponse()["token"].Value, action.getResponse()["uid"].Value);
                login();
            });
        }

        private void login()
        {
            client.login(delegate (ClientAction action)
            {
                if (action.notFound())
                {
                    // The server does not know the saved player: they are forgotten, and the next start signs up.
                    prompt(TID.TID_NOTIFICATION_USER_NOT_FOUND_TITLE_TEXT, TID.TID_NOTIFICATION_USER_NOT_FOUND_BODY_TEXT, TID.TID_NOTIFICATION_USER_NOT_FOUND_BTN_TEXT, delegate
                    {
                        SaveSys.setString(SaveSys.Persistent.LOGIN_USER_ID.ToString(), string.Empty, SaveSys.Mode.Local);
                        SaveSys.setString(SaveSys.Persistent.LOGIN_FB_TOKEN.ToString(), string.Empty, SaveSys.Mode.Local);
                        reload();
                    });
                }
                else if (!action.success())
                {
                    connectionError();
                }
                else
                {
                    client.setSessionID(action.getResponse()["session"].Value);
                    SingletonEntity<GlobalTimePlanner>.Instance.startWithServerTimeSec(action.getResponse()["s"].AsDouble);
                    taskDone();
                }
            });
        }

        private void loadGameState()
        {
            Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += onGameStateLoaded;
            Singleton<SceneManager>.Instance.loadMainPlayerGameState();
        }

        private void onGameStateLoaded()
        {
            Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= onGameStateLoaded;
            taskDone();
        }

        /// <summary>
        /// The world map's nodes ({"sectorSize","sectorsPerRow","n"}) go to the map sector by sector, each as
        /// the socket's GetBigMapCellState answer would bring it ({"i": sector, "n": nodes}).
        /// </summary>
        private void loadBigMapTmpl()
        {
            client.downloadBigMapTmpl(delegate (ClientAction action)
            {
                if (!action.success() || action.getResponse() == null)
                {
                    prompt(TID.TID_NOTIFICATION_DOWNLOAD_FILES_FAIL_TITLE_TEXT, TID.TID_NOTIFICATION_DOWNLOAD_FILES_FAIL_BODY_TEXT, TID.TID_NOTIFICATION_DOWNLOAD_FILES_FAIL_BTN_TEXT, reload);
                    return;
                }
                SortedDictionary<int, JSONArray> sectors = new SortedDictionary<int, JSONArray>();
                JSONArray nodes = action.getResponse()["n"].AsArray;
                for (int i = 0; i < nodes.Count; i++)
                {
                    Point cell = new Point(nodes[i]["m"]["x"].AsInt, nodes[i]["m"]["y"].AsInt);
                    int sector = cell.gridSpaceToGridSpace(Constants.BIG_MAP_GRID_SPACE, Constants.BIG_MAP_SECTOR_GRID_SPACE).cellToIndx(Constants.BIG_MAP_SECTOR_GRID_SPACE);
                    JSONArray inSector;
                    if (!sectors.TryGetValue(sector, out inSector))
                    {
                        sectors[sector] = inSector = new JSONArray();
                    }
                    inSector.Add(nodes[i]);
                }
                foreach (KeyValuePair<int, JSONArray> sector in sectors)
                {
                    JSONClass sectorState = new JSONClass();
                    sectorState["i"].AsInt = sector.Key;
                    sectorState["n"] = sector.Value;
                    Singleton<JSONManager>.Instance.loadBigMapNodes(sectorState, 0, sector.Value.Count);
                }
                taskDone();
            });
        }

        /// <summary>Connects the socket: the server asks to authenticate, the socket answers with the session, the server confirms.</summary>
        private void connectSocket()
        {
            socket.OnSocketConnectStateChanged += onSocketConnectStateChanged;
            socket.On("error", onSocketError);
            socket.connectEvent();
        }

        private void onSocketConnectStateChanged(bool connected)
        {
            socket.OnSocketConnectStateChanged -= onSocketConnectStateChanged;
            socket.Off("error", onSocketError);
            if (!connected)
            {
                connectionError();
                return;
            }
            socket.turnBigMapMovesNotificationsOn(true);
            socket.turnBigMapNodeNotificationsOn(true);
            socket.turnServerNotificationsOn(true);
            taskDone();
        }

        private void onSocketError(SocketIO.SocketIOEvent e)
        {
            socket.OnSocketConnectStateChanged -= onSocketConnectStateChanged;
            socket.Off("error", onSocketError);
            Debug.LogWarning("Socket: " + e.data);
            connectionError();
        }
        #endregion

        private void connectionError()
        {
            prompt(TID.TID_NOTIFICATION_CONNECTION_ERROR_TITLE_TEXT, TID.TID_NOTIFICATION_CONNECTION_ERROR_BODY_TEXT, TID.TID_NOTIFICATION_CONNECTION_ERROR_BTN_TEXT, reload);
        }

        private void prompt(TID title, TID body, TID button, UnityAction onButton)
        {
            Singleton<ModalPanel>.Instance.Choice(TextModel.findByNameAndReplaceLbs(title), TextModel.findByNameAndReplaceLbs(body), TextModel.findByNameAndReplaceLbs(button), onButton);
        }
    }
}
