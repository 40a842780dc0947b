using System.Collections.Generic;

/// <summary>
/// The main player's army: the units at the base (counted by kind; while the village shows, each is a
/// unit of the defending team housed in an army camp) and the army move (TID_BIG_MAP_MOVABLE_UNIT_ARMY)
/// that takes them to attack a node, with the support troops housed at the base along. Population is
/// the housing space of the units at the base and of the living units away.
/// </summary>
public class AttackSys : UnitsSys
{
    private struct ShownUnit
    {
        public int id;
        public TID tid;
        public int level;
    }

    private readonly SupportSys supportSys;
    private readonly UnitProfiles units = new UnitProfiles();
    private readonly List<ShownUnit> shown = new List<ShownUnit>();

    public AttackSys(SupportSys supportSys) : base(TID.TID_BIG_MAP_MOVABLE_UNIT_ARMY)
    {
        this.supportSys = supportSys;
    }

    /// <summary>The units at the base, by kind (the live count).</summary>
    public UnitProfiles getUnitProfiles()
    {
        return units;
    }

    public IIterator getCurUnitsIter()
    {
        return units.getIterator();
    }

    /// <summary>Housing space of the units at the base and of the army away less its losses.</summary>
    public int getHousingSpaceAllUnits()
    {
        int hs = units.getHousingSpace();
        BigMapUnitMoveInfo m = getMoveInfo();
        if (m != null && m.army != null)
        {
            hs += m.army.getHousingSpace();
            if (m.armyDead != null)
                hs -= m.armyDead.getHousingSpace();
        }
        return hs;
    }

    /// <summary>The player's population takes getHousingSpaceAllUnits.</summary>
    public void updatePoblation()
    {
        Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
        if (p != null && p.getResourceM() != null)
            p.getResourceM().setCurrentValue(EResource.POBLATION, getHousingSpaceAllUnits());
    }

    /// <summary>
    /// One unit joins the base under id. While the village shows it is made as a unit of the
    /// defending team housed in the army camp buildingID (registered, the caller places it), or, with
    /// -1, in the first army camp with room for it, at the camp.
    /// </summary>
    public void instantiateUnit(int id, TID tid, int level, int buildingID = -1)
    {
        units.addUnits(tid, level, 1);
        if (!Singleton<SceneManager>.Instance.isVillage())
            return;
        BattleMap bm = Singleton<BattleMap>.Instance;
        UnitModel model = BaseModel<UnitModel>.getByTID(tid, level);
        Building camp = buildingID >= 0 ? bm.getBuidingByID(buildingID) : bm.getBuildingCanHoldUnit(TID.TID_BUILDING_ARMY_CAMP, model.HousingSpace);
        if (camp == null)
            return;
        Unit unit = bm.fillSquad(id, model, bm.getDefenderTeam());
        unit.setBuildingAssociated(camp);
        if (buildingID < 0)
            unit.spawn(camp.getCell());
        shown.Add(new ShownUnit { id = id, tid = tid, level = level });
    }

    /// <summary>Takes the units away from the base (and their units off the village).</summary>
    public void removeAnyUnitsProf(UnitProfiles profiles)
    {
        foreach (UnitProfiles.UnitP p in new List<UnitProfiles.UnitP>(profiles.getUnitPrototypes()))
        {
            int taken = units.removeUnits(p.tid, p.level, p.count);
            for (int i = shown.Count - 1; i >= 0 && taken > 0; i--)
            {
                if (shown[i].tid != p.tid || shown[i].level != p.level)
                    continue;
                Unit unit = Singleton<EntityManager>.Instance.getEntityFromID(shown[i].id) as Unit;
                shown.RemoveAt(i);
                taken--;
                if (unit != null && Singleton<SceneManager>.Instance.isVillage())
                    Singleton<BattleMap>.Instance.getDefenderTeam().removeUnit(unit);
            }
        }
    }

    /// <summary>
    /// The army move is away but its units are still counted at the base (a state loaded from the
    /// server): they leave the base now, once per move.
    /// </summary>
    public void identifyWhichUnitsAreSentToAttack()
    {
        BigMapUnitMoveInfo m = getMoveInfo();
        if (m == null || areUnitsAway(m))
            return;
        setUnitsAway(m);
        if (m.army != null)
            removeAnyUnitsProf(m.army);
    }

    /// <summary>The same for the support move: the troops it takes leave this army, once per move.</summary>
    public void identifyWhichUnitsAreSentToSupport()
    {
        BigMapUnitMoveInfo m = supportSys.getMoveInfo();
        if (m == null || supportSys.areUnitsAway(m))
            return;
        supportSys.setUnitsAway(m);
        if (m.supportArmy != null)
            removeAnyUnitsProf(m.supportArmy);
    }

    /// <summary>
    /// Sends every unit at the base to attack the node destNodeID on destCell, with the support
    /// troops housed at the base as its support army. Null when the army is away or there is none.
    /// </summary>
    public MovableItem sendArmyTo(string destNodeID, Point destCell)
    {
        if (!isAtMyBase() || units.isEmpty())
            return null;
        UnitProfiles army = copy(units);
        removeAnyUnitsProf(army);
        UnitProfiles support = null;
        if (supportSys != null && !supportSys.getUnitProfiles().isEmpty())
        {
            support = copy(supportSys.getUnitProfiles());
            foreach (UnitProfiles.UnitP p in support.getUnitPrototypes())
                supportSys.removeAnyUnits(p.tid, p.level, p.count);
        }
        return sendUnitsToDest(destNodeID, destCell, army, support, BigMapMoveInfo.Action.WaitThenReturn);
    }

    /// <summary>The player is let go: the army is forgotten.</summary>
    public void dispose()
    {
        units.clear();
        shown.Clear();
    }

    private static UnitProfiles copy(UnitProfiles from)
    {
        UnitProfiles to = new UnitProfiles();
        foreach (UnitProfiles.UnitP p in from.getUnitPrototypes())
            to.addUnits(p.tid, p.level, p.count);
        return to;
    }
}
