/*
 * Creates one element per unit listed on the DefenseArmyLevelModel row named "1" when the dialog
 * wakes. Each updateData binds the dialog to a DefenseArmy and refreshes every element. A unit
 * choice is checked against the building's level and the current choice, then the building gets
 * that unit at the main player's research level.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The defense army's dialog: a choice (GUIDefenseArmyElemnt, from _prefabElement, in
/// Dialog/Content/Bot/Scroll/List/&lt;unit name&gt;) per unit the building can hold (DefenseArmyLevelModel),
/// to pick the building's unit or see a unit's info.
/// </summary>
public class GUIDefenseArmyDialog : GUIBuildingDialog
{
    public GUIDefenseArmyElemnt _prefabElement;

    private UIList _list;
    private readonly List<GUIDefenseArmyElemnt> _elements = new List<GUIDefenseArmyElemnt>();
    private DefenseArmy _defenseArmy;

    protected override void Awake()
    {
        base.Awake();
        _list = transform.Find("Dialog/Content/Bot/Scroll/List").GetComponent<UIList>();
        // The unit list always comes from row "1", whatever the opened building's level; names
        // with no UnitModel are skipped.
        DefenseArmyLevelModel levels = BaseModel<DefenseArmyLevelModel>.FindByName("1");
        foreach (string unitName in levels.Units)
        {
            UnitModel model = BaseModel<UnitModel>.FindByName(unitName);
            if (model == null)
                continue;
            GUIDefenseArmyElemnt element = Instantiate(_prefabElement);
            element.name = model.Name;
            element.transform.SetParent(_list.transform, false);
            element.init(this, model);
            _elements.Add(element);
        }
        _list.Reposition();
        _list.resize(0, 0);
    }

    public override void updateData(BattleMapGameEntity entity)
    {
        base.updateData(entity);
        // Throws InvalidCastException for any entity that is not a DefenseArmy.
        _defenseArmy = (DefenseArmy)entity;
        foreach (GUIDefenseArmyElemnt element in _elements)
        {
            element.updateData(entity);
        }
    }

    /// <summary>Picks the unit for the building, at the player's research level.</summary>
    public void clickInUnit(UnitModel info)
    {
        // For example, a unit with BuildingUnlockLevel 3 on a level 2 building is refused.
        if (info.BuildingUnlockLevel > _defenseArmy.buildingModel.Level)
        {
            Singleton<BothGUIManager>.Instance.showMessage(TID.TID_TEXT_DEF_ARMY_DIALOG_CANNOT_EQUIP_UNIT, Color.red);
            return;
        }
        // Compared by TID only, so the same unit at another level still counts as already
        // selected.
        if (_defenseArmy.getUnitModel() != null && _defenseArmy.getUnitModel().TID == info.TID)
        {
            Singleton<BothGUIManager>.Instance.showMessage(TID.TID_TEXT_DEF_ARMY_DIALOG_UNIT_ALREADY_SELECTED, Color.red);
            return;
        }
        int level = Singleton<DataPersistent>.Instance.getMainPlayer().getReserachInfo().getLevel(info.TID);
        // updateData then refreshes every element with the new choice.
        _defenseArmy.chooseUnit(BaseModel<UnitModel>.getByTID(info.TID, level));
        updateData(_defenseArmy);
    }

    public void clickInInfo(UnitModel info)
    {
        _GUIManager.openDialog(GUIManager.Dialogs.InfoDataDialog, info);
    }
}
