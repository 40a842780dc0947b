/*
 * Creates Item instances from the model for a TID and level, and attaches a behavior resolved by
 * reflection from the model's Behavior name.
 */
using System;

public class ItemFactory 
{
    public ItemFactory()
    {
    }

    public Item createNewItem(int id, int fromCaravanID, TID tid, int level)
    {
        ItemModel model = ItemModel.getByTID(tid, level);

        string behaviorName = model.Behavior;
        IItemBehavior behavior = new ItemBehaviorEmpty();
        // A null or empty Behavior keeps the ItemBehaviorEmpty instance; otherwise a class named
        // from it is created by its parameterless constructor.
        if(!string.IsNullOrEmpty(behaviorName))
        {
            behaviorName = convertName(model.Behavior);
            Type t = Type.GetType(behaviorName);
            behavior = Activator.CreateInstance(t) as IItemBehavior;
        }

        Item item = new Item(id, fromCaravanID, model, behavior);
        return item;
    }
	
    /// <summary>
    /// Removes spaces and adds the prefix; for example "Fire Ball" becomes "ItemBehaviorFireBall".
    /// </summary>
    private string convertName(string name)
    {
        return "ItemBehavior" + name.Replace(" ", string.Empty);
    }
}
