using UnityEngine;

/// <summary>
/// Clan flag parts by number (data/ClanFlagModel.csv): row ID gives both icon ID (ExportName) and
/// colour ID (Red, Green, Blue from 0 to 1).
/// </summary>
public class ClanFlagModel : BaseModel<ClanFlagModel>
{
    public string Name;
    public int ID;
    public string ExportName;
    public float Red;
    public float Green;
    public float Blue;

    public static ClanFlagModel getByIcon(int id)
    {
        return findByProperty("ID", id);
    }

    public static Color getColor(int id)
    {
        ClanFlagModel row = findByProperty("ID", id);
        return new Color(row.Red, row.Green, row.Blue);
    }

    public static Sprite getIconUI(int id)
    {
        return SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(getByIcon(id).ExportName);
    }
}
