using UnityEngine;

/// <summary>
/// One star for destroying at least MIN_PERCENTAGE_FOR_GETTING_ONE_STAR percent of the base, one for
/// the town hall and one for the whole base, at most the battle's star count.
/// </summary>
public class PVEStarsBehaviour : IStarsBehaviour
{
    private readonly BattleInfo info;

    public PVEStarsBehaviour(BattleInfo info)
    {
        this.info = info;
    }

    public int calculateStars(float percentageDestroyed, bool townHallDestroyed)
    {
        int stars = 0;
        if (percentageDestroyed * 100f >= BaseModel<GlobalsModel>.FindByName("MIN_PERCENTAGE_FOR_GETTING_ONE_STAR").FloatValue)
            stars++;
        if (townHallDestroyed)
            stars++;
        if (percentageDestroyed >= 1f)
            stars++;
        return Mathf.Min(stars, info.getMaxStars());
    }
}
