using System.Collections.Generic;

/// <summary>
/// A player's support troops: units that clan mates sent, housed in the support camps (SupportArmy) of
/// the player's base, counted by kind. As a UnitsSys it also sends the player's own units as support
/// to another player (TID_BIG_MAP_MOVABLE_UNIT_SUPPORT moves). OnUnitChange tells the housing space
/// used and the most there is room for after every change.
/// </summary>
public class SupportSys : UnitsSys
{
    public delegate void UnitChange(int currentHousingSpace, int maxHousingSpace);
    public event UnitChange OnUnitChange;

    private readonly UnitProfiles units = new UnitProfiles();
    private int maxHousingSpace;

    public SupportSys() : base(TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT)
    {
    }

    /// <summary>The support troops by kind.</summary>
    public UnitProfiles getUnitProfiles()
    {
        return units;
    }

    public int getHousingSpaceAllUnits()
    {
        return units.getHousingSpace();
    }

    /// <summary>The room of the support camps: their housing space while the village shows, else the last known.</summary>
    public int getMaxHousingSpace()
    {
        List<Building> camps = getCamps();
        if (camps.Count > 0)
        {
            maxHousingSpace = 0;
            foreach (Building camp in camps)
                maxHousingSpace += camp.buildingModel.HousingSpace;
        }
        return maxHousingSpace;
    }

    /// <summary>
    /// Houses the units in the support camp buildingID (made at cell, or in the camp when cell is
    /// (-1, -1)), each with a new entity ID. With no such camp on the map they are only counted.
    /// </summary>
    public void instantiateUnitAt(UnitProfiles profiles, Point cell, int buildingID)
    {
        HouseBuilding camp = buildingID < 0 ? null : Singleton<BattleMap>.Instance.getBuidingByID(buildingID) as HouseBuilding;
        foreach (UnitProfiles.UnitP p in profiles.getUnitPrototypes())
        {
            UnitModel model = BaseModel<UnitModel>.getByTID(p.tid, p.level);
            for (int i = 0; i < p.count; i++)
            {
                int id = AdminID.getNextValidID();
                if (camp != null)
                    camp.createUnitAt(id, model, cell, HouseBuilding.ANY_SLOT);
            }
            units.addUnits(p.tid, p.level, p.count);
        }
        notifyChange();
    }

    /// <summary>Houses arriving support troops, each kind in the first support camp with room for it.</summary>
    public void instantiateUnit(UnitProfiles profiles)
    {
        List<Building> camps = getCamps();
        foreach (UnitProfiles.UnitP p in profiles.getUnitPrototypes())
        {
            int hs = BaseModel<UnitModel>.getByTID(p.tid, p.level).HousingSpace;
            for (int i = 0; i < p.count; i++)
            {
                int campID = -1;
                foreach (Building b in camps)
                {
                    HouseBuilding camp = b as HouseBuilding;
                    if (camp != null && camp.getHousingSpaceAvaliable() >= hs)
                    {
                        campID = camp.getID();
                        break;
                    }
                }
                UnitProfiles one = new UnitProfiles();
                one.addUnits(p.tid, p.level, 1);
                instantiateUnitAt(one, new Point(-1, -1), campID);
            }
        }
    }

    /// <summary>Takes count support units of the TID and level away (off the map as well).</summary>
    public void removeAnyUnits(TID tid, int level, int count)
    {
        int left = units.removeUnits(tid, level, count);
        foreach (Building b in getCamps())
        {
            HouseBuilding camp = b as HouseBuilding;
            if (left <= 0)
                break;
            if (camp != null)
                left -= camp.removeAnyUnits(tid, level, left);
        }
        notifyChange();
    }

    /// <summary>The support camps changed (e.g. one was upgraded): the room is counted again.</summary>
    public void onSupportChange()
    {
        notifyChange();
    }

    /// <summary>
    /// Donates the units to the player playerID: they leave the attack army and go to that player's
    /// base node (at cell on the world map) as a support move.
    /// </summary>
    public MovableItem sendUnitsToAndRemoveThemFromSystem(Point cell, string playerID, UnitProfiles profiles, AttackSys attackSys)
    {
        attackSys.removeAnyUnitsProf(profiles);
        attackSys.updatePoblation();
        return sendUnitsToDest(playerID, cell, null, profiles, BigMapMoveInfo.Action.Occupy);
    }

    private void notifyChange()
    {
        if (OnUnitChange != null)
            OnUnitChange(getHousingSpaceAllUnits(), getMaxHousingSpace());
    }

    /// <summary>The support camps of the village on show; none in other scenes.</summary>
    private static List<Building> getCamps()
    {
        if (!Singleton<SceneManager>.Instance.isVillage())
            return new List<Building>();
        return Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_SUPPORT_ARMY);
    }
}
