using System.Collections.Generic;

/// <summary>
/// The figures of one battle: its star count and clock (pre-battle and battle seconds), and what the
/// attack has won so far, which BattleController keeps up to date: the share of the base destroyed,
/// the stars and the loot stolen. Rewards that come with the stars: extra loot per star (the global
/// setting EXTRA_LOOT_PER_STAR_&lt;RESOURCE&gt;, none without it) and, on a chest node, the chest the
/// stars open (1 star the small one, 2 the medium one, 3 the big one).
/// </summary>
public class BattleInfo
{
    private static readonly TID[] CHEST_BY_STARS = { TID.TID_TREASURE_CHEST_SMALL, TID.TID_TREASURE_CHEST_MEDIUM, TID.TID_TREASURE_CHEST_BIG };

    private readonly int maxStars;
    private readonly int preBattleSec;
    private int totalSec;

    private int curStars;
    private float curPercentageDestroyed;
    private readonly int[] resourceReward = new int[(int)EResource.SIZE];

    public BattleInfo(int maxStars, int preBattleSec, int battleSec)
    {
        this.maxStars = maxStars;
        this.preBattleSec = preBattleSec;
        this.totalSec = battleSec;
    }

    public int getMaxStars() { return maxStars; }

    public int getPreBattleSec() { return preBattleSec; }

    /// <summary>The battle's length in seconds, from its start.</summary>
    public int getTotalSec() { return totalSec; }

    public void setTotalSec(int sec) { totalSec = sec; }

    public int getCurStars() { return curStars; }

    public void setCurStars(int stars) { curStars = stars; }

    /// <summary>The share of the base (walls aside) destroyed, 0 to 1.</summary>
    public float getCurPercentageDestroyed() { return curPercentageDestroyed; }

    public void setCurPercentageDestroyed(float percentage) { curPercentageDestroyed = percentage; }

    public int getCurResourceReward(EResource resource) { return resourceReward[(int)resource]; }

    public void addResourceReward(EResource resource, int amount) { resourceReward[(int)resource] += amount; }

    public int getCurExtraLootPerStarReward(EResource resource)
    {
        GlobalsModel perStar = BaseModel<GlobalsModel>.FindByName("EXTRA_LOOT_PER_STAR_" + resource);
        return perStar == null ? 0 : perStar.NumberValue * curStars;
    }

    public IDictionary<ChestModel, int> getCurTreasures()
    {
        IDictionary<ChestModel, int> treasures = new Dictionary<ChestModel, int>();
        BigMapNodeModel node = Singleton<BigMap>.Instance.getLastVisitedNodeInfo().model;
        if (node.TID == TID.TID_BIG_MAP_NODE_PVE_CHEST_A && curStars > 0)
            treasures[BaseModel<ChestModel>.getByTID(CHEST_BY_STARS[curStars - 1])] = 1;
        return treasures;
    }

    /// <summary>The attacker's (the main player's) level.</summary>
    public int getLevel()
    {
        return Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerLevel();
    }

    /// <summary>The most crowns the attacker can win against this defender (BattleUtils).</summary>
    public int getAtkWinCrownsMax()
    {
        return BattleUtils.getAtkWinCrownsMax(
            Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getCrowns(),
            Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getCrowns());
    }
}
