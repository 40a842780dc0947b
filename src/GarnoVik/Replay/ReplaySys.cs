using System.Collections.Generic;

namespace GarnoVik.Replay
{
    /// <summary>
    /// The main player's recorded battles (the replay logs of the game state's "ry"), the recorder of
    /// the attack being played (set on by the game state load of an attack) and the player of the
    /// replay being watched (aboutToPlayReplay, from the game state load of a replay).
    /// </summary>
    public class ReplaySys
    {
        private readonly List<ReplayLog> replays = new List<ReplayLog>();
        private MediaRecorder mediaRecorder;
        private MediaReplay mediaReplay;

        public void addReplayLog(ReplayLog log)
        {
            replays.Add(log);
        }

        public IList<ReplayLog> getReplays()
        {
            return replays;
        }

        /// <summary>The logs of the battles in which the main player was the defender.</summary>
        public IList<IShortReplayLog> getDefenderReplaysLog()
        {
            string me = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
            List<IShortReplayLog> logs = new List<IShortReplayLog>();
            foreach (ReplayLog log in replays)
            {
                if (log.getDefenderID() == me)
                    logs.Add(log);
            }
            return logs;
        }

        /// <summary>The crowns lost in the defences the alert dialog has not shown yet (state Alert).</summary>
        public int getCrownsLostInDefenderBattles()
        {
            int crowns = 0;
            foreach (IShortReplayLog log in getDefenderReplaysLog())
            {
                if (log.getState() == ReplayLog.State.Alert)
                    crowns += log.getCrownsLost();
            }
            return crowns;
        }

        public void setAllReplaysState(ReplayLog.State from, ReplayLog.State to)
        {
            foreach (ReplayLog log in replays)
            {
                if (log.getState() == from)
                    log.setState(to);
            }
        }

        /// <summary>On: a new recorder for the coming attack; off: none.</summary>
        public void setMediaRecorder(bool record)
        {
            mediaRecorder = record ? new MediaRecorder() : null;
        }

        public MediaRecorder getMediaRecorder()
        {
            return mediaRecorder;
        }

        public void aboutToPlayReplay(ReplayLog log)
        {
            mediaReplay = new MediaReplay(log);
        }

        public MediaReplay getMediaReplay()
        {
            return mediaReplay;
        }
    }
}
