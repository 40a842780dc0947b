using System;
using System.Text;
using SimpleJSON;
using UnityEngine;
using GarnoVik.MemStream;

namespace GarnoVik.Replay
{
    /// <summary>
    /// Plays a recorded attack back (see MediaRecorder). BattleMap calls update once a frame from the
    /// battle start: it gives the frame the recorded step, spawns the attack items the player spawned
    /// in that frame (selecting each and spawning it at its cell, as the player did), and on state
    /// frames checks the battle state against the recorded one (BattleMap.AssertState). Each value that
    /// differs is written to sb, and a frame with differences is logged as a warning. The battle ends
    /// where the recording ended (whether by the clock, the end button or the army gone).
    /// </summary>
    public class MediaReplay
    {
        /// <summary>The differences the state check of the current frame found.</summary>
        public static StringBuilder sb = new StringBuilder();

        private readonly ReplayLog replayLog;
        private int frame;

        public MediaReplay(ReplayLog replayLog)
        {
            this.replayLog = replayLog;
        }

        public ReplayLog getReplayLog()
        {
            return replayLog;
        }

        /// <summary>Plays the next recorded frame; after the last one the battle ends (dt is left as it is).</summary>
        public void update(ref float dt)
        {
            JSONArray frames = replayLog.getFrames();
            if (frame >= frames.Count)
            {
                Singleton<BattleMap>.Instance.getAttackManager().getBattleController().endTheBattle();
                return;
            }

            JSONNode recorded = frames[frame];
            if (frame == 0)
                UnityEngine.Random.InitState(0);   // as the recording seeded it at its first frame
            dt = recorded["dt"].AsFloat;

            BattleMap battleMap = Singleton<BattleMap>.Instance;
            if (recorded["a"] != null)
            {
                AttackItems items = battleMap.getAttackManager().getAttackItems();
                foreach (JSONNode action in recorded["a"].Children)
                {
                    items.selectItem(action[0].AsInt);
                    Point cell = new Point(action[1].AsInt, action[2].AsInt);
                    if (items.getItemSelected().getAttackItemTID() == TID.TID_ATTACK_ITEM_SPELL)
                        battleMap.tryToSpawnSpell(cell);
                    else
                        battleMap.tryToSpawnUnit(cell);
                }
            }

            if (recorded["ms"] != null)
            {
                battleMap.AssertState(new TMemoryStream(Convert.FromBase64String(recorded["ms"].Value)));
                if (sb.Length > 0)
                {
                    Debug.LogWarning("Replay frame " + frame + " differs from the recording: " + sb.ToString().TrimEnd().Replace(Environment.NewLine, "; "));
                    sb.Length = 0;
                }
            }
            frame++;
        }
    }
}
