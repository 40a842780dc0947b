// The village's part of the scene: the GUIManager's shared building HUD slots, the shop and its button, the building
// buttons, the building dialogs, the gems dialog, the HUD counters and the navigation buttons, with their onClick.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using B = GUIBuildingButtonsManager.TYPE_BUTTON;

public static partial class Scene
{
    static partial void BuildVillage()
    {
        // The touch listeners are TouchController's children: the placeholder child that Wire made for _cameraObject
        // (the camera is Camera.main's) is not one.
        UnityEngine.Object.DestroyImmediate(GameObject.Find("TouchController/cameraObject"));

        // The camera looks at the middle of the battle map, zoomed out to show the whole village.
        var grid = Constants.BATTLE_MAP_GRID_SPACE;
        Vector2 middle = grid.origin + (grid.xStep * grid.numCols + grid.yStep * grid.numRows) * 0.5f;
        Camera.main.transform.position = new Vector3(middle.x, middle.y, -10f);
        Camera.main.GetComponent<TouchCameraInertiaTest>().setFinalOrtographicSize(8f, true);

        var gui = GameObject.Find("GUIManager");
        var g = gui.GetComponent<GUIManager>();
        g._sharedUpgradeBar = Slots<BHUDUpgradeBarParent>(gui, "UpgradeBar");
        g._sharedRemoveBar = Slots<BHUDRemoveBarParent>(gui, "RemoveBar");
        g._sharedRepairBar = Slots<BHUDRepairBarParent>(gui, "RepairBar");
        g._sharedBHUDNameText = Slots<BHUDNameParent>(gui, "NameText", 1);
        g._sharedBHUDLevelText = Slots<BHUDLevelParent>(gui, "LevelText", 1);

        Make("GUIShop", typeof(GUIShop), c =>
        {
            Make("ShopDialog", typeof(GUIShopDialog), d => d.GetComponent<GUIShopDialog>()._shieldPrices = new[] { 100, 150, 250 }, c.transform);
            Click(c, "CloseButton", c.GetComponent<GUIShop>().hide);
        }, gui.transform);

        Make("BuildingsButtons", typeof(GUIBuildingButtonsManager), c =>
        {
            var m = c.GetComponent<GUIBuildingButtonsManager>();
            m._standarsButtons = new List<B> { B.INFO, B.UPGRADE };
            m._upgradeButtons = new List<B> { B.INFO, B.CANCEL, B.FINISH_NOW };
            m._removeButtons = new List<B> { B.CANCEL, B.FINISH_NOW };
            m._buttonsPerBuildings = new List<GUIBuildingButtonsINFO>
            {
                Buttons(TID.TID_BUILDING_GOLD_MINE, B.COLLECT_GOLD), Buttons(TID.TID_BUILDING_FOOD_COLLECTOR, B.COLLECT_FOOD),
                Buttons(TID.TID_BUILDING_BARRACK, B.BARRACK_TROOPS), Buttons(TID.TID_BUILDING_RESEARCH_LAB, B.RESEARCH),
                Buttons(TID.TID_BUILDING_SPELL_HOUSE, B.SPELLS), Buttons(TID.TID_BUILDING_DEFENSE_ARMY, B.TROOPS),
            };
            foreach (B type in Enum.GetValues(typeof(B)))
                c.transform.Find("Buttons/" + ButtonName(type)).gameObject.AddComponent<GUIBuildingButton>()._type = type;
        }, gui.transform);

        Make("BuildingDialogs", typeof(GUIBuildingDialogManager), c =>
        {
            Make("InfoDialog", typeof(GUIInfoDialog), d => d.GetComponent<GUIInfoDialog>()._type = GUIBuildingDialog.DIALOG_TYPE.INFO, c.transform);
            Make("RepairDialog", typeof(GUIRepairDialog), d => d.GetComponent<GUIRepairDialog>()._type = GUIBuildingDialog.DIALOG_TYPE.REPAIR, c.transform);
        }, gui.transform);
        var repair = gui.transform.Find("BuildingDialogs/RepairDialog").gameObject;
        Click(repair, "Dialog/Content/Bot/Button", repair.GetComponent<GUIRepairDialog>().clickInRepair);
        Make("InfoDataDialog", typeof(GUIInfoDataDialog), null, gui.transform);
        var upgrade = Make("UpgradeDataDialog", typeof(GUIUpgradeDataDialog), null, gui.transform);
        Click(upgrade, "Dialog/Footer/Button", upgrade.GetComponent<GUIUpgradeDataDialog>().clickInUpgradeButton);
        var gems = Make("GemsDialog", typeof(GUIGemsDialog), null, gui.transform);
        Click(gems, "Dialog/Button", gems.GetComponent<GUIGemsDialog>().clickInAccept);
        foreach (var dialog in new[] { "BuildingDialogs/InfoDialog", "BuildingDialogs/RepairDialog", "InfoDataDialog", "UpgradeDataDialog", "GemsDialog" })
        {
            var d = gui.transform.Find(dialog).GetComponent<GUIElement>();
            Click(d.gameObject, "Dialog/CloseButton", d.hide);
        }

        // The HUD, its counters and buttons where the game finds them by path (TutorialDirector.hideGUIElements:
        // HUD/Counters/RightTopCounters/GoldCounter, HUD/Buttons/ShopButton, ...). Its power level reads the main player as
        // it starts: it joins the HUD once a map scene has loaded.
        Make("HUD", typeof(GUISceneActivation), c =>
        {
            c.GetComponent<GUISceneActivation>()._activeScenes = new List<EScene> { EScene.Village, EScene.BigMap };
            var right = c.transform.Find("Counters/RightTopCounters");
            foreach (var (name, res) in new[] { ("GoldCounter", EResource.GOLD), ("FoodCounter", EResource.FOOD), ("GemsCounter", EResource.GEMS), ("BuilderCounter", EResource.BUILDER) })
                Make(name, typeof(ResourceCounter), d => d.GetComponent<ResourceCounter>()._resource = res, right);
            Make("StoneCounter", typeof(GUISceneActivationStonesCounter), d => Make("Counter", typeof(ResourceCounter),
                e => e.GetComponent<ResourceCounter>()._resource = EResource.STONES, d.transform), right);
            Make("ManaCounter", typeof(ManaResourceCounter), d => d.GetComponent<ManaResourceCounter>()._resource = EResource.MANA, c.transform.Find("Counters/LefttTopCounters"));
            Make("ExpCounter", typeof(PlayerExpCounter), d => d.GetComponent<PlayerExpCounter>()._resource = EResource.EXPERIENCE, c.transform);
            Make("ShieldCounter", typeof(GUIShieldCounter), d => d.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>(), c.transform.Find("Counters")); // its text child
            var buttons = c.transform.Find("Buttons").gameObject;
            var shopButton = Make("ShopButton", typeof(GUIShopButton), d => d.GetComponent<GUIShopButton>()._activeScenes = new List<EScene> { EScene.Village }, buttons.transform);
            shopButton.GetComponent<Button>().onClick.AddListener(() => g.showShop());
            // Navigation: the map button in the village, the home button on the world map.
            Nav(buttons, "MapButton", EScene.Village, g.clickInMapButton);
            Nav(buttons, "HomeButton", EScene.BigMap, g.clickInHomekbutton);
        }, gui.transform);
        SceneManager.Instance.OnBattleMapSceneWasLoaded += PowerLevel;

        // The village and quest buttons on the world map.
        Nav(gui, "GoToVillageButton", EScene.BigMap, g.clickInGoToVillage);
        Nav(gui, "QuestButton", EScene.BigMap, g.clickInQuestButton);
    }

