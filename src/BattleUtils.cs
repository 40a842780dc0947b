using UnityEngine;

/// <summary>
/// Crowns of a battle against a player's base (nodes of other kinds change no crowns). The most an
/// attack can win is CROWNS_BASE, one more for every CROWNS_PER_STEP crowns the defender has above the
/// attacker (one less below), kept between CROWNS_MIN and CROWNS_MAX; each of the MAX_STARS stars wins
/// its share of it, taken from the defender. An attack without stars loses the attacker what the
/// defender would have won attacking him, and the defender gets it.
/// </summary>
public static class BattleUtils
{
    public const int MAX_STARS = 3;
    public const int CROWNS_BASE = 30;
    public const int CROWNS_PER_STEP = 20;
    public const int CROWNS_MIN = 5;
    public const int CROWNS_MAX = 60;

    public static int getAtkWinCrownsMax(int attackerCrowns, int defenderCrowns)
    {
        return Mathf.Clamp(CROWNS_BASE + (defenderCrowns - attackerCrowns) / CROWNS_PER_STEP, CROWNS_MIN, CROWNS_MAX);
    }

    /// <summary>Both players' crowns after a battle that won <paramref name="stars"/> on the node.</summary>
    public static void calculateCrownsAfterBattle(BigMapNodeModel node, int attackerCrowns, int defenderCrowns, int stars,
        out int attackerCrownsAfter, out int defenderCrownsAfter)
    {
        attackerCrownsAfter = attackerCrowns;
        defenderCrownsAfter = defenderCrowns;
        if (!node.isPVP())
            return;

        if (stars > 0)
        {
            int won = getAtkWinCrownsMax(attackerCrowns, defenderCrowns) * stars / MAX_STARS;
            attackerCrownsAfter = attackerCrowns + won;
            defenderCrownsAfter = Mathf.Max(0, defenderCrowns - won);
        }
        else
        {
            int lost = Mathf.Min(getAtkWinCrownsMax(defenderCrowns, attackerCrowns), attackerCrowns);
            attackerCrownsAfter = attackerCrowns - lost;
            defenderCrownsAfter = defenderCrowns + lost;
        }
    }
}
