/// <summary>
/// One town hall level, named by its number (data/TownHallLevelModel.csv): the player level that
/// level needs (LevelReq) and how many of each building or trap it allows, as two lists: Buildings
/// (their Names) and MaxBuildings (the counts).
/// </summary>
public class TownHallLevelModel : BaseModel<TownHallLevelModel>
{
    public string Name;
    public int LevelReq;
    public string[] Buildings;
    public int[] MaxBuildings;

    /// <summary>How many of the model's building (or trap) a town hall of that level allows; 0 if none.</summary>
    public static int getMaxBuildingPerTHLevel(ICommonModel model, int townHallLevel)
    {
        TownHallLevelModel row = FindByName(townHallLevel.ToString());
        if (row == null)
            return 0;
        int i = System.Array.IndexOf(row.Buildings, model.getName());
        return i < 0 ? 0 : row.MaxBuildings[i];
    }
}
