using UnityEngine;

/// <summary>
/// A colour of the world map (data/BigMapNodeLevelColorModel.csv), named by a TID such as
/// TID_MAIN_PLAYER_RING_COLOR. The TID_LEVEL_BADGE_COLOR_n rows colour a node's level badge by the
/// node level minus the player level, from MinLevelDiff to MaxLevelDiff.
/// </summary>
public class BigMapNodeLevelColorModel : BaseModel<BigMapNodeLevelColorModel>
{
    public string Name;
    public float Red;
    public float Green;
    public float Blue;
    public float Alpha;
    public int MinLevelDiff;
    public int MaxLevelDiff;

    public Color getColor()
    {
        return new Color(Red, Green, Blue, Alpha);
    }

    /// <summary>The badge colour for a level difference; white when no badge row covers it.</summary>
    public static Color getLevelBadgeColor(int levelDiff)
    {
        foreach (BigMapNodeLevelColorModel row in getAllExcelRows())
        {
            if (row.Name.StartsWith(TID.TID_LEVEL_BADGE_COLOR.ToString() + "_") && row.MinLevelDiff <= levelDiff && levelDiff <= row.MaxLevelDiff)
                return row.getColor();
        }
        return Color.white;
    }
}
