/*
 * Lists the support units held in every support army building as rows grouped by unit TID and
 * level, and lets the player mark units for removal and confirm it. updateBot subscribes to the
 * support system's unit-change event and builds the rows. removeUnit marks one unit at a time and
 * clickInCancelButton gives the marks back. The confirmation path removes units camp by camp,
 * sends one kick-out command and prunes empty rows. The _removing flag stops event-driven
 * refreshes from overwriting the shown counts while units are marked, and hide unsubscribes and
 * destroys the rows.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using SimpleJSON;
using GarnoVik.Game;

public class GUISupportCampDataDialog : GUIInfoDataDialog,IInfoDialogWithUnits
{
    private UIList _list;
    /// <summary>
    /// Rows are keyed by the TID name followed by the level, so a TID at level 2 gives its name
    /// plus "2"; every lookup in this class builds the key the same way.
    /// </summary>
    private Dictionary<string, GUIItemAtInfo> _unitInfos;

    private bool _removing;
    private GameObject _removeObject;
    /// <summary>
    /// Sum of the HousingSpace of all marked units, used for the remaining-space text.
    /// </summary>
    private int _totalUnitToRemoved;
    /// <summary>
    /// Marked unit count per unit model; squad units match a key only when UnitModel equality holds
    /// between the getByTID instance and the squad's unitModel.
    /// </summary>
    private Dictionary<UnitModel, int> _numUnitToRemoved;

    private Color _defaultAmountColor;
    private Color _colorRemoving;
    private GUIFieldBarForDialogs _troopField;

    private TextMeshProUGUI _removeTroopText = null;

    private SupportArmy _supportArmy;

    protected override void Awake()
    {
        base.Awake();

        _defaultAmountColor = Color.white;
        _colorRemoving = Color.red;
        _list = transform.Find("Dialog/Content/Bot/ArmyCamp/Scroll/List").GetComponent<UIList>();
        _removeObject = transform.Find("Dialog/Content/Bot/ArmyCamp/RemoveUnit").gameObject;
        _removeTroopText = transform.Find("Dialog/Content/Bot/ArmyCamp/RemoveUnit/RemoveText").GetComponent<TextMeshProUGUI>();
        // The remove panel starts hidden and appears when the first unit is marked.
        _removeObject.SetActive(false);
        _unitInfos = new Dictionary<string, GUIItemAtInfo>();
        _numUnitToRemoved = new Dictionary<UnitModel, int>();
    }

    public override void updateBot()
    {
        base.updateBot();

        TID tid = _commonModel.getTID();
        switch (tid)
        {
            case TID.TID_BUILDING_SUPPORT_ARMY:
                // Subscribes on each updateBot call for a support camp; hide unsubscribes.
                Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys().OnUnitChange += changeInSupportArmy;
                updateBotSupportCamp();
                break;
            default:
                _list.gameObject.SetActive(false);
                break;
        }
    }

    private void updateBotSupportCamp()
    {
        // Rebuilding leaves removing mode, so the counts shown afterwards are live counts.
        _removing = false;

        Dictionary<string, UnitProfiles.UnitP> units = new Dictionary<string, UnitProfiles.UnitP>();

        UnitProfiles.UnitP unitP;
        List<Unit> supportSquads = new List<Unit>();

        // Squads from every support army building are merged, so the list shows all support units,
        // not only this building's.
        var armyCamps = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_SUPPORT_ARMY);
        foreach (var army in armyCamps)
        {
            supportSquads.AddRange((army as SupportArmy).getSquad());

        }
        
        // The description shows only when no support unit exists anywhere.
        if (supportSquads.Count > 0)
        {
            _description.gameObject.SetActive(false);
        }
        else
        {
            _description.gameObject.SetActive(true);
        }
        // Counts units per key; two units of one TID at level 1 and one at level 2 give two
        // entries, with counts 2 and 1.
        for (var i = supportSquads.Count - 1; i >= 0; i--)
        {
            if (units.TryGetValue(supportSquads[i].unitModel.TID.ToString() + supportSquads[i].unitModel.Level, out unitP))
            {
                unitP.count++;
            }
            else
            {
                unitP = new UnitProfiles.UnitP();
                unitP.count = 1;
                unitP.tid = supportSquads[i].unitModel.TID;
                unitP.level = supportSquads[i].unitModel.Level;
                units.Add(unitP.tid.ToString() + unitP.level, unitP);
            }
        }

        string path = "gui/Dialogs/InfoDialog/NewItemAtInfo";
        GUIItemAtInfo model = Resources.Load<GameObject>(path).GetComponent<GUIItemAtInfo>();

        foreach (var u in units)
        {
            GUIItemAtInfo item;
            GUIItemAtInfo itemGO;
            // Existing rows are updated in place; rows whose key vanished are not removed here,
            // only in the confirmation path or in clearList.
            if (_unitInfos.TryGetValue(u.Key, out itemGO))
            {
                itemGO.updateData(this, u.Value.tid, u.Value.count, u.Value.level);
            }
            else
            { //Instantiate the item
                // New rows are cloned from the prefab at path, parented to the list and reset to
                // unit scale.
                item = GameObject.Instantiate(model.gameObject).GetComponent<GUIItemAtInfo>();
                item.transform.SetParent(_list.transform);
                item.transform.localScale = Vector3.one;
                item.name = u.Value.tid.ToString();
                item.updateData(this, u.Value.tid, u.Value.count, u.Value.level);
                item.setTextColor(_defaultAmountColor);

                _unitInfos.Add(u.Key, item);
            }
        }

        // Reposition and resize run after all rows exist, so the scroll area fits them.
        _list.Reposition();
        _list.resize();
    }

    public void changeInSupportArmy(int currentPoblation, int maxPoblation)
    {
        // Ignored while removing, so a refresh cannot restore the counts that removeUnit lowered.
        if (!_removing)
        {
            updateBotSupportCamp();
        }
    }

    public void removeUnit(TID tid, int level)
    {
        var unitModel = BaseModel<UnitModel>.getByTID(tid, level);

        // The first mark enters removing mode, which shows the panel and resets
        // _totalUnitToRemoved.
        if(!_removing)
        {
            enableRemoveButtons(true);
        }

        // The row for this key must exist or the indexer throws; a row already at 0 is not marked
        // again, though the text below still refreshes.
        if (_unitInfos[tid.ToString() + level].getAmount() > 0)
        {
            if (_numUnitToRemoved.ContainsKey(unitModel))
            {
                _numUnitToRemoved[unitModel]++;
            }
            else
            {
                _numUnitToRemoved.Add(unitModel, 1);
            }

            _unitInfos[tid.ToString() + level].modifyAmount(-1);
            _totalUnitToRemoved += unitModel.HousingSpace;

            _unitInfos[tid.ToString() + level].setTextColor(_colorRemoving);
        }

       
        var currentPob = Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys().getHousingSpaceAllUnits();
        var maxPob = Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys().getMaxHousingSpace();
        // The text shows the housing left after removal against the maximum; 20 used, 30 max and
        // one marked unit with HousingSpace 5 give 15 and 30.
        var current = new KeyValuePair<string, string>("<current>", (currentPob - _totalUnitToRemoved).ToString());
        var count = new KeyValuePair<string, string>("<count>", maxPob.ToString());
        _removeTroopText.text = TextModel.findByNameAndReplaceLbs(TID.TID_BUILDING_ARMY_CAMP_INFO_REMOVE_TROOPS, new[] { current, count });
    }

    public void enableRemoveButtons(bool enable)
    {
        _removeObject.SetActive(enable);
        _removing = enable;
        // Leaving removing mode adds every marked count back to its row and restores the default
        // colour before the marks are cleared.
        if (!enable)
        {
            foreach (KeyValuePair<UnitModel, int> val in _numUnitToRemoved)
            {
                _unitInfos[val.Key.TID.ToString() + val.Key.Level].modifyAmount(val.Value);
                _unitInfos[val.Key.TID.ToString() + val.Key.Level].setTextColor(_defaultAmountColor);
            }

            _numUnitToRemoved.Clear();
        }
        else
        {
            // The running total resets only on entering removing mode.
            _totalUnitToRemoved = 0;
        }
    }

    public void clickInOkayButton()
    {
        //Warning the user 
        GUIConfirmationDialogInfo confirmation = new GUIConfirmationDialogInfo();
        // Nothing is removed until the confirmation dialog's accept callback runs; its cancel
        // callback gives the marks back.
        confirmation.oneButton = false;
        confirmation.headerText = TID.TID_BUILDING_ARMY_CAMP_INFO_REMOVE_TROOPS_CONFIR_HEADER;
        confirmation.mainText = TID.TID_BUILDING_ARMY_CAMP_INFO_REMOVE_TROOPS_CONFIR_TEXT;
        confirmation.acceptMethod = clickInOkayButtonInConfirmationDialog;
        confirmation.cancelMethod = clickInCancelButton;

        Singleton<BothGUIManager>.Instance.showConfirmationDialog(confirmation);
    }

    public void clickInOkayButtonInConfirmationDialog()
    {
        SupportSys supportSys = Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys();
        // Kick out units
        JSONArray jsonSquad = new JSONArray();
        JSONNode squadObject;
        Dictionary<string, JSONNode> unitsHasBeenAdded;
        JSONArray units;
        JSONNode unitInfo;

        // Copies the marks because the loop below consumes _numUnitToRemoved, while the cleanup
        // afterwards still needs every marked model.
        Dictionary<UnitModel, int> numUnitToRemoved = new Dictionary<UnitModel, int>();
        foreach(var numUnit in _numUnitToRemoved)
        {
            numUnitToRemoved.Add(numUnit.Key, numUnit.Value);
        }

        bool havingSomeUnitFromThisCamp = false;

        var armyCamps = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_SUPPORT_ARMY);
        foreach (var army in armyCamps)
        {
            SupportArmy supportArmy = army as SupportArmy;
            var squadList = supportArmy.getSquad();

            // One JSON object per camp: i holds the building ID, and u holds entries with t from
            // ToStringAsInt, l the level and c the count.
            squadObject = JSONNode.Parse("{}");
            squadObject["i"] = supportArmy.getID().ToString();

            units = new JSONArray();

            squadObject["u"] = units;

            unitsHasBeenAdded = new Dictionary<string, JSONNode>();
            havingSomeUnitFromThisCamp = false;
            //Take out units from this building that player want to take out
            for (var i = squadList.Count - 1; i >= 0; i--)
            {
                var unitModel = squadList[i].unitModel;
                // A model's mark is dropped once it reaches 0, so later units of that model in
                // this or later camps stay; 3 marked, with 2 in the first camp and 2 in the
                // second, sends c 2 and then c 1.
                if (_numUnitToRemoved.ContainsKey(unitModel))
                {
                    var tid = unitModel.TID;
                    var level = unitModel.Level;

                    havingSomeUnitFromThisCamp = true;

                    if (unitsHasBeenAdded.TryGetValue(tid.ToString() + level, out unitInfo))
                    {
                        unitInfo["c"].AsInt++;
                    }
                    else
                    {
                        unitInfo = JSONNode.Parse("{}").AsObject;
                        unitInfo["t"] = tid.ToStringAsInt();
                        unitInfo["l"].AsInt = level;
                        unitInfo["c"].AsInt = 1;
                        units.Add(unitInfo);

                        unitsHasBeenAdded.Add(tid.ToString() + level, unitInfo);
                    }

                    //Sync with Client
                    supportSys.removeAnyUnits(tid, level, 1);

                    // Each unit leaves the support system one at a time, and its mark shrinks by
                    // one; any OnUnitChange raised meanwhile is ignored because _removing is still
                    // true.
                    int newNumUnit = _numUnitToRemoved[unitModel] - 1;
                    if (newNumUnit <= 0)
                    {
                        _numUnitToRemoved.Remove(unitModel);
                    }
                    else
                    {
                        _numUnitToRemoved[unitModel] = newNumUnit;
                    }
                }
            }

            // Only camps that lost units go into the command, and the command is sent only if at
            // least one camp did.
            if (havingSomeUnitFromThisCamp)
            {
                //Tell the client to update the info
                jsonSquad.Add(squadObject);
            }
        }

        if (jsonSquad.Count > 0)
        {
            Client.sendCmd(CMD.KickOutSupportUnits, supportSys, jsonSquad.ToString());
        }

        //Show a message to user
        string commandString = TextModel.findByNameAndReplaceLbs(TID.TID_BUILDING_ARMY_CAMP_REMOVED_TROOPS);
        Singleton<BothGUIManager>.Instance.showMessage(commandString, Color.white);

        // Leaves removing mode directly, without enableRemoveButtons, so the marked counts are not
        // added back to the rows.
        _removing = false;
        _removeObject.SetActive(false);

        bool removedSomeBecauseNoAmountSoUpdate = false;
        foreach (KeyValuePair<UnitModel, int> val in numUnitToRemoved)
        {
            _unitInfos[val.Key.TID.ToString() + val.Key.Level].setTextColor(_defaultAmountColor);
            if (_unitInfos[val.Key.TID.ToString() + val.Key.Level].getAmount() <= 0)
            {
                removedSomeBecauseNoAmountSoUpdate = true;
                //Remove Unit Info that has no amount
                _unitInfos[val.Key.TID.ToString() + val.Key.Level].transform.SetParent(null);
                // Destroy is deferred to the end of the frame, so the row is unparented just
                // above; otherwise the rebuild below would still see it under the list.
                Destroy(_unitInfos[val.Key.TID.ToString() + val.Key.Level].gameObject);
                _unitInfos.Remove(val.Key.TID.ToString() + val.Key.Level);
            }
        }

        //Update unit camp in case of removing unit has no amount
        if (removedSomeBecauseNoAmountSoUpdate)
        {
            // The rebuild repositions the list without the destroyed rows.
            updateBotSupportCamp();
        }

        _numUnitToRemoved.Clear();
        numUnitToRemoved.Clear();
    }

    public void clickInCancelButton()
    {
        enableRemoveButtons(false);
    }

    public override void hide()
    {
        // Unsubscribes before the rows are destroyed, so no later event refreshes the hidden
        // dialog.
        Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys().OnUnitChange -= changeInSupportArmy;
        clearList();
        base.hide();
    }

    private void clearList()
    {
        // Destroys every list child, and the maps are cleared so the next opening instantiates
        // fresh rows.
        foreach (Transform i in _list.transform)
        {
            Destroy(i.gameObject);
        }

        _numUnitToRemoved.Clear();
        _unitInfos.Clear();
        _removing = false;
        _removeObject.SetActive(false);
    }
}
