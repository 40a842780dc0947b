using System.Collections.Generic;

/// <summary>The behaviour of an item without one (an empty or locked slot, a chest): it does nothing.</summary>
public class ItemBehaviorEmpty : IItemBehavior
{
    private readonly List<int> affectedEntitiesID = new List<int>();

    public bool use(Item item) { return false; }

    public TimePlanner getTimePlanner() { return null; }

    public IList<int> getAffectedEntitiesID() { return affectedEntitiesID; }

    public int getCategoryCost() { return 0; }

    public void loadFromJson(IList<int> affectedEntitiesID, double completeTimeSec)
    {
        this.affectedEntitiesID.Clear();
        this.affectedEntitiesID.AddRange(affectedEntitiesID);
    }
}
