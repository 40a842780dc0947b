using System.Collections.Generic;

/// <summary>
/// The production queues that UnitProductionManager runs, one per building: units trained in a
/// barrack (UnitProduction) or a resource made unit by unit, such as the spell house's mana
/// (ResourceProduction). Times are world seconds (GlobalTimePlanner.nowSec).
/// </summary>
public class Productions
{
    /// <summary>Timing of the unit in progress of a unit production.</summary>
    public class TimePrototype
    {
        /// <summary>Seconds left until the unit in progress is done.</summary>
        public double remainingSecPerUnit;
        /// <summary>World time at which the unit in progress is done.</summary>
        public double completeTimeFirstUnit;
    }

    /// <summary>
    /// One building's queue. The unit in progress is done at completeTime; remainingSec is the time
    /// left until then (kept while paused, so the unit resumes where it stopped).
    /// </summary>
    public abstract class Production
    {
        public int buildingID;
        public int buildingLevel;
        public double completeTime;
        public double remainingSec;
        public bool paused;

        public abstract bool isUnitProdution();

        /// <summary>Units still to make, the one in progress included.</summary>
        public abstract int getUnitsLeft();

        /// <summary>Seconds one unit of the head of the queue takes.</summary>
        public abstract double getSecPerUnit();

        /// <summary>Starts the next unit at world time now.</summary>
        public void startNextUnit(double now)
        {
            remainingSec = getSecPerUnit();
            completeTime = now + remainingSec;
        }
    }

    /// <summary>A resource (resourceTID, e.g. TID_MANA) made one unit at a time by a building.</summary>
    public class ResourceProduction : Production
    {
        public TID buildingTID;
        public TID resourceTID;
        public int nResourceUnits;
        public int secPerUnit;

        public override bool isUnitProdution() { return false; }

        public override int getUnitsLeft() { return nResourceUnits; }

        public override double getSecPerUnit() { return secPerUnit; }
    }

    /// <summary>
    /// Units trained in order; each queued unit already has its entity ID. getUnitProfiles counts the
    /// queue by kind.
    /// </summary>
    public class UnitProduction : Production
    {
        public class QueuedUnit
        {
            public int id;
            public TID tid;
            public int level;
        }

        private readonly List<QueuedUnit> queue = new List<QueuedUnit>();
        private readonly UnitProfiles profiles = new UnitProfiles();

        public override bool isUnitProdution() { return true; }

        public override int getUnitsLeft() { return queue.Count; }

        public override double getSecPerUnit()
        {
            return queue.Count == 0 ? 0 : BaseModel<UnitModel>.getByTID(queue[0].tid, queue[0].level).TrainingTime;
        }

        public void enqueue(int id, TID tid, int level)
        {
            queue.Add(new QueuedUnit { id = id, tid = tid, level = level });
            profiles.addUnits(tid, level, 1);
        }

        /// <summary>Takes the unit in progress (the head of the queue) out.</summary>
        public QueuedUnit dequeue()
        {
            QueuedUnit u = queue[0];
            queue.RemoveAt(0);
            profiles.removeUnits(u.tid, u.level, 1);
            return u;
        }

        /// <summary>
        /// Takes out the last queued unit of the TID and level, or null. Reports whether it was the
        /// unit in progress.
        /// </summary>
        public QueuedUnit removeLast(TID tid, int level, out bool wasInProgress)
        {
            int i = queue.FindLastIndex(u => u.tid == tid && u.level == level);
            wasInProgress = i == 0;
            if (i < 0)
                return null;
            QueuedUnit u = queue[i];
            queue.RemoveAt(i);
            profiles.removeUnits(tid, level, 1);
            return u;
        }

        /// <summary>The queued units, the one in progress first.</summary>
        public IList<QueuedUnit> getQueue() { return queue; }

        public QueuedUnit getUnitInProgress()
        {
            return queue.Count == 0 ? null : queue[0];
        }

        public UnitProfiles getUnitProfiles() { return profiles; }

        public List<UnitProfiles.UnitP> getUnitPrototypes() { return profiles.getUnitPrototypes(); }

        public TimePrototype getTimeProtoypeInProgress()
        {
            return new TimePrototype { remainingSecPerUnit = remainingSec, completeTimeFirstUnit = completeTime };
        }
    }
}
