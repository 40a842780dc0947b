using UnityEngine;

/// <summary>
/// A resource (data/ResourceModel.csv), named as in the other tables' resource columns ("Gold",
/// "Food", "Mana", "Stones", "Gems"; the EResource names): its icon and the effect played on
/// collecting it.
/// </summary>
public class ResourceModel : BaseModel<ResourceModel>
{
    public string Name;
    public TID TID;
    public string IconExportName;
    public string CollectEffect;

    public static Sprite getResourceIcon(EResource resource)
    {
        foreach (ResourceModel row in getAllExcelRows())
        {
            if (row.Name.ToUpperInvariant() == resource.ToString())
                return SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(row.IconExportName);
        }
        return null;
    }
}
