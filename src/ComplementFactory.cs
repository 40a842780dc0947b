using UnityEngine;

/// <summary>
/// Makes the pieces that go with an entity on the map: its hit-point bar, its range circle, its
/// village GUI (the "EntityGUI" object and its HUDs) and its construction poles.
/// </summary>
public class ComplementFactory
{
    private const string HPBAR_PREFAB = "items/complements/hpbar/HPBar";
    private const string HERO_HPBAR_PREFAB = "items/complements/hpbar/HeroHPBar";
    private const string RANGE_PREFAB = "items/complements/attackrange/Range";
    private const string ENTITY_GUI_PREFAB = "items/complements/EntityGUI";
    private const string CONSTRUCTION_POLE_PREFAB = "items/complements/ConstructionPole";

    // Height of the bar above the top of the footprint, in world units.
    private const float UNIT_HPBAR_HEIGHT = 0.3f;
    private const float HERO_HPBAR_HEIGHT = 0.4f;
    private const float BUILDING_HPBAR_HEIGHT = 0.5f;

    /// <summary>Makes the construction poles' pool, beside the battle map's other pools.</summary>
    public ComplementFactory()
    {
        PoolSystem.initBuildingConstructionPolesPrefabPool(Resources.Load<GameObject>(CONSTRUCTION_POLE_PREFAB),
            Singleton<BattleMap>.Instance.transform.Find("SwapActive/Pools/ConstructionPolesPool"));
    }

    public GameObject createHPBar(bool isHero)
    {
        GameObject hpBarGO = Object.Instantiate(Resources.Load<GameObject>(isHero ? HERO_HPBAR_PREFAB : HPBAR_PREFAB));
        hpBarGO.name = "HPBar";
        return hpBarGO;
    }

    /// <summary>Puts the bar under the entity, centred over its footprint.</summary>
    public void setHPBarPosition(Transform entityT, BattleMapGameEntity entity, GameObject hpBarGO, bool isUnit, bool isHero)
    {
        hpBarGO.name = "HPBar";
        hpBarGO.transform.SetParent(entityT, false);
        Vector2 size = TileUtils.convertCellInUnitDist(entity.cellsCollH, entity.cellsCollW);
        Vector2 cell = TileUtils.convertCellInUnitDist(1, 1);
        float height = isHero ? HERO_HPBAR_HEIGHT : isUnit ? UNIT_HPBAR_HEIGHT : BUILDING_HPBAR_HEIGHT;
        hpBarGO.transform.localPosition = new Vector3((size.x - cell.x) / 2f, size.y - cell.y / 2f + height, 0f);
    }

    /// <summary>Adds a hidden "Range" circle of the model's range around the entity's footprint.</summary>
    public static void addRange(GameObject entityGO, BattleMapGameEntity entity, ICommonModel model)
    {
        GameObject rangeGO = Object.Instantiate(Resources.Load<GameObject>(RANGE_PREFAB));
        rangeGO.name = "Range";
        rangeGO.transform.SetParent(entityGO.transform);
        CSTransform.setPosition(rangeGO.transform, entity.getCenter());
        Point size = model.getTotalSize();
        RangeController range = rangeGO.GetComponent<RangeController>();
        range.init(size.x, size.y, model.getMaxRange(), 0);
        range.show(false);
    }

    /// <summary>
    /// Adds the entity's village GUI ("EntityGUI") and, if bindHUDs is set, binds its HUDs to the
    /// entity (otherwise the caller binds them later).
    /// </summary>
    public static void attachVillageEntityGUI(GameObject entityGO, BattleMapGameEntity entity, bool bindHUDs)
    {
        GameObject gui = Object.Instantiate(Resources.Load<GameObject>(ENTITY_GUI_PREFAB));
        gui.name = "EntityGUI";
        gui.transform.SetParent(entityGO.transform, false);
        if (bindHUDs)
        {
            BHUD[] hudList = gui.GetComponentsInChildren<BHUD>();
            for (int i = 0; i < hudList.Length; i++)
            {
                hudList[i].setBuildingAndRegisterListeners(entity);
            }
        }
    }

    /// <summary>Gives the entity a ConstructionPoleController bound to its controller.</summary>
    public void initConstructionPost(BattleMapGameEntity entity)
    {
        ConstructionPoleController poles = entity.gameObject.AddComponent<ConstructionPoleController>();
        poles.initListeners(entity.getController());
    }

    /// <summary>Puts a pole from the pole pool on each corner of the entity's footprint.</summary>
    public void setupConstructionPosts(BattleMapGameEntity entity, ConstructionPoleController poles)
    {
        Point size = entity.getCommonModel().getTotalSize();
        Point[] corners = { new Point(0, 0), new Point(size.x, 0), new Point(0, size.y), new Point(size.x, size.y) };
        for (int i = 0; i < corners.Length; i++)
        {
            GameObject pole = PoolSystem.buildingConstructionPolesPrefabPool.newObject();
            pole.transform.SetParent(entity.transform);
            CSTransform.setPosition(pole.transform, (entity.cell + corners[i]).gridSpaceToWorldSpace(Constants.BATTLE_MAP_GRID_SPACE));
            poles.addPole(pole.transform);
        }
    }
}
