using System.Collections.Generic;

/// <summary>Units by kind: one UnitInfo (id, TID, level) a unit, grouped by TID in the order added.</summary>
public class UnitInfoController
{
    public class UnitInfo
    {
        public int id;
        public TID tid;
        public int level;

        public UnitInfo(int id, TID tid, int level)
        {
            this.id = id;
            this.tid = tid;
            this.level = level;
        }
    }

    private readonly Dictionary<TID, List<UnitInfo>> unitInfosByTID = new Dictionary<TID, List<UnitInfo>>();

    public void addUnitInfo(int id, TID tid, int level)
    {
        List<UnitInfo> list;
        if (!unitInfosByTID.TryGetValue(tid, out list))
            unitInfosByTID[tid] = list = new List<UnitInfo>();
        list.Add(new UnitInfo(id, tid, level));
    }

    public IDictionary<TID, List<UnitInfo>> getUnitInfosByTID()
    {
        return unitInfosByTID;
    }
}