    static void PowerLevel()
    {
        SceneManager.Instance.OnBattleMapSceneWasLoaded -= PowerLevel;
        Make("PowerLevel", typeof(PowerLevelCounter), null, GameObject.Find("GUIManager").transform.Find("HUD"));
    }

    // Shared HUD slots of the GUIManager: as many as builders can work at once (one for the selection's name and level).
    // GUIManager.Awake has run with none: each starts free, as it would have made it.
    static T[] Slots<T>(GameObject gui, string name, int count = 5) where T : BHUD
    {
        var slots = new T[count];
        for (int i = 0; i < count; i++)
        {
            slots[i] = gui.transform.Find(name + i).gameObject.AddComponent<T>();
            slots[i].init();
            slots[i].setupWith(null, false);
        }
        return slots;
    }

    // INFO: "InfoButton", FINISH_NOW: "FinishNowButton", ...
    static string ButtonName(B type)
    {
        var name = new System.Text.StringBuilder();
        foreach (var word in type.ToString().Split('_')) name.Append(word[0]).Append(word.Substring(1).ToLower());
        return name.Append("Button").ToString();
    }

    static GUIBuildingButtonsINFO Buttons(TID building, params B[] buttons)
        => new GUIBuildingButtonsINFO { typeBuilding = building, buttons = new List<B>(buttons) };

    static void Nav(GameObject gui, string name, EScene scene, UnityEngine.Events.UnityAction action)
    {
        var button = Make(name, typeof(GUISceneActivation), c => c.GetComponent<GUISceneActivation>()._activeScenes = new List<EScene> { scene }, gui.transform);
        button.GetComponent<Button>().onClick.AddListener(action);
    }
}
