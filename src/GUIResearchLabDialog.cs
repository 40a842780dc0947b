/*
 * Lists everything the research lab can research and shows the research in progress. Awake builds
 * one element per entry: attack units first, then defense units, spells and misc researches.
 * updateData refreshes every element and the production panel from a ResearchLab, and listens for
 * research starts while the dialog is open. Clicking an element opens the upgrade data dialog
 * unless the item is at max level, and canResearch later checks the state saved by that click.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUIResearchLabDialog : GUIBuildingDialog
{
    public GUIResearchLabDialogElemnt _prefabElemnt;
    public List<GUIResearchLabDialogElemnt> _allElements;
    private UIList _list;
    private GUIResearchLabProduction _production;
    private GameObject _noProduction;
    private GUIResearchLabItemInfoDialog _itemInfoDialog;
    private ICommonModel _model;
    private ResearchLab _researchLab;
    private EResource _res;
    private int _remainignCost;
    private int _gemsToResearch;

    private bool _researching;
    private bool _enoughtLabLevel;

    private List<UnitModel> _defenseUnit;

    protected override void Awake()
    {
        base.Awake();
        _allElements = new List<GUIResearchLabDialogElemnt>();
        _list = transform.Find("Dialog/Content/Bot/Scroll/List").GetComponent<UIList>();
        _production = transform.Find("Dialog/Content/Top/Production").GetComponent<GUIResearchLabProduction>();
        _noProduction = transform.Find("Dialog/Content/Top/NoProduction").gameObject;

		// Elements are created once here, so the list stays fixed for the dialog's lifetime.
		generateItems();
    }     

    void generateItems()
    {
        generateUnits();
        generateDefenseUnits();
        generateSpells();
        generateMisc();
        // The list is laid out only after all elements have been added.
        _list.Reposition(true);
        _list.resize(0, 0);
    }

    public void generateUnits()
    {
        // Defense units are held back here so they appear after every attack unit.
        _defenseUnit = new List<UnitModel>();

        foreach (UnitModel element in BaseModel<UnitModel>.getAllExcelRowsFirstLevel())
        {
            UnitModel model = element;

            if (model.showInResearchLab())
            {
                if (model.UnitType != null)
                {
                    // Only the exact strings "Attack" and "Defense" are matched, and any other
                    // type is logged and left out.
                    if (model.UnitType.CompareTo("Attack") == 0)
                    {
                        generateElement(model);
                    }
                    else if (model.UnitType.CompareTo("Defense") == 0)
                    {
                        _defenseUnit.Add(model);
                    }
                    else
                    {
                        Debug.Log(model.TID + " is category " + model.UnitType + " not found, we only chek if Attack or Defense");
                    }
                }
                else
                {
                    Debug.Log(element.TID + " doesnt have unit type in character excel");
                }
            }
        }
    }

    public void generateDefenseUnits()
    {
        foreach(UnitModel model in _defenseUnit)
        {
            generateElement(model);
        }        
    }

    public void generateSpells()
    {
        foreach (SpellModel element in BaseModel<SpellModel>.getAllExcelRowsFirstLevel())
        {
            SpellModel model = element;

            if (model.ShowInResearchLab)
            {
                generateElement(model);
            }
        }
    }

    public void generateMisc()
    {
        foreach (ResearchesMiscModel element in BaseModel<ResearchesMiscModel>.getAllExcelRowsFirstLevel())
        {
            generateElement(element);
        }
    }

    /// <summary>
    /// Instantiates the prefab under the list, resets its scale to one after reparenting, and
    /// records it for updateData.
    /// </summary>
    GUIResearchLabDialogElemnt generateElement(ICommonModel model)
    {
        GUIResearchLabDialogElemnt element = Instantiate(_prefabElemnt);
        element.transform.SetParent(_list.transform);
        element.transform.localScale = Vector3.one;
        element.init(this, model);
        _allElements.Add(element);
		return element;
    }    
        
    public override void updateData(BattleMapGameEntity entity)
    {        
        _researchLab = (ResearchLab)entity;
        _researching = _researchLab.isResearchingOn();
        // Removing the handler before adding it keeps a single handler even when updateData runs
        // repeatedly, as it does from onResearchStart.
        _researchLab.OnResearchStart -= onResearchStart;
        _researchLab.OnResearchStart += onResearchStart;
        // TID_NONE is passed when the lab is idle, so no element matches a current research.
        TID element = TID.TID_NONE;


        if (_researching)
        {
            element = _researchLab.getElementResearching().getTID();
        }        

        for (int i = 0; i < _allElements.Count; i++)
        {
            _allElements[i].updateData(_researchLab, _researching, element);            
        }

        if (_researching)
        {
            _noProduction.SetActive(false);
            _production.gameObject.SetActive(true);
            int timePlanID = _researchLab.getTimePlanningID();
            // The production panel gets the running item and the time planner found by the lab's
            // planning ID.
            TimePlanner timePlanner = SingletonEntity<GlobalTimePlanner>.Instance.findTimePlanner(timePlanID);
            _production.init(this, _researchLab.getElementResearching());
            _production.updateData(timePlanner);
        }
        else
        {
            _noProduction.SetActive(true);
            _production.gameObject.SetActive(false);
        }
    }

    public override void hide()
    {
        base.hide();
        // Unsubscribes so the lab stops calling into a hidden dialog.
        _researchLab.OnResearchStart -= onResearchStart;
    }

    void onResearchStart(TID tid, TimePlanner time )
    {
        updateData(_researchLab);
    }

	public void clickInElement(ICommonModel model)
	{
        _model = model;

        // Saved for canResearch; for example, a required level of 4 on a level 3 lab fails.
        _enoughtLabLevel = _model.getResearchLevelReq() <= _researchLab.buildingModel.Level;

		//Check if is max
		int maxLevel = _model.getLastLevel().getLevel();
		// For example, a last level of 5 with model level 5 counts as max, and the click only
		// shows a red message.
		bool isMax = maxLevel <= _model.getLevel();
		
		if (isMax)
		{
            string text = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_RESEARCH_LAB_MESSAGE_MAX_LEVEL);

            Singleton<BothGUIManager>.Instance.showMessage(text, Color.red);
            
            return;
		}
		
		_GUIManager.openDialog(GUIManager.Dialogs.UpgradeDataDialog, _model);
	}

    public void clickInFinishNow(int gemsSpended)
    {
        // Finishes the research at once with the given gems, then redraws from the lab's new
        // state.
        _researchLab.finishResearch(true, gemsSpended);

        updateData(_researchLab);
    }

    public bool canResearch()
    {
        // This depends on _researching from the last updateData, and on _enoughtLabLevel and
        // _model from the last clickInElement, so both must have run first.
        if (_researching)
        {
            string text = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_RESEARCH_LAB_MESSAGE_ALREADY_RESEARCHING);

            Singleton<BothGUIManager>.Instance.showMessage(text, Color.red);

            return false;
        }
        
        if (!_enoughtLabLevel)
        {
            int levelNeeded = _model.getResearchLevelReq();
            
            KeyValuePair<string, string> levelText = new KeyValuePair<string, string>("<level>", levelNeeded.ToString());
            
            string text = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_RESEARCH_LAB_CANNOT_RESEARCH_NO_LEVEL, levelText);

            Singleton<BothGUIManager>.Instance.showMessage(text, Color.red);

            return false;
        }

        return true;
    }

}
