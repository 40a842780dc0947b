// The army's part of the scene: the research lab's, the barrack's, the defense army's, the spell house's and the army camp's dialogs among the building
// dialogs, the support camp's dialog, the inventory (with the chest's slot machine) and the active items with the buttons
// that open them, each with its buttons' onClick; and the production manager's end of a queue reaching the GUIManager.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static partial void BuildArmy()
    {
        var gui = GameObject.Find("GUIManager");
        var g = gui.GetComponent<GUIManager>();
        var dialogs = gui.transform.Find("BuildingDialogs");

        var research = Make("ResearchLabDialog", typeof(GUIResearchLabDialog),
            c => c.GetComponent<GUIResearchLabDialog>()._type = GUIBuildingDialog.DIALOG_TYPE.RESEARCH_LAB, dialogs).GetComponent<GUIResearchLabDialog>();
        // The rows are made as the dialog wakes; each row's button picks its research (the prefab's listener).
        foreach (var row in research._allElements) row.GetComponent<Button>().onClick.AddListener(row.clickInElement);
        var production = research.transform.Find("Dialog/Content/Top/Production").GetComponent<GUIResearchLabProduction>();
        Click(production.gameObject, "FinishNowButton", production.clickInFinishNow);
        Click(research.gameObject, "Dialog/CloseButton", research.hide);

        var barrack = Make("BarrackDialog", typeof(GUIBarrackDialog), c =>
        {
            var d = c.GetComponent<GUIBarrackDialog>();
            d._type = GUIBuildingDialog.DIALOG_TYPE.BARRACK;
            // A queue row's remove control is its "Remove" child (as the tutorial finds it).
            d._prefabProductionElement._removeElement.name = "Remove";
        }, dialogs).GetComponent<GUIBarrackDialog>();
        Click(barrack.gameObject, "Dialog/Content/Queue/FinishButton", barrack.clickInFinishNow);
        Click(barrack.gameObject, "Dialog/Exit", barrack.hide); // its close button, as the tutorial finds it

        var defense = Make("DefenseArmyDialog", typeof(GUIDefenseArmyDialog),
            c => c.GetComponent<GUIDefenseArmyDialog>()._type = GUIBuildingDialog.DIALOG_TYPE.DEFENSE_ARMY, dialogs).GetComponent<GUIDefenseArmyDialog>();
        // Each unit's row (made as the dialog wakes) picks it; its info button shows its info.
        foreach (var row in defense.GetComponentsInChildren<GUIDefenseArmyElemnt>(true))
        {
            row.GetComponent<Button>().onClick.AddListener(row.clickInButton);
            Click(row.gameObject, "InfoButton", row.clickInInfo);
        }
        Click(defense.gameObject, "Dialog/CloseButton", defense.hide);

        var spell = Make("SpellDialog", typeof(GUISpellDialog),
            c => c.GetComponent<GUISpellDialog>()._type = GUIBuildingDialog.DIALOG_TYPE.SPELL, dialogs).GetComponent<GUISpellDialog>();
        Click(spell.gameObject, "Dialog/Content/Mana/RechargeButton", spell.clickInRecharge);
        Click(spell.gameObject, "Dialog/Content/Mana/Production/RemoveButton", spell.clickInRemove);
        Click(spell.gameObject, "Dialog/Content/Mana/Production/FinishNowButton", spell.clickInFinishNow);
        for (int i = 0; i < SpellEquipped.MAX_SPELLS_EQUIPPED; i++)
        {
            int slot = i;
            Click(spell.gameObject, "Dialog/Content/Battle/Slot" + i, () => spell.clickInSlot(slot));
            Click(spell.gameObject, "Dialog/Content/Battle/Slot" + i + "/Remove", () => spell.clickInRemoveSpell(slot));
        }
        Click(spell.gameObject, "Dialog/CloseButton", spell.hide);

        // The army camps' room (the info dialog's ARMY_CAMP type: "Troops: current/max"), the army camp's button opens it.
        var camp = Make("ArmyCampDialog", typeof(GUIInfoDialog),
            c => c.GetComponent<GUIInfoDialog>()._type = GUIBuildingDialog.DIALOG_TYPE.ARMY_CAMP, dialogs).GetComponent<GUIInfoDialog>();
        Click(camp.gameObject, "Dialog/CloseButton", camp.hide);

        // The dialogs the manager holds: what its Awake does with the ones the scene puts under it.
        var manager = dialogs.GetComponent<GUIBuildingDialogManager>();
        typeof(GUIBuildingDialogManager).GetField("_dialogs", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(manager, new List<GUIBuildingDialog>(manager.GetComponentsInChildren<GUIBuildingDialog>(true)));
        foreach (var d in new GUIElement[] { research, barrack, defense, spell, camp }) g.addGUIElement(d);

        // The support camp's troops (a GUIDialog: it joins the GUIManager as it wakes), with the remove bar's buttons.
        var support = Make("SupportCampDataDialog", typeof(GUISupportCampDataDialog), null, gui.transform).GetComponent<GUISupportCampDataDialog>();
        Click(support.gameObject, "Dialog/Content/Bot/ArmyCamp/RemoveUnit/OkButton", support.clickInOkayButton);
        Click(support.gameObject, "Dialog/Content/Bot/ArmyCamp/RemoveUnit/CancelButton", support.clickInCancelButton);
        Click(support.gameObject, "Dialog/CloseButton", support.hide);

        // The inventory: its slots (pooled pictures: a click selects one), use / throw away, the chest's slot machine
        // and the prize's panel; the active items with each one's info and remove buttons. Both open from a button.
        var items = Make("ItemDialog", typeof(GUIItemDialog), c =>
        {
            var machine = c.transform.Find("Dialog/SlotMachine").gameObject.AddComponent<GUIChestSlotMachine>();
            machine._graphic = machine.transform.Find("Graphic").gameObject.AddComponent<TreasureChestGraphic>();
            var prize = c.transform.Find("Dialog/ChestItemInfo").gameObject.AddComponent<GUIChestItemInfoPanel>();
            prize._itemNormal = prize.transform.Find("Item").gameObject.AddComponent<GUIItemItemNormal>();
        }, gui.transform).GetComponent<GUIItemDialog>();
        Click(items.gameObject, "Dialog/Content/Selected/UseButton", items.clickInUse);
        Click(items.gameObject, "Dialog/Content/Selected/DestroyButton", items.clickInDestroy);
        Click(items.gameObject, "Dialog/ChestItemInfo/OkButton", items.clickInCloseChestItemInfo);
        Click(items.gameObject, "Dialog/CloseButton", items.hide);
        var active = Make("ActiveItemDialog", typeof(GUIActiveItemDialog), null, gui.transform).GetComponent<GUIActiveItemDialog>();
        Click(active.gameObject, "Dialog/CloseButton", active.clickInBack);
        foreach (Transform pooled in GameObject.Find("BothGUIManager/PoolsContainer").transform)
            if (pooled.name == g._prefabInventoryItem.name + "(Clone)")
            {
                var slot = pooled.gameObject.AddComponent<GUIItemItemNormal>();
                pooled.GetComponent<Button>().onClick.AddListener(slot.clickInItem);
            }
            else if (pooled.name == g._prefabInventoryItemActive.name + "(Clone)")
            {
                var element = pooled.gameObject.AddComponent<GUIActiveItemElement>();
                Click(pooled.gameObject, "Item", element.firstAnimation);
                Click(pooled.gameObject, "InfoButton", element.clickInInfo);
                Click(pooled.gameObject, "RemoveButton", element.clickInRemoveItem);
            }
        Make("InventoryButton", typeof(GUIButtonHeroInventory), c => c.GetComponent<Button>().onClick.AddListener(c.GetComponent<GUIButtonHeroInventory>().onClick), gui.transform.Find("HUD/Buttons"));
        Make("ActiveItemsButton", typeof(Button), c => c.GetComponent<Button>().onClick.AddListener(g.showActiveItemDialog), gui.transform);

        // The production manager's end of a queue refreshes the selected building's buttons (the manager outlives a
        // reload of the scene: a GUIManager gone with the old scene is left out).
        UnitProductionManager.Instance.OnFinishAnyProduction += (id, production) => { if (g) g.handleFinishAnyProduction(id, production); };
    }
}
