using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A defence building that houses a squad of units of its own team (defense army, support camp). Each
/// housed unit stands on a slot of the building's blocking footprint (slot i is column i % BuildingW,
/// row i / BuildingW). In a battle the building spots attackers (DetectUnitsDefenesArmyState) and
/// sends its squad at them. In the village, moving the building tells the squad to take its place
/// again.
/// </summary>
public class HouseBuilding : DefenseBuilding, IUnitHolder
{
    /// <summary>Slot value for a unit that has no place of its own in the building.</summary>
    public const int NO_SLOT = -2;
    /// <summary>Slot value asking for the first free slot.</summary>
    public const int ANY_SLOT = -1;

    protected readonly List<Unit> squad = new List<Unit>();
    private readonly Dictionary<int, int> slotOfUnit = new Dictionary<int, int>();
    private bool village;

    public override bool init(BattleMap world, BuildingModel buildingInfo, Team team, Point cell, int level, int id)
    {
        bool ok = base.init(world, buildingInfo, team, cell, level, id);
        village = Singleton<SceneManager>.Instance.isVillage();
        if (village)
        {
            getController().getListeners().addFinishUpgradeListener(finishUpgrade);
            getController().getListeners().addBuildingLeftInARightPositionListener(onBuildingMoved, 0);
        }
        return ok;
    }

    /// <summary>In a battle the building hands its targets to its squad instead of shooting.</summary>
    public override void initDefense()
    {
        base.initDefense();
        if (Singleton<SceneManager>.Instance.isAttackOrReplay() && !buildingModel.DamageOnDestroy)
        {
            stateMachine.setCurrentState(DetectUnitsDefenesArmyState.Instance);
        }
    }

    /// <summary>Runs when an upgrade ends (village only).</summary>
    protected virtual void finishUpgrade(bool finishOk)
    {
    }

    /// <summary>The squad's units were loaded: each is associated with this building (and takes its place).</summary>
    public void onUnitsWhereLoaded()
    {
        foreach (Unit unit in squad.ToArray())
        {
            unit.associateWithHouseBuilding(this);
        }
    }

    private void onBuildingMoved()
    {
        foreach (Unit unit in squad)
        {
            Singleton<MessageDispatcher>.Instance.DispatchMsg(0, getID(), unit.getID(), MessageType.Msg_HouseBuildingMoved);
        }
    }

    /// <summary>Sends every living unit of the squad after the target.</summary>
    public void notifyUnitsToAttackTarget(BattleMapGameEntity target)
    {
        foreach (Unit unit in squad.ToArray())
        {
            if (!unit.isDead() && !unit.isDisabled())
            {
                Singleton<MessageDispatcher>.Instance.DispatchMsg(0, getID(), unit.getID(), MessageType.Msg_DefenseArmyGiveMeTargetToAttack, target);
            }
        }
    }

    /// <summary>
    /// Makes a unit of the building's team and houses it: at the given slot (ANY_SLOT: the first free
    /// one; NO_SLOT: none), spawned at cell, or at its slot's cell when cell is (-1, -1).
    /// </summary>
    public Unit createUnitAt(int id, UnitModel unitModel, Point cell, int slot)
    {
        if (slot == ANY_SLOT)
            slot = firstFreeSlot();
        if (cell == null || cell.x < 0 || cell.y < 0)
            cell = getSlotCell(slot < 0 ? 0 : slot);
        Unit unit = battleMap.createAndAddUnitToTeam(unitModel, cell, team, id);
        squad.Add(unit);
        if (slot >= 0)
            slotOfUnit[id] = slot;
        unit.associateWithHouseBuilding(this);
        return unit;
    }

    /// <summary>The slot of the housed unit with this ID, or ANY_SLOT when it has none.</summary>
    public int getMyCell(int unitID)
    {
        int slot;
        return slotOfUnit.TryGetValue(unitID, out slot) ? slot : ANY_SLOT;
    }

    /// <summary>The map cell of a slot.</summary>
    public Point getSlotCell(int slot)
    {
        int w = Mathf.Max(1, buildingModel.BuildingW);
        int h = Mathf.Max(1, buildingModel.BuildingH);
        slot %= w * h;
        return getBlockingPivotCell() + new Point(slot % w, slot / w);
    }

    /// <summary>Whether the unit stands on the building's footprint.</summary>
    public bool isAtBuilding(Unit unit)
    {
        return TileUtils.cellInCellGroupEqual(unit.cell.x, unit.cell.y, cell.x, cell.y, buildingModel.Width, buildingModel.Height);
    }

    public IList<Unit> getSquad()
    {
        return squad;
    }

    /// <summary>Housing space still free: the model's HousingSpace less the squad's.</summary>
    public int getHousingSpaceAvaliable()
    {
        int used = 0;
        foreach (Unit unit in squad)
            used += unit.unitModel.HousingSpace;
        return buildingModel.HousingSpace - used;
    }

    /// <summary>Lets the unit go from the squad (it stays in its team).</summary>
    public void removeUnit(Unit unit)
    {
        squad.Remove(unit);
        slotOfUnit.Remove(unit.getID());
    }

    /// <summary>Takes up to count units of the TID and level out of the squad and off the map; returns how many.</summary>
    public int removeAnyUnits(TID tid, int level, int count)
    {
        int removed = 0;
        for (int i = squad.Count - 1; i >= 0 && removed < count; i--)
        {
            Unit unit = squad[i];
            if (unit.unitModel.TID == tid && unit.unitModel.Level == level)
            {
                removeUnit(unit);
                team.removeUnit(unit);
                removed++;
            }
        }
        return removed;
    }

    /// <summary>Takes the whole squad off the map.</summary>
    public void clear()
    {
        foreach (Unit unit in squad.ToArray())
        {
            removeUnit(unit);
            team.removeUnit(unit);
        }
    }

    private int firstFreeSlot()
    {
        int slot = 0;
        while (slotOfUnit.ContainsValue(slot))
            slot++;
        return slot;
    }

    public override void destroy()
    {
        base.destroy();
        if (village)
        {
            getController().getListeners().removeFinishUpgradeListener(finishUpgrade);
            getController().getListeners().removeBuildingLeftInARightPositionListener(onBuildingMoved);
        }
    }
}
