/// <summary>
/// The rules of a rectangle of world-map cells, MinX..MaxX by MinY..MaxY
/// (data/BigMapSectorRulesModel.csv): whether it is volcano land, and the trigger action that
/// teleports a player of at least FireTeleportMinPlayerLevel onward.
/// </summary>
public class BigMapSectorRulesModel : BaseModel<BigMapSectorRulesModel>
{
    public string Name;
    public int MinX;
    public int MinY;
    public int MaxX;
    public int MaxY;
    public bool IsVolcano;
    public string Action;
    public int FireTeleportMinPlayerLevel;

    /// <summary>The first sector holding the cell, or null.</summary>
    public static BigMapSectorRulesModel getSectorRuleModel(Point cell)
    {
        foreach (BigMapSectorRulesModel row in getAllExcelRows())
        {
            if (row.MinX <= cell.x && cell.x <= row.MaxX && row.MinY <= cell.y && cell.y <= row.MaxY)
                return row;
        }
        return null;
    }
}
