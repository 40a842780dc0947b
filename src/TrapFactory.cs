/*
 * Creates battle-map traps from one prefab, loaded once in the constructor. createTrap
 * instantiates and names a copy, initializes its Trap with model, team, cell and id, and attaches
 * and initializes the controller found on the same object. Range and village GUI are added only in
 * the village scene. It then prepares the construction post and finally assigns and places the
 * sprite.
 */
using UnityEngine;

public class TrapFactory
{

    private GameObject trapRef;
    private BattleMap world;
    private Transform trapContainer;

    public TrapFactory(BattleMap world, Transform container)
    {
        this.trapContainer = container;
        this.world = world;
        trapRef = Resources.Load<GameObject>("items/traps/Trap");
    }

    public Trap createTrap(TrapModel trapmodel,Team team, Point cell, int id, bool triggered)
    {
        GameObject trap;
        trap = Object.Instantiate(trapRef) as GameObject;
        trap.transform.SetParent(trapContainer);
        // Gives names such as "X  Lvl: 2", with two spaces before Lvl.
        trap.name = trapmodel.Name + "  Lvl: " + trapmodel.Level;
        Trap trapComponent = trap.GetComponent<Trap>();
        trapComponent.init(world, trapmodel, team, cell, id, triggered);

        bool isVillage = Singleton<SceneManager>.Instance.isVillage();
        trapComponent.setController(trap.GetComponent<BattleMapEntityController>());
        trapComponent.getController().init();

        if (isVillage)
        {
            ComplementFactory.addRange(trap, trapComponent, trapmodel);
            ComplementFactory.attachVillageEntityGUI(trap, trapComponent, true);
        }

        trapComponent.battleMap.getComplementFactory().initConstructionPost(trapComponent);

        setSprite(trap, trapmodel, trapComponent);
        
         return trapComponent;
    }
    private void setSprite(GameObject structure, TrapModel trapmodel, Trap trap)
    {
        
        SpriteRenderer sr = structure.transform.Search("Sprite").GetComponent<SpriteRenderer>();
        string imgs = "FullAtlas/buildings_and_misc";

        Sprite sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(trapmodel.getExportName(), imgs);
        sr.sprite = sprite;
        sr.sortingOrder = TileUtils.calculateLayerSortingOrder(trap.cell, 160);
        // The sprite anchors width-1 cells to the right on the same row, e.g. a width-2 trap at
        // (5,7) anchors at (6,7); its sorting order still comes from the trap's own cell.
        Point pNoEntityArea = trap.cell + (new Point(trap.width - 1, 0));
        Vector2 posLocal = GridExtensions.gridSpaceToWorldSpace(pNoEntityArea, Constants.BATTLE_MAP_GRID_SPACE);
        CSTransform.setPosition(sr.transform, posLocal);
        sr.gameObject.AddComponent<BuildingGraphic>().init(trap);
    }
}
