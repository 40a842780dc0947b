using UnityEngine;

/// <summary>
/// One item of the player's inventory: its model (a level of ItemModel) and behaviour. Inventory slots
/// always hold an item: an empty slot holds the TID_ITEM_EMPTY item, a locked one the TID_ITEM_LOCK
/// item. A chest item (ContainsItem) names its chest with SpawnTID and holds the item it contains once
/// that is known.
/// </summary>
public class Item
{
    public ItemModel _model;

    private readonly int id;
    private readonly int fromCaravanID;
    private readonly IItemBehavior behavior;
    private ItemModel containsItemModel;
    private bool inUse;

    public Item(int id, int fromCaravanID, ItemModel model, IItemBehavior behavior)
    {
        this.id = id;
        this.fromCaravanID = fromCaravanID;
        this._model = model;
        this.behavior = behavior;
    }

    public int getID() { return id; }

    /// <summary>The caravan that brought the item, 0 when none did.</summary>
    public int getFromCaravanID() { return fromCaravanID; }

    public ItemModel getModel() { return _model; }

    public TID getTID() { return _model.TID; }

    public int getlevel() { return _model.Level; }

    public string getName() { return _model.getName(); }

    /// <summary>The category name as the model writes it (e.g. "Units").</summary>
    public string getCategory() { return _model.ItemCategory; }

    public Sprite getCategorySprite()
    {
        return SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite("item_category_" + _model.ItemCategory.ToLower());
    }

    public IItemBehavior getBehavior() { return behavior; }

    public bool isEmpty() { return _model.TID == TID.TID_ITEM_EMPTY; }

    public bool isLock() { return _model.TID == TID.TID_ITEM_LOCK; }

    public bool isChest() { return _model.ContainsItem; }

    public bool isInUse() { return inUse; }

    public void setUsing(bool inUse) { this.inUse = inUse; }

    /// <summary>The chest (a ChestModel TID, at this item's level) a chest item opens.</summary>
    public TID getChestTID() { return _model.SpawnTID; }

    /// <summary>The item a chest holds, or null while it is not known yet.</summary>
    public ItemModel getContainsItemModel() { return containsItemModel; }

    public void setContainsItemModel(ItemModel model) { containsItemModel = model; }
}
