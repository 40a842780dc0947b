using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the battle map's buildings: a copy of the building prefab under the buildings pool with the
/// Building class of the model's TID (town hall, resources, army camp, barrack, lab, spell house,
/// wall, defenses, defense and support armies), its work controller and its sprite's graphic. In
/// the village a building also gets its village GUI (and a defense its range circle); elsewhere its
/// hit-point bar. Each new building is announced (BattleMapGameEntity.BuildingSpawnEvent).
/// </summary>
public class BuildingFactory
{
    private const string BUILDING_PREFAB = "items/buildings/Building";

    private readonly ComplementFactory complementFactory;
    private readonly Transform container;
    private readonly List<Building> made = new List<Building>();

    public BuildingFactory(ComplementFactory complementFactory, Transform container)
    {
        this.complementFactory = complementFactory;
        this.container = container;
    }

    /// <summary>
    /// Order matters: the controller is set before init (subclasses register listeners on it), the
    /// graphic is on the sprite before init (Building.init keeps it) and is bound after it, when the
    /// model is known.
    /// </summary>
    public Building createBuilding(BattleMap world, BuildingModel model, Team team, Point cell, int level, int id)
    {
        GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(BUILDING_PREFAB));
        go.transform.SetParent(container);
        go.name = model.Name + "  Lvl: " + model.Level;

        BattleMapEntityController controller = go.GetComponent<BattleMapEntityController>();
        if (controller == null)
            controller = go.AddComponent<BattleMapEntityController>();
        Transform sprite = go.transform.Search("Sprite");
        BuildingGraphic graphic = addGraphic(sprite.gameObject, model.TID);

        Building building = (Building)go.AddComponent(buildingClassOf(model));
        building.setController(controller);
        building.init(world, model, team, cell, level, id);
        controller.init();
        building.restoreHealthToMaximum();

        graphic.init(building);
        if (building is Wall)
            ((Wall)building).setGraphics((BuildingWallGraphic)graphic);
        SpriteRenderer sr = sprite.GetComponent<SpriteRenderer>();
        if (sr != null)
            sr.sortingOrder = TileUtils.calculateLayerSortingOrder(building.cell, Constants.BATTLE_MAP_GRID_SPACE.numCols);

        if (Singleton<SceneManager>.Instance.isVillage())
        {
            if (PathFinderExtensions.isAnyDefense(model.TID))
                ComplementFactory.addRange(go, building, model);
            ComplementFactory.attachVillageEntityGUI(go, building, true);
            complementFactory.initConstructionPost(building);
        }
        else
        {
            GameObject hpBar = complementFactory.createHPBar(false);
            complementFactory.setHPBarPosition(go.transform, building, hpBar, false, false);
            hpBar.GetComponent<HPBar>().reset(building);
        }

        made.Add(building);
        BattleMapGameEntity.onBuildingSpawn(building);
        return building;
    }

    /// <summary>Destroys what this factory made that is still around (the teams destroy the buildings they hold).</summary>
    public void clear()
    {
        foreach (Building building in made)
            if (building != null)
                UnityEngine.Object.Destroy(building.gameObject);
        made.Clear();
    }

    private static Type buildingClassOf(BuildingModel model)
    {
        switch (model.TID)
        {
            case TID.TID_BUILDING_TOWN_HALL: return typeof(TownHall);
            case TID.TID_BUILDING_ARMY_CAMP: return typeof(ArmyCamp);
            case TID.TID_BUILDING_BARRACK: return typeof(Barrack);
            case TID.TID_BUILDING_LABORATORY:
            case TID.TID_BUILDING_RESEARCH_LAB: return typeof(ResearchLab);
            case TID.TID_BUILDING_SPELL_HOUSE: return typeof(SpellHouse);
            case TID.TID_BUILDING_WALL: return typeof(Wall);
            case TID.TID_BUILDING_DEFENSE_ARMY:
            case TID.TID_BUILDING_PVE_DEFENSE_ARMY: return typeof(DefenseArmy);
            case TID.TID_BUILDING_SUPPORT_ARMY: return typeof(SupportArmy);
            case TID.TID_BUILDING_ANTI_MAGIC_TOWER: return typeof(AntiMagicDefenseBuilding);
        }
        if (PathFinderExtensions.isAnyResource(model.TID))
            return typeof(BuildingResource);
        if (PathFinderExtensions.isAnyDefense(model.TID))
            return typeof(DefenseBuilding);
        return typeof(Building);
    }

    private static BuildingGraphic addGraphic(GameObject sprite, TID tid)
    {
        Type type = tid == TID.TID_BUILDING_WALL ? typeof(BuildingWallGraphic)
            : tid == TID.TID_BUILDING_TOWN_HALL ? typeof(BuildingTHGraphic) : typeof(BuildingGraphic);
        Component graphic = sprite.GetComponent(type);
        return (BuildingGraphic)(graphic != null ? graphic : sprite.AddComponent(type));
    }
}
