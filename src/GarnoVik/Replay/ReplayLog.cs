using SimpleJSON;

namespace GarnoVik.Replay
{
    /// <summary>
    /// One recorded battle, kept as the JSON node that GameStateVP400.prepareReplayLog starts and
    /// MediaRecorder completes:
    /// "i" id, "ex" expiry (s), "s" state (a State as a number; none is Alert),
    /// "ai" {"pi": the attacker's player info}, "di"/"dn" the defender's player ID and name,
    /// "dgs" the defender's game state (long log only),
    /// "bi" the battle: "ts" {"st","ct"} start and end time (s), "r" {"g","f","s"} loot, "d" destruction
    /// (0 to 1), "s" stars, "cr" crowns the defender lost, and in the long log "m" the attacker's mana
    /// at the start, "ai" the attack items and "sq" the frames (see MediaRecorder).
    /// The short log (the battle log lines) is the same without "dgs", "bi.ai" and "bi.sq".
    /// </summary>
    public class ReplayLog : IShortReplayLog
    {
        /// <summary>Alert: not yet shown in the alert dialog; NotSeen: not yet opened in the battle log.</summary>
        public enum State { Alert, NotSeen, Seen }

        private readonly JSONNode node;

        public ReplayLog(JSONNode node)
        {
            this.node = node;
        }

        public string getID() { return node["i"].Value; }

        public State getState() { return (State)node["s"].AsInt; }
        public void setState(State state) { node["s"].AsInt = (int)state; }

        public float getBattlePercentage() { return node["bi"]["d"].AsFloat * 100f; }

        public double getBattleStartTime() { return node["bi"]["ts"]["st"].AsDouble; }
        public double getBattleCompleteTime() { return node["bi"]["ts"]["ct"].AsDouble; }

        public string getAttackerName() { return node["ai"]["pi"]["pn"].Value; }
        public string getDefenderID() { return node["di"].Value; }
        public string getDefenderName() { return node["dn"].Value; }

        public int getStars() { return node["bi"]["s"].AsInt; }
        public int getCrownsLost() { return node["bi"]["cr"].AsInt; }

        public int getResourceStolen(EResource resource)
        {
            switch (resource)
            {
                case EResource.GOLD: return node["bi"]["r"]["g"].AsInt;
                case EResource.FOOD: return node["bi"]["r"]["f"].AsInt;
                case EResource.STONES: return node["bi"]["r"]["s"].AsInt;
            }
            return 0;
        }

        public int getStartMana() { return node["bi"]["m"].AsInt; }
        public JSONArray getAttackItems() { return node["bi"]["ai"].AsArray; }
        public JSONArray getFrames() { return node["bi"]["sq"].AsArray; }
    }
}
