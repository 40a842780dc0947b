using System;

/// <summary>
/// A player's resources: the current value and the maximum of each EResource, and the listeners told
/// (current, max) whenever one of them changes. The maximum of gold, food, mana and stones is what the
/// player's storages hold (BuildingResource adds and removes their capacity); adding to one of those
/// stops at that maximum. Experience and gems have no maximum. No value goes below 0.
/// </summary>
public class ResourceManager
{
    public delegate void ResourceChanged(int currentValue, int maxValue);

    /// <summary>
    /// Gems to buy an amount of a resource: straight lines between these (amount, gems) points, at least
    /// 1 gem for any amount. Gems cost their own number.
    /// </summary>
    private static readonly int[] BUY_AMOUNTS = { 0, 100, 1000, 10000, 100000, 1000000, 10000000 };
    private static readonly int[] BUY_GEMS = { 0, 1, 5, 25, 125, 600, 3000 };

    private readonly int[] currentValues = new int[(int)EResource.SIZE];
    private readonly int[] maxValues = new int[(int)EResource.SIZE];
    private readonly ResourceChanged[] listeners = new ResourceChanged[(int)EResource.SIZE];

    public int getCurrentValue(EResource resource)
    {
        return currentValues[(int)resource];
    }

    public int getMaxValue(EResource resource)
    {
        return maxValues[(int)resource];
    }

    public void setCurrentValue(EResource resource, int value)
    {
        currentValues[(int)resource] = Math.Max(0, value);
        keepStoragesInStep(resource);
        notify(resource);
    }

    public void setMaxValue(EResource resource, int value)
    {
        maxValues[(int)resource] = Math.Max(0, value);
        notify(resource);
    }

    public void modifyMaxValue(EResource resource, int amount)
    {
        setMaxValue(resource, maxValues[(int)resource] + amount);
    }

    /// <summary>
    /// Adds amount (negative: takes) and returns the part that did not fit, e.g. 300 added with room for
    /// 150 returns 150. source is what caused the change (e.g. the building that gave experience), or null.
    /// </summary>
    public int modifyCurrentValue(EResource resource, int amount, object source = null)
    {
        int old = currentValues[(int)resource];
        int value = Math.Max(0, old + amount);
        if (isStored(resource) && value > maxValues[(int)resource] && amount > 0)
        {
            value = Math.Max(old, maxValues[(int)resource]);
        }
        currentValues[(int)resource] = value;
        keepStoragesInStep(resource);
        notify(resource);
        if (resource == EResource.EXPERIENCE && amount > 0)
        {
            checkLevelUp();
        }
        return amount - (value - old);
    }

    /// <summary>Experience that reaches the next player level levels the main player up, once a level.</summary>
    private void checkLevelUp()
    {
        Player player = Singleton<DataPersistent>.Instance.getMainPlayer();
        if (player == null || player.getResourceM() != this)
        {
            return;
        }
        PowerLevelExperienceModel.getLevelAndRemainingXP(getCurrentValue(EResource.EXPERIENCE), out int level, out _);
        while (player.getPlayerInfo().getPlayerLevel() < level)
        {
            player.levelUp();
        }
    }

    /// <summary>
    /// The main player's stored resources, as they change, are given out anew to the storages of the village (a battle's
    /// map holds the enemy's storages).
    /// </summary>
    private void keepStoragesInStep(EResource resource)
    {
        Player player = Singleton<DataPersistent>.Instance.getMainPlayer();
        if (isStored(resource) && player != null && player.getResourceM() == this && Singleton<SceneManager>.Instance.isVillage())
        {
            distributeResourcesAmountStorages(resource);
        }
    }

    /// <summary>Gives the current value of the resource to the village's storages of it.</summary>
    public void distributeResourcesAmountStorages(EResource resource)
    {
        Singleton<BuildingManager>.Instance.distributeResourcesAmoungStorages(resource, getCurrentValue(resource));
    }

    public void addListener(EResource resource, ResourceChanged listener)
    {
        listeners[(int)resource] += listener;
    }

    public void removeListener(EResource resource, ResourceChanged listener)
    {
        listeners[(int)resource] -= listener;
    }

    public int gemsForTime(float seconds)
    {
        return GlobalsModel.getGemsForTime(seconds);
    }

    public int gemsForResource(EResource resource, int amount)
    {
        if (amount <= 0 || resource == EResource.GEMS)
        {
            return Math.Max(0, amount);
        }
        int i = 1;
        while (i < BUY_AMOUNTS.Length - 1 && amount > BUY_AMOUNTS[i])
        {
            i++;
        }
        double gems = BUY_GEMS[i - 1] + (double)(BUY_GEMS[i] - BUY_GEMS[i - 1]) * (amount - BUY_AMOUNTS[i - 1]) / (BUY_AMOUNTS[i] - BUY_AMOUNTS[i - 1]);
        return Math.Max(1, (int)Math.Ceiling(gems));
    }

    /// <summary>Drops every listener (the player is let go).</summary>
    public void dispose()
    {
        Array.Clear(listeners, 0, listeners.Length);
    }

    public static TID EResourceToTID(EResource resource)
    {
        switch (resource)
        {
            case EResource.GEMS: return TID.TID_GEMS;
            case EResource.GOLD: return TID.TID_GOLD;
            case EResource.MANA: return TID.TID_MANA;
            case EResource.FOOD: return TID.TID_FOOD;
            case EResource.POBLATION: return TID.TID_POBLATION;
            case EResource.STONES: return TID.TID_STONES;
            default: return TID.TID_NONE;
        }
    }

    /// <summary>The resource's name as the texts show it (its ResourceModel row, e.g. "Gold").</summary>
    public static string EresourceToString(EResource resource)
    {
        ResourceModel model = BaseModel<ResourceModel>.getByTID(EResourceToTID(resource));
        return model != null ? model.Name : resource.ToString();
    }

    private static bool isStored(EResource resource)
    {
        return resource == EResource.GOLD || resource == EResource.FOOD || resource == EResource.MANA || resource == EResource.STONES;
    }

    private void notify(EResource resource)
    {
        ResourceChanged listener = listeners[(int)resource];
        if (listener != null)
        {
            listener(currentValues[(int)resource], maxValues[(int)resource]);
        }
    }
}
