using System.Collections.Generic;

/// <summary>
/// A count of units by kind: one prototype (UnitP) per TID and level, holding how many units of that
/// kind there are. Used for armies on the move, production queues and support troops.
/// </summary>
public class UnitProfiles
{
    /// <summary>One kind of unit (TID and level) and how many of it.</summary>
    public class UnitP
    {
        public TID tid;
        public int level;
        public int count;

        public UnitP() { }

        public UnitP(TID tid, int level, int count)
        {
            this.tid = tid;
            this.level = level;
            this.count = count;
        }
    }

    /// <summary>Walks the prototypes in the order they were first added.</summary>
    private class Iterator : IIterator
    {
        private readonly List<UnitP> list;
        private int indx;

        public Iterator(List<UnitP> list) { this.list = list; }

        public bool hasNext() { return indx < list.Count; }

        public object next() { return list[indx++]; }
    }

    private readonly List<UnitP> prototypes = new List<UnitP>();

    /// <summary>Adds count units of the TID and level; a count of 0 or less adds nothing.</summary>
    public void addUnits(TID tid, int level, int count)
    {
        if (count <= 0)
            return;
        UnitP p = getUnitPrototype(tid, level);
        if (p == null)
            prototypes.Add(new UnitP(tid, level, count));
        else
            p.count += count;
    }

    /// <summary>
    /// Takes up to count units of the TID and level away; a kind that reaches 0 is dropped. Returns
    /// how many were taken.
    /// </summary>
    public int removeUnits(TID tid, int level, int count)
    {
        UnitP p = getUnitPrototype(tid, level);
        if (p == null || count <= 0)
            return 0;
        int taken = count < p.count ? count : p.count;
        p.count -= taken;
        if (p.count == 0)
            prototypes.Remove(p);
        return taken;
    }

    /// <summary>The prototype of the TID and level, or null when there is none.</summary>
    public UnitP getUnitPrototype(TID tid, int level)
    {
        return prototypes.Find(p => p.tid == tid && p.level == level);
    }

    /// <summary>The live list of prototypes.</summary>
    public List<UnitP> getUnitPrototypes()
    {
        return prototypes;
    }

    public int getUnitPrototypesCount()
    {
        return prototypes.Count;
    }

    public int getUnitsCount()
    {
        int n = 0;
        foreach (UnitP p in prototypes)
            n += p.count;
        return n;
    }

    /// <summary>Housing space of all the units: each kind's UnitModel HousingSpace times its count.</summary>
    public int getHousingSpace()
    {
        int hs = 0;
        foreach (UnitP p in prototypes)
            hs += BaseModel<UnitModel>.getByTID(p.tid, p.level).HousingSpace * p.count;
        return hs;
    }

    public bool isEmpty()
    {
        return prototypes.Count == 0;
    }

    public void clear()
    {
        prototypes.Clear();
    }

    public IIterator getIterator()
    {
        return new Iterator(prototypes);
    }
}
