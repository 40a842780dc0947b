using UnityEngine;

/// <summary>
/// What the player needs before building, upgrading, researching, training or clearing: resources,
/// free builders, town hall (or research lab) levels and building counts.
/// </summary>
public class Requirements : Singleton<Requirements>
{
    private static ResourceManager resources()
    {
        return Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM();
    }

    /// <summary>The player holds at least cost of res (a cost of 0 or below, or no resource, always passes).</summary>
    public bool haveEnoughResource(EResource res, int cost)
    {
        return cost <= 0 || res == EResource.SIZE || resources().getCurrentValue(res) >= cost;
    }

    /// <summary>The player's storages can hold cost of res at all (gems and experience have no cap).</summary>
    public bool haveEnoughResourceMaximum(EResource res, int cost)
    {
        if (cost <= 0 || res == EResource.SIZE || res == EResource.GEMS || res == EResource.EXPERIENCE)
            return true;
        return resources().getMaxValue(res) >= cost;
    }

    public bool thereAreFreeBuilder()
    {
        return resources().getCurrentValue(EResource.BUILDER) > 0;
    }

    /// <summary>How many of the model's building or trap a town hall of townHallLevel allows.</summary>
    public int getMaxAmountOfBuildingByTownHallLevel(ICommonModel model, int townHallLevel)
    {
        return TownHallLevelModel.getMaxBuildingPerTHLevel(model, townHallLevel);
    }

    /// <summary>The current town hall allows one more of the model's building or trap.</summary>
    public bool haveEnoughBuildingAmount(ICommonModel model)
    {
        BuildingManager manager = Singleton<BuildingManager>.Instance;
        return manager.getAmountBuilt(model.getTID()) < getMaxAmountOfBuildingByTownHallLevel(model, manager.getMainBaseLevel());
    }

    /// <summary>
    /// The building of parentTID is at the level the model asks for (getTHLevel): the town hall for
    /// buildings and traps, the research lab (its highest level on the map) for researches.
    /// </summary>
    public bool haveEnoughBuildingLevel(ICommonModel model, TID parentTID)
    {
        if (model == null)
            return false;
        int level = 0;
        if (parentTID == TID.TID_BUILDING_TOWN_HALL)
        {
            level = Singleton<BuildingManager>.Instance.getMainBaseLevel();
        }
        else
        {
            foreach (Building building in Singleton<BattleMap>.Instance.getAllBuidingsByType(parentTID))
                level = Mathf.Max(level, building.getCommonModel().getLevel());
        }
        return level >= model.getTHLevel();
    }

    /// <summary>A barrack (or defense army) of buildingLevel can train the unit at unitLevel.</summary>
    public bool canBuildUnit(TID unit, int unitLevel, int buildingLevel)
    {
        UnitModel model = BaseModel<UnitModel>.getByTID(unit, unitLevel);
        return model != null && buildingLevel > 0 && model.BuildingUnlockLevel <= buildingLevel;
    }

    /// <summary>A spell house of spellHouseLevel can make the spell.</summary>
    public bool canBuildSpell(TID spell, int spellHouseLevel)
    {
        SpellModel model = BaseModel<SpellModel>.getByTID(spell);
        return model != null && spellHouseLevel > 0 && model.SpellHouseLevel <= spellHouseLevel;
    }

    /// <summary>
    /// A forest can be cleared only from its edge: some side must not touch another forest. Any other
    /// entity passes.
    /// </summary>
    public bool canRemoveEntityForestFull(BattleMapGameEntity entity)
    {
        EnvironmentEntity forest = entity as EnvironmentEntity;
        if (forest == null || !isForest(forest.envModel.TID))
            return true;
        Point cell = forest.cell;
        int w = forest.envModel.Width, h = forest.envModel.Height;
        return !hasForestAt(cell + new Point(w, 0)) || !hasForestAt(cell + new Point(-w, 0))
            || !hasForestAt(cell + new Point(0, h)) || !hasForestAt(cell + new Point(0, -h));
    }

    /// <summary>Scenery asks for a town hall level before it can be cleared; any other entity passes.</summary>
    public bool canRemoveEntityForestTHLevel(BattleMapGameEntity entity, int townHallLevel)
    {
        EnvironmentEntity env = entity as EnvironmentEntity;
        return env == null || env.envModel.TownHallLevel <= townHallLevel;
    }

    private static bool isForest(TID tid)
    {
        return tid == TID.TID_ENV_FOREST_1 || tid == TID.TID_ENV_FOREST_2 || tid == TID.TID_ENV_FOREST_3;
    }

    private static bool hasForestAt(Point cell)
    {
        foreach (EnvironmentEntity env in Singleton<BattleMap>.Instance.getEnvEntities())
            if (env.cell == cell && isForest(env.envModel.TID))
                return true;
        return false;
    }
}
