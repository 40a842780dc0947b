namespace GarnoVik.Replay
{
    /// <summary>
    /// What a battle log line shows of one recorded battle: who attacked whom, when it ended, the
    /// destruction, stars, loot and crowns, and whether the player has seen it.
    /// </summary>
    public interface IShortReplayLog
    {
        ReplayLog.State getState();
        /// <summary>The destruction in percent, 0 to 100.</summary>
        float getBattlePercentage();
        string getAttackerName();
        string getDefenderName();
        double getBattleCompleteTime();
        int getStars();
        int getCrownsLost();
        int getResourceStolen(EResource resource);
    }
}
