using System;
using System.Collections.Generic;
using GarnoVik.Game;

/// <summary>
/// The player's items: a row of slots (GlobalsModel ITEM_INVENTORY_SLOTS) where slots from
/// getIndexStartLocked on are locked, and the active (used) items by category. Every slot holds an
/// item (TID_ITEM_EMPTY when free, TID_ITEM_LOCK when locked). OnItemChange tells of each change:
/// the slot index, or -1 for a change among the active items.
/// </summary>
public class ItemInventory
{
    public delegate void ItemChange(int index, Item item);
    public event ItemChange OnItemChange;

    private readonly ItemFactory factory = new ItemFactory();
    private readonly List<Item> slots = new List<Item>();
    private readonly Dictionary<EItemCategory, ItemCategory> activeItems = new Dictionary<EItemCategory, ItemCategory>();
    private int indexStartLocked;

    public ItemInventory()
    {
        int size = BaseModel<GlobalsModel>.FindByName("ITEM_INVENTORY_SLOTS").NumberValue;
        for (int i = 0; i < size; i++)
            slots.Add(newEmpty());
        indexStartLocked = size;
        for (EItemCategory cat = EItemCategory.UNITS; cat != EItemCategory.SIZE; cat++)
        {
            GlobalsModel max = BaseModel<GlobalsModel>.FindByName("ITEM_MAX_ACTIVE_" + cat);
            activeItems[cat] = new ItemCategory(cat, max == null ? 0 : max.NumberValue);
        }
    }

    /// <summary>The category named by text in any case ("Units" is UNITS); SIZE for none.</summary>
    public static EItemCategory EItemCategoryFromString(string category)
    {
        EItemCategory cat;
        if (string.IsNullOrEmpty(category) || !Enum.TryParse(category.Trim().ToUpper(), out cat))
            return EItemCategory.SIZE;
        return cat;
    }

    private Item newEmpty() { return factory.createNewItem(0, 0, TID.TID_ITEM_EMPTY, 1); }

    private Item newLock() { return factory.createNewItem(0, 0, TID.TID_ITEM_LOCK, 1); }

    /// <summary>Locks the free slots from index on (and frees the locked slots below it).</summary>
    public void setIndexStartLocked(int index)
    {
        indexStartLocked = Math.Max(0, Math.Min(index, slots.Count));
        for (int i = 0; i < slots.Count; i++)
        {
            if (i >= indexStartLocked && slots[i].isEmpty())
                setSlot(i, newLock());
            else if (i < indexStartLocked && slots[i].isLock())
                setSlot(i, newEmpty());
        }
    }

    public int getIndexStartLocked() { return indexStartLocked; }

    public int getSize() { return slots.Count; }

    public Item getItemAtPos(int pos) { return slots[pos]; }

    /// <summary>The slot of the item with this ID, or -1.</summary>
    public int getPosOfItem(int itemID)
    {
        return slots.FindIndex(i => !i.isEmpty() && !i.isLock() && i.getID() == itemID);
    }

    public bool isFull()
    {
        return slots.FindIndex(i => i.isEmpty()) < 0;
    }

    /// <summary>
    /// Puts the item in the first free slot (then, with makeSort, moves the stored items together at
    /// the front, in their order). False when no slot is free.
    /// </summary>
    public bool addNewItemToList(Item item, bool makeSort)
    {
        int pos = slots.FindIndex(i => i.isEmpty());
        if (pos < 0)
            return false;
        setSlot(pos, item);
        if (makeSort)
            sort();
        return true;
    }

    public void setItemAtPos(int pos, Item item)
    {
        setSlot(pos, item);
    }

    /// <summary>A copy of the slots, in order (empty and locked slots included).</summary>
    public List<Item> getAllItems()
    {
        return new List<Item>(slots);
    }

    public Dictionary<EItemCategory, ItemCategory> getAllActiveItems()
    {
        return activeItems;
    }

    /// <summary>Puts an item in use among its category's active items (its slot, if it has one, is freed).</summary>
    public void addItemToActive(Item item)
    {
        ItemCategory cat;
        if (!activeItems.TryGetValue(EItemCategoryFromString(item.getCategory()), out cat))
            return;
        int pos = slots.IndexOf(item);
        if (pos >= 0)
            setSlot(pos, newEmpty());
        item.setUsing(true);
        cat.add(item);
        if (OnItemChange != null)
            OnItemChange(-1, item);
    }

    /// <summary>
    /// Uses the stored item: it needs room in its category and its behaviour must apply; then it leaves
    /// its slot for the active items and the server is told. False when it cannot be used.
    /// </summary>
    public bool useItem(Item item)
    {
        int pos = slots.IndexOf(item);
        ItemCategory cat;
        if (pos < 0 || !activeItems.TryGetValue(EItemCategoryFromString(item.getCategory()), out cat) || !cat.canAdd(item))
            return false;
        if (!item.getBehavior().use(item))
            return false;
        addItemToActive(item);
        Client.sendCmd(CMD.UseItem, this, item.getID().ToString());
        return true;
    }

    /// <summary>Throws the item away, from its slot or from the active items.</summary>
    public void destroyItem(Item item)
    {
        int pos = slots.IndexOf(item);
        if (pos >= 0)
        {
            setSlot(pos, newEmpty());
            return;
        }
        ItemCategory cat;
        if (activeItems.TryGetValue(EItemCategoryFromString(item.getCategory()), out cat) && cat.remove(item))
        {
            item.setUsing(false);
            if (OnItemChange != null)
                OnItemChange(-1, item);
        }
    }

    /// <summary>Drops the active items whose time has run out.</summary>
    public void updateActiveValues()
    {
        foreach (ItemCategory cat in activeItems.Values)
            cat.removeFinished();
    }

    public int getCurActiveItem(EItemCategory category)
    {
        return activeItems[category].getCurCost();
    }

    public int getMaxActiveItem(EItemCategory category)
    {
        return activeItems[category].getMaxCost();
    }

    public void dispose()
    {
        OnItemChange = null;
    }

    private void setSlot(int pos, Item item)
    {
        slots[pos] = item;
        if (OnItemChange != null)
            OnItemChange(pos, item);
    }

    private void sort()
    {
        List<Item> stored = slots.GetRange(0, indexStartLocked).FindAll(i => !i.isEmpty());
        for (int i = 0; i < indexStartLocked; i++)
        {
            Item want = i < stored.Count ? stored[i] : null;
            if (want == null ? !slots[i].isEmpty() : slots[i] != want)
                setSlot(i, want ?? newEmpty());
        }
    }
}
