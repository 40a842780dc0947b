/// <summary>
/// One level of an inventory item (data/ItemModel.csv). Behavior names its behaviour class
/// ("Gold Bonus" is ItemBehaviorGoldBonus); an item that places a building or unit names it with
/// SpawnTID/SpawnLevel; a chest item (ContainsItem) holds another item.
/// </summary>
public class ItemModel : BaseModel<ItemModel>
{
    public string Name;
    public TID TID;
    public string NameTID;
    public string ItemDescription;
    public string ItemCategory;
    public string Behavior;
    public bool ContainsItem;
    public TID SpawnTID;
    public int SpawnLevel;

    public string getName()
    {
        return TextModel.findByNameAndReplaceLbs(NameTID);
    }

    public string getDescription()
    {
        return TextModel.findByNameAndReplaceLbs(ItemDescription);
    }

    /// <summary>The model of the building, unit or spell the item places, or null.</summary>
    public ICommonModel getModelItemSpawn()
    {
        if (TIDExtensions.isBuildingTid(SpawnTID))
            return BuildingModel.getByTID(SpawnTID, SpawnLevel);
        if (TIDExtensions.isUnitTid(SpawnTID))
            return UnitModel.getByTID(SpawnTID, SpawnLevel);
        if (TIDExtensions.isSpellTid(SpawnTID))
            return SpellModel.getByTID(SpawnTID, SpawnLevel);
        return null;
    }

    /// <summary>Whether buildings of this TID come only from items.</summary>
    public static bool isBuildingFromItem(TID buildingTID)
    {
        return TIDExtensions.isBuildingTid(buildingTID) && findByProperty("SpawnTID", buildingTID) != null;
    }
}
