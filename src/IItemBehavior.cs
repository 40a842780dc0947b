using System.Collections.Generic;

/// <summary>
/// What an inventory item does when used (ItemModel.Behavior names the class: "Gold Bonus" is
/// ItemBehaviorGoldBonus). A used item stays active in its category, costing getCategoryCost of the
/// category's room, while its timer (if it has one) runs; it remembers the IDs of the entities it
/// affects so a saved game can restore it.
/// </summary>
public interface IItemBehavior
{
    /// <summary>Applies the item; false when it cannot be used now.</summary>
    bool use(Item item);

    /// <summary>The timer of the active item, or null for an item without one.</summary>
    TimePlanner getTimePlanner();

    IList<int> getAffectedEntitiesID();

    int getCategoryCost();

    /// <summary>Restores an active item from the saved game: its entities and its end time.</summary>
    void loadFromJson(IList<int> affectedEntitiesID, double completeTimeSec);
}
