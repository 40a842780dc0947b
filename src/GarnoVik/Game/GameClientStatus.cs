/*
 * Tracks player presence and drives the idle-disconnect flow. It stays disabled until
 * StartGameFlow reports every loading task done. After that, a once-per-second coroutine runs a
 * state machine: after an idle period without game touches it asks whether the player is still
 * there, waits a limited time for the answer, then moves to disconected, shows a reload dialog and
 * stops. While waiting for input it also periodically emits a NodeUpdate carrying the player's map
 * cell and an online-until time. GameClient and GameClientSocket react through
 * OnGameClientStatusChanged. An app pause longer than MAX_ALLOWED_PAUSED_SEC leads to a disconnect
 * and reload.
 */
using GarnoVik.Data;
using GarnoVik.Loading;
using SimpleJSON;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace GarnoVik.Game
{
    public class GameClientStatus : MonoBehaviour
    {
        /// <summary>
        /// The player is asked after 180 idle seconds and gets 30 seconds to answer. The online
        /// refresh is emitted every 110 seconds (120 - 10), each time announcing online until now +
        /// 120, so the announced window is renewed 10 seconds before it runs out.
        /// </summary>
        const short AUTO_ARE_YOU_HERE_SEC = 3 * 60;
        const short AUTO_DISCONECT_SEC = 30;
        public const float ONLINE_TIME_REFRESH = 2 * 60;
        const float ONLINE_TIME_REFRESH_INTERVAL = ONLINE_TIME_REFRESH - 10;

        public delegate void GameClientStatusChanged(State newState);

        /// <summary>
        /// A pause longer than 60 real seconds forces a reload instead of a time catch-up.
        /// </summary>
        const float MAX_ALLOWED_PAUSED_SEC = 1 * 60;

        public enum State : byte
        {
            waitForUserInput = 0,
            waitUserAnswerHere = 1,
            questionUserHere = 2,
            disconected = 3
        };

        public event GameClientStatusChanged OnGameClientStatusChanged;
        public delegate void GameClientIsAboutToDisconnect();
        public event GameClientIsAboutToDisconnect OnGameClientIsAboutToDisconnect;
        /// <summary>
        /// questionUserHereAt is the idle base used while no touch has been recorded, timerCT is
        /// the answer deadline, and setOnlineCt is the time of the next online emit.
        /// </summary>
        double questionUserHereAt;
        double timerCT;
        double setOnlineCt;
        float pausedTime;
        /// <summary>
        /// Set through setWaitForReloalIfPauseLimitExceed; while true, the reload after a long
        /// pause is held back.
        /// </summary>
        bool waitForReloadSignal;
        State state;
        bool paused;
        bool pausedBefore;
        public void Awake()
        {
            OnGameClientStatusChanged = null;
            OnGameClientIsAboutToDisconnect = null;
            state = State.waitForUserInput;
            paused = pausedBefore = false;
            questionUserHereAt = timerCT = setOnlineCt = 0;
            // Stays disabled until loading finishes. setup runs each time the task counts become
            // equal.
            enabled = false;
            Singleton<StartGameFlow>.Instance.OnTaskCountChanged += delegate (short tasksTodoCount, short tasksDoneCount)
            {
                if (tasksTodoCount == tasksDoneCount)
                {
                    setup();
                }
            };
        }

        private void setup()
        {
            var now = SingletonEntity<GlobalTimePlanner>.Instance.nowSec();
            // Example: with now = 1000, questionUserHereAt = 1180 and the first online emit falls
            // due at 1110.
            questionUserHereAt = now + AUTO_ARE_YOU_HERE_SEC;
            setOnlineCt = now + ONLINE_TIME_REFRESH_INTERVAL;
            StartCoroutine(updatePerSecCo());
            enabled = true;
        }

        private IEnumerator updatePerSecCo()
        {
            // The first check comes 5 seconds after setup, then one check per second.
            yield return new WaitForSeconds(5);
            while (true)
            {
                yield return new WaitForSeconds(1);
                updatePerSec();
            }
        }

        private void updatePerSec()
        {
            switch (state)
            {
                case State.waitForUserInput:
                    var lastGameTouchTS = Singleton<TouchController>.Instance.getLastGameTouchTS();
                    // Without a recorded touch, idle time counts from questionUserHereAt, so with
                    // setup at 1000 the question is due at 1180 + 180 = 1360. After a touch at T
                    // it is due at T + 180.
                    var lastActivityTS = (lastGameTouchTS > 0 ? lastGameTouchTS : questionUserHereAt) + AUTO_ARE_YOU_HERE_SEC;
                    var isComplete = SingletonEntity<GlobalTimePlanner>.Instance.isComplete(lastActivityTS);
                    if (isComplete)
                    {
                        this.setState(State.questionUserHere);
                    }
                    //---
                    var remainingTimeSec = SingletonEntity<GlobalTimePlanner>.Instance.remainingTimeSec(setOnlineCt);
                    // A negative remainder means the emit time has passed; the next one is
                    // scheduled 110 seconds ahead of the current whole second.
                    if(remainingTimeSec < 0)
                    {                        
                        setOnlineCt = (int)SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + (double)ONLINE_TIME_REFRESH_INTERVAL;
                        double setOnlineUntilCt = (int)SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + (double)ONLINE_TIME_REFRESH;
                        var mapCell = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getMapCell();
                        // The payload has the shape {"i": player id, "m": {"x", "y"}, "n": {"o":
                        // online-until seconds}}, with the coordinates and time written as
                        // strings.
                        var nodeJson = JSONNode.Parse("{}").AsObject;
                        nodeJson["i"] = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
                        nodeJson["m"]["x"] = mapCell.x.ToString();
                        nodeJson["m"]["y"] = mapCell.y.ToString();
                        nodeJson["n"]["o"] = setOnlineUntilCt.ToString();
                        Client.emitCmd(CMD.NodeUpdate, nodeJson.ToString());
                    }
                    break;
                case State.questionUserHere:
                    string title = TextModel.findByNameAndReplaceLbs(TID.TID_NOTIFICATION_ARE_YOU_HERE_TITLE_TEXT);
                    string body = TextModel.findByNameAndReplaceLbs(TID.TID_NOTIFICATION_ARE_YOU_HERE_BODY_TEXT);
                    string button = TextModel.findByNameAndReplaceLbs(TID.TID_NOTIFICATION_ARE_YOU_HERE_BTN_TEXT);                    
                    // Answering stamps the touch time to now, so the next idle deadline counts
                    // from the answer. It writes state directly, without raising
                    // OnGameClientStatusChanged.
                    Singleton<ModalPanel>.Instance.Choice(title, body, button, ()=> 
                    {
                        Singleton<TouchController>.Instance.setLastGameTouchTS(SingletonEntity<GlobalTimePlanner>.Instance.nowSec());
                        this.state = State.waitForUserInput;
                    });
                    // The answer deadline is now + 30. Moving to waitUserAnswerHere means the
                    // dialog is shown only once.
                    this.timerCT = SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + AUTO_DISCONECT_SEC;
                    this.setState(State.waitUserAnswerHere);
                    break;
                case State.waitUserAnswerHere:
                    var disconnect = SingletonEntity<GlobalTimePlanner>.Instance.isComplete(timerCT);
                    if (disconnect)
                    {
                        this.setState(State.disconected);
                    }
                    break;
                case State.disconected:
                    string _title = TextModel.findByNameAndReplaceLbs(TID.TID_NOTIFICATION_DISCONNECT_TITLE_TEXT);
                    string _body = TextModel.findByNameAndReplaceLbs(TID.TID_NOTIFICATION_DISCONNECT_BODY_TEXT);
                    string _button = TextModel.findByNameAndReplaceLbs(TID.TID_NOTIFICATION_DISCONNECT_BTN_TEXT);
                    Singleton<ModalPanel>.Instance.Choice(_title, _body, _button, () =>
                    {
                        Singleton<StartGameFlow>.Instance.reload();
                    });
                    // Stopping the coroutine and disabling the component keeps the reload dialog
                    // from being shown again on later ticks.
                    StopAllCoroutines();
                    enabled = false;
                    break;
            }
        }

        public void setState(State newState)
        {
            // A disconnect is not stored at once. OnGameClientIsAboutToDisconnect fires
            // immediately, while the state change and OnGameClientStatusChanged follow after the
            // frame delay.
            if (newState == State.disconected)
            {
                if (OnGameClientIsAboutToDisconnect != null)
                {
                    OnGameClientIsAboutToDisconnect();
                }
                //wait 3 frames to give the game socket the chance to see  client.status disconected and close the socket
                this.StartCoroutine(waitFramesThenDisconect(3));
            }
            else
            {
                this.state = newState;
                if (OnGameClientStatusChanged != null)
                {
                    OnGameClientStatusChanged(newState);
                }
            }
        }

        IEnumerator waitFramesThenDisconect(int waitFrames)
        {
            while (waitFrames-- > 0)
            {
                yield return null;
            }
            // The per-second loop sees disconected on its next tick and shows the reload dialog.
            state = State.disconected;
            if (OnGameClientStatusChanged != null)
            {
                OnGameClientStatusChanged(state);
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
            paused = pauseStatus;
            if (paused)
            {
                // Real time is used, so the measured pause includes time the game was not running.
                pausedTime = Time.realtimeSinceStartup;
                pausedBefore = true;
            }
            else if (pausedBefore)
            {
                var timePausedSec = Time.realtimeSinceStartup - pausedTime;
                Debug.Log("timePausedSec " + timePausedSec);
                // Example: a 45-second pause moves the time planner forward by 45 seconds; a
                // 90-second pause stops the per-second loop and goes to the reload path.
                if (timePausedSec > MAX_ALLOWED_PAUSED_SEC)
                {
                    StopAllCoroutines();
                    StartCoroutine(waitForReloadSignalCo());
                }
                else
                {
                    // The planner is restarted at its previous now plus the paused duration, then
                    // updated at once so dependent times catch up.
                    SingletonEntity<GlobalTimePlanner>.Instance.startWithServerTimeSec(SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + timePausedSec);
                    SingletonEntity<GlobalTimePlanner>.Instance.Update();
                }
            }
        }

        IEnumerator waitForReloadSignalCo()
        {
            // Polls every 0.1 seconds while the flag is set; if the flag was never set, the reload
            // starts immediately.
            while (waitForReloadSignal)
            {
                yield return new WaitForSeconds(0.1f);
            }
            StopAllCoroutines();
            // The HTTP client is disconnected and this component disabled before StartGameFlow
            // reloads.
            Client.disconnect();
            enabled = false;
            Singleton<StartGameFlow>.Instance.reload();
        }

        public void setWaitForReloalIfPauseLimitExceed(bool waitF)
        {
            this.waitForReloadSignal = waitF;
        }
    }
}
