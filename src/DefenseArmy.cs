using System.Collections.Generic;
using GarnoVik.Game;

/// <summary>
/// The defense army building: it houses a squad of one kind of unit (its unit model), as many as its
/// level allows for that unit (DefenseArmyLevelModel), which sally out against attackers.
/// </summary>
public class DefenseArmy : HouseBuilding
{
    private UnitModel unitModel;

    /// <summary>
    /// Until a unit is set (the saved game sets one), the building holds the first unit of its levels
    /// list (DefenseArmyLevelModel).
    /// </summary>
    public override bool init(BattleMap world, BuildingModel buildingInfo, Team team, Point cell, int level, int id)
    {
        bool ok = base.init(world, buildingInfo, team, cell, level, id);
        if (unitModel == null)
        {
            DefenseArmyLevelModel levels = BaseModel<DefenseArmyLevelModel>.FindByName("1");
            if (levels != null && levels.Units.Length > 0)
                unitModel = BaseModel<UnitModel>.FindByName(levels.Units[0]);
        }
        return ok;
    }

    public UnitModel getUnitModel()
    {
        return unitModel;
    }

    public void setUnitModel(UnitModel model)
    {
        unitModel = model;
    }

    /// <summary>How many units of its unit model the building holds at its level.</summary>
    public int getMaxUnits()
    {
        if (unitModel == null)
            return 0;
        DefenseArmyLevelModel levelModel = BaseModel<DefenseArmyLevelModel>.FindByName(buildingModel.Level.ToString());
        return levelModel == null ? 0 : levelModel.getMaxUnits(unitModel.Name);
    }

    /// <summary>Houses one more unit of the unit model, with this entity ID.</summary>
    public Unit createUnit(int unitID)
    {
        return createUnitAt(unitID, unitModel, new Point(-1, -1), ANY_SLOT);
    }

    /// <summary>
    /// A new level of the unit (research): the model is swapped and every housed unit is made again
    /// at the new level, on its slot.
    /// </summary>
    public void changeUnitModel(UnitModel model)
    {
        unitModel = model;
        rebuildSquad(squad.Count);
    }

    /// <summary>
    /// The player picks another unit for the building: the server is told and the squad is made again
    /// with the most units of it the level allows.
    /// </summary>
    public void chooseUnit(UnitModel model)
    {
        unitModel = model;
        Client.sendCmd(CMD.ChangeDefenseArmyTid, this, getID().ToString(), model.TID.ToStringAsInt());
        rebuildSquad(getMaxUnits());
    }

    private void rebuildSquad(int count)
    {
        clear();
        for (int i = 0; i < count; i++)
        {
            int id = AdminID.getNextValidID();
            createUnit(id);
        }
    }
}
