using System.Collections.Generic;

/// <summary>
/// A caravan on the world map carrying resources (and chests) to the player's base.
/// </summary>
public class BigMapResourceMoveInfo : BigMapMoveInfo
{
    public int goldReward;
    public int foodReward;
    public int gemsReward;
    public int stonesReward;
    public IList<ChestModel> chestsModels;
}
