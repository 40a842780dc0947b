/*
 * Base for an entity's perception. It keeps a reusable list of entities in view, the
 * CombatRangeBehavior that judges detection and attack range, an active flag, and a count of
 * approaches for each entity ID. Subclasses refill the list in updateVision and decide
 * attackability in isEntityAttacable. scheduleUpdate registers this memory with the shared battle
 * batch updater; finalize unregisters it and clears allowUpdate.
 */
using System.Collections.Generic;

public abstract class SensorMemory
{
    /// <summary>
    /// Reused across updates; the initial capacity of 75 only preallocates and does not cap how
    /// many entities a subclass adds.
    /// </summary>
    protected IList<BattleMapGameEntity> entitiesOnFieldOfView;

    protected CombatRangeBehavior convatRangeBehavior;

    protected bool active;
    /// <summary>
    /// Starts false; the only write in this class is the reset in finalize.
    /// </summary>
    public bool allowUpdate;

    private IDictionary<int, UnitMemoryRecord> memoryMap;

    public SensorMemory(CombatRangeBehavior attackRangeBehavior)
    {
        entitiesOnFieldOfView = new List<BattleMapGameEntity>(75);
        convatRangeBehavior = attackRangeBehavior;
        this.active = true;
        memoryMap = new Dictionary<int, UnitMemoryRecord>();
    }

    public void scheduleUpdate()
    {
        Singleton<BattleBatchUpdate>.Instance.getSensorMemoryBBU().register(this);
    }

    public void finalize()
    {
        Singleton<BattleBatchUpdate>.Instance.getSensorMemoryBBU().unRegister(this);
        allowUpdate = false;
    }

    public abstract void updateVision();

    public abstract bool isEntityAttacable(BattleMapGameEntity entity);

    public bool isEntitytWithinFOV(BattleMapGameEntity entity)
    {
        // A linear search over the current view list, matched through the list's Contains.
        return entitiesOnFieldOfView.Contains(entity);
    }

    public IList<BattleMapGameEntity> getUnitsInFieldOfView()
    {
        // Returns the live list rather than a copy, so a caller holding it sees it emptied and
        // refilled by the next updateVision.
        return entitiesOnFieldOfView;
    }

    public int getUnitsFieldOfViewCount()
    {
        return entitiesOnFieldOfView.Count;
    }

    public CombatRangeBehavior getCombatRangeBehavior()
    {
        return convatRangeBehavior;
    }

    public void setActive(bool active)
    {
        this.active = active;
    }

    public bool isActive()
    {
        return active;
    }
    private void makeNewRecordIfNotAlreadyPresent(int entityID)
    {
        if (!memoryMap.ContainsKey(entityID))
        {
            memoryMap.Add(entityID, new UnitMemoryRecord(0));
        }
    }

    private class UnitMemoryRecord
    {
        public int aprouchTimes;
        public UnitMemoryRecord(int aprouchTimes)
        {
            this.aprouchTimes = aprouchTimes;
        }

        public int getAprouchTimes()
        {
            return aprouchTimes;
        }

        public void incAprouchTimes()
        {
            aprouchTimes++;
        }
    }

    /// <summary>
    /// An unknown ID reads as 0 and does not create a record.
    /// </summary>
    public int getAprouchTimes(int entityID)
    {
        int retVal = 0;
        UnitMemoryRecord memory = null;
        if (memoryMap.TryGetValue(entityID, out memory))
        {
            retVal = memory.getAprouchTimes();
        }
        return retVal;

    }

    /// <summary>
    /// The first call for an ID stores a record at 1, and later calls add one, so three calls give
    /// 3.
    /// </summary>
    public void incAprouchTimes(int entityID)
    {
        UnitMemoryRecord memory = null;
        if (memoryMap.TryGetValue(entityID, out memory))
        {
            memory.incAprouchTimes();
        }
        else
        {
            memoryMap.Add(entityID, new UnitMemoryRecord(1));
        }
    }
     

}
