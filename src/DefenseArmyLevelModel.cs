/// <summary>
/// One level of the defense army building, named by the level's number (data/DefenseArmyLevelModel.csv):
/// how many of each unit it holds, as two lists: Units (unit Names) and MaxUnits (the counts).
/// </summary>
public class DefenseArmyLevelModel : BaseModel<DefenseArmyLevelModel>
{
    public string Name;
    public string[] Units;
    public int[] MaxUnits;

    /// <summary>The count for a unit Name, 0 for a unit not listed.</summary>
    public int getMaxUnits(string unitName)
    {
        int i = System.Array.IndexOf(Units, unitName);
        return i < 0 ? 0 : MaxUnits[i];
    }
}
