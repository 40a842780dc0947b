using System;
using System.Collections.Generic;
using SimpleJSON;
using GarnoVik.MemStream;

namespace GarnoVik.Replay
{
    /// <summary>
    /// Records an attack into the replay log that createReplayLog was given (see ReplayLog). BattleMap
    /// calls recordFrame once a frame from the battle start; each frame keeps its step and the attack
    /// items spawned since the frame before, and every STATE_EVERY_FRAMES frames the battle state
    /// (BattleMap.SaveState), so that the replay can check it plays the same battle.
    /// A frame: {"dt": step (s), "a": [[item index, cell x, cell y], ...] when something was spawned,
    /// "ms": the state bytes in base 64 on state frames}.
    /// At the start it also writes the attack items ("bi.ai": {"at" item kind, "t" TID, "l" level,
    /// "c" count, "u" a squad's units}) and the mana ("bi.m"); at the end (getShortReplay,
    /// getLongReplay) the battle's result.
    /// </summary>
    public class MediaRecorder
    {
        public const int STATE_EVERY_FRAMES = 10;

        private JSONNode log;
        private JSONArray frames;
        private int spawnsRecorded;
        private double startTime = -1;
        private double battleTime;
        private int attackerCrowns;
        private int defenderCrowns;

        /// <summary>Starts recording into node; the crowns both players have now are kept for the result.</summary>
        public void createReplayLog(JSONNode node)
        {
            log = node;
            frames = node["bi"]["sq"].AsArray;
            attackerCrowns = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getCrowns();
            defenderCrowns = Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getCrowns();
        }

        public void recordFrame(float dt)
        {
            BattleMap battleMap = Singleton<BattleMap>.Instance;
            AttackItems items = battleMap.getAttackManager().getAttackItems();
            if (startTime < 0)
                recordStart(items);

            JSONNode frame = new JSONClass();
            frame["dt"].AsFloat = dt;

            IList<AttackItems.Spawn> spawns = items.getSpawns();
            if (spawnsRecorded < spawns.Count)
            {
                JSONArray actions = new JSONArray();
                for (; spawnsRecorded < spawns.Count; spawnsRecorded++)
                {
                    AttackItems.Spawn spawn = spawns[spawnsRecorded];
                    JSONArray action = new JSONArray();
                    action.Add(spawn.item);
                    action.Add(spawn.cell.x);
                    action.Add(spawn.cell.y);
                    actions.Add(action);
                }
                frame["a"] = actions;
            }

            if (frames.Count % STATE_EVERY_FRAMES == 0)
            {
                TMemoryStream memStream = new TMemoryStream();
                battleMap.SaveState(memStream);
                frame["ms"] = Convert.ToBase64String(memStream.ToArray());
            }

            frames.Add(frame);
            battleTime += dt;
        }

        private void recordStart(AttackItems items)
        {
            startTime = SingletonEntity<GlobalTimePlanner>.Instance.nowSec();
            UnityEngine.Random.InitState(0);   // the replay seeds it so at its first frame too (MediaReplay.update)
            log["bi"]["ts"]["st"].AsDouble = startTime;
            log["bi"]["m"].AsInt = items.getStartMana();

            JSONArray itemsNode = new JSONArray();
            foreach (AttackItem item in items.getItems())
            {
                JSONNode node = new JSONClass();
                node["at"].AsInt = (int)item.getAttackItemTID();
                node["t"].AsInt = (int)item.getTID();
                node["l"].AsInt = item.getLevel();
                node["c"].AsInt = item.getStartCount();
                if (item is SquadItem)
                    node["u"] = GameStateVP400.unitProfilesToJsonNode(((SquadItem)item).getArmy());
                itemsNode.Add(node);
            }
            log["bi"]["ai"] = itemsNode;
        }

        /// <summary>The log for the battle log lists: the result without the defender's base and the frames.</summary>
        public JSONNode getShortReplay()
        {
            JSONNode shortLog = JSONNode.Parse(getLongReplay().ToString());
            shortLog.Remove("dgs");
            shortLog["bi"].Remove("ai");
            shortLog["bi"].Remove("sq");
            return shortLog;
        }

        /// <summary>The whole log, for watching the replay.</summary>
        public JSONNode getLongReplay()
        {
            writeResult();
            return log;
        }

        private void writeResult()
        {
            BattleManager attackManager = Singleton<BattleMap>.Instance.getAttackManager();
            BattleInfo info = attackManager.getBattleController().getBattleInfo();
            if (startTime < 0)
                log["bi"]["ts"]["st"].AsDouble = SingletonEntity<GlobalTimePlanner>.Instance.nowSec();
            log["bi"]["ts"]["ct"].AsDouble = log["bi"]["ts"]["st"].AsDouble + battleTime;
            log["bi"]["d"].AsFloat = info.getCurPercentageDestroyed();
            log["bi"]["s"].AsInt = info.getCurStars();
            log["bi"]["r"]["g"].AsInt = info.getCurResourceReward(EResource.GOLD);
            log["bi"]["r"]["f"].AsInt = info.getCurResourceReward(EResource.FOOD);
            log["bi"]["r"]["s"].AsInt = info.getCurResourceReward(EResource.STONES);

            BigMapNodeModel node = ((BattleScoutMode)attackManager.getBattleMode()).getNodeInfo().model;
            BattleUtils.calculateCrownsAfterBattle(node, attackerCrowns, defenderCrowns, info.getCurStars(), out _, out int defenderAfter);
            log["bi"]["cr"].AsInt = defenderCrowns - defenderAfter;

            log["di"] = log["dgs"]["pi"]["pid"].Value;
            log["dn"] = log["dgs"]["pi"]["pn"].Value;
        }
    }
}
