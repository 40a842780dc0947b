using System.Collections.Generic;

/// <summary>
/// The active (used) items of one category. Each costs its behaviour's category cost; together they
/// may cost up to the category's room (GlobalsModel "ITEM_MAX_ACTIVE_" + category name).
/// </summary>
public class ItemCategory
{
    private readonly EItemCategory category;
    private readonly int maxCost;
    private readonly List<Item> activeItems = new List<Item>();

    public ItemCategory(EItemCategory category, int maxCost)
    {
        this.category = category;
        this.maxCost = maxCost;
    }

    public EItemCategory getCategory() { return category; }

    /// <summary>The live list of active items.</summary>
    public List<Item> getActiveItems() { return activeItems; }

    public int getMaxCost() { return maxCost; }

    public int getCurCost()
    {
        int cost = 0;
        foreach (Item item in activeItems)
            cost += item.getBehavior().getCategoryCost();
        return cost;
    }

    public bool canAdd(Item item)
    {
        return getCurCost() + item.getBehavior().getCategoryCost() <= maxCost;
    }

    public void add(Item item)
    {
        if (!activeItems.Contains(item))
            activeItems.Add(item);
    }

    public bool remove(Item item)
    {
        return activeItems.Remove(item);
    }

    /// <summary>Drops the items whose timer has run out; returns how many.</summary>
    public int removeFinished()
    {
        return activeItems.RemoveAll(item =>
        {
            TimePlanner tp = item.getBehavior().getTimePlanner();
            if (tp == null || !SingletonEntity<GlobalTimePlanner>.Instance.isComplete(tp.completeTimeSec))
                return false;
            item.setUsing(false);
            return true;
        });
    }
}
