using System.Collections.Generic;

/// <summary>
/// What an entity aims at: one target, whether it is a building, and whether targeting is on.
/// Subclasses choose the target in update(). Systems registered with scheduleUpdate are updated by
/// updateScheduled(), once a battle frame, while their owner allows it (allowUpdate).
/// </summary>
public abstract class TargetingSystem
{
    private static readonly List<TargetingSystem> scheduled = new List<TargetingSystem>();

    protected BattleMapGameEntity target;
    protected bool targetingABuilding;
    protected bool active = true;
    public bool allowUpdate;

    public abstract void update();

    public abstract bool isTargetAttackable();

    /// <summary>True when the target is one the owner does extra damage to; mod then holds the multiplier.</summary>
    public virtual bool isPreferedTarget(ref int preferedTargetDamageMod)
    {
        return false;
    }

    public BattleMapGameEntity getTarget()
    {
        return target;
    }

    public void setTarget(BattleMapGameEntity target, bool isBuilding)
    {
        this.target = target;
        targetingABuilding = target != null && isBuilding;
    }

    public void clearTarget()
    {
        target = null;
        targetingABuilding = false;
    }

    public bool isTargetPresent()
    {
        return target != null;
    }

    public bool isTargetingABuilding()
    {
        return targetingABuilding;
    }

    public bool isActive()
    {
        return active;
    }

    public void setActive(bool active)
    {
        this.active = active;
    }

    public void scheduleUpdate()
    {
        if (!scheduled.Contains(this))
        {
            scheduled.Add(this);
        }
    }

    public void finalize()
    {
        scheduled.Remove(this);
        allowUpdate = false;
    }

    /// <summary>Updates every scheduled system whose owner allows it; called once a battle frame.</summary>
    public static void updateScheduled()
    {
        for (int i = scheduled.Count - 1; i >= 0; i--)
        {
            if (i < scheduled.Count && scheduled[i].allowUpdate)
            {
                scheduled[i].update();
            }
        }
    }

    /// <summary>Forgets every scheduled system (when the battle map is closed).</summary>
    public static void clearScheduled()
    {
        scheduled.Clear();
    }
}
