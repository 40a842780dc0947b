using UnityEngine;

/// <summary>
/// A player's honour band from MinHonor up (data/HonorModel.csv): level badge, title text and its
/// colour (0 to 255), and the decorations of the player's town hall on the world map.
/// </summary>
public class HonorModel : BaseModel<HonorModel>
{
    public string Name;
    public int MinHonor;
    public string LevelBadgeExportName;
    public string TitleText;
    public int RedColor;
    public int GreenColor;
    public int BlueColor;
    public string THDecBackExportName;
    public string THDecMiddleExportName;
    public string THDecTopExportName;

    public Color getColor()
    {
        return new Color(RedColor / 255f, GreenColor / 255f, BlueColor / 255f);
    }

    /// <summary>The highest band the honour reaches (the first band below it).</summary>
    public static HonorModel getHonorModel(int honor)
    {
        HonorModel best = null;
        foreach (HonorModel row in getAllExcelRows())
        {
            if (best == null || (row.MinHonor <= honor && row.MinHonor > best.MinHonor))
                best = row;
        }
        return best;
    }
}
