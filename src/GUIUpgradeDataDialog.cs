/*
 * Drives an upgrade dialog for the model held in _commonModel. It shows the target level's header,
 * image, upgrade time, one or two resource costs and experience reward. For four building kinds it
 * also fills a scrolling list of items the next level unlocks. updateData marks the dialog as an
 * upgrade and resets footer visibility before the base refresh. updateUpgradeButton builds block
 * state in _buttonBlock and _noLevel, and clickInUpgradeButton later reads it to choose between a
 * warning, a building upgrade or a research start. Research purchases loop through
 * checkForResearch, a gem confirmation dialog and back into checkForResearch until both costs are
 * covered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GarnoVik.Game;

public class GUIUpgradeDataDialog : GUIInfoDataDialog
{
	/// <summary>
	/// Tinted grey by blockLevel and white otherwise. This is the button's own Image, separate from
	/// the two resource icons.
	/// </summary>
	private UnityEngine.UI.Image _imageUpgradeButton;

	private TMPro.TextMeshProUGUI _costUpgradeButton;
	private UnityEngine.UI.Image _imageUpgradeButtonResource;

	private TMPro.TextMeshProUGUI _costUpgradeButton2;
	private UnityEngine.UI.Image _imageUpgradeButtonResource2;

	private TMPro.TextMeshProUGUI _timeTextToUpgrade;
	/// <summary>
	/// Reset to false at the start of updateUpgradeButton, then OR-ed with every block flag, so it
	/// ends true if any cost or level check failed in that refresh.
	/// </summary>
	private bool _buttonBlock = false;

	/// <summary>
	/// Set true only when correctLevel fails. clickInUpgradeButton shows the level warning only
	/// when this and _buttonBlock are both true, so a resource shortfall alone still lets the click
	/// through.
	/// </summary>
	private bool _noLevel = false;

	//Footer
	private TMPro.TextMeshProUGUI _expAmount;

	private Transform _unlockElements;

	/// <summary>
	/// True when the model being upgraded is the research lab building itself; refreshed in
	/// updateData. It differs from isFromResearchLab, which tests whether the model is a research
	/// item.
	/// </summary>
	private bool _isResearchLab = false;
	private GameObject _footer;
	private TMPro.TextMeshProUGUI _footerText;

	/// <summary>
	/// These three fields carry the shortfall being bought from checkForResearch to the
	/// confirmation dialog callbacks, which take no arguments.
	/// </summary>
	private int _gemsToResearch;
	private int _lastCost;
	private EResource _lastResource;

	/// <summary>
	/// Caches children by fixed hierarchy paths after base.Awake. If a child is renamed in the
	/// prefab, Find returns null and the GetComponent call on it throws here.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		_imageUpgradeButton = transform.Find("Dialog/Footer/Button").GetComponent<UnityEngine.UI.Image>();
		_costUpgradeButton = transform.Find("Dialog/Footer/Button/Resources01/Text").GetComponent<TMPro.TextMeshProUGUI>();
		_imageUpgradeButtonResource = transform.Find("Dialog/Footer/Button/Resources01/Image").GetComponent<UnityEngine.UI.Image>();
		_costUpgradeButton2 = transform.Find("Dialog/Footer/Button/Resources02/Text").GetComponent<TMPro.TextMeshProUGUI>();
		_imageUpgradeButtonResource2 = transform.Find("Dialog/Footer/Button/Resources02/Image").GetComponent<UnityEngine.UI.Image>();
		_timeTextToUpgrade = transform.Find("Dialog/Footer/TimeText").GetComponent<TMPro.TextMeshProUGUI>();
		_expAmount = transform.Find("Dialog/Footer/Experience/ExpAmount").GetComponent<TMPro.TextMeshProUGUI>();
		_unlockElements = transform.Find("Dialog/Content/Bot/UnlocksElements");
		_footerText = transform.Find ("Dialog/FooterText").GetComponent<TMPro.TextMeshProUGUI>();
		_footer = transform.Find("Dialog/Footer").gameObject;
    }

	public override void updateHeaderText()
	{
		// The header shows the target level, current plus one. For example, a level 3 model
		// replaces "<level>" with 4.
		var db = new KeyValuePair<string, string>("<level>", (_commonModel.getLevel() + 1).ToString());
		var text = TextModel.findByNameAndReplaceLbs(TID.TID_UPGRADE_DIALOG_HEADER, db);
		transform.Find("Dialog/Header/Text/Text").GetComponent<TMPro.TextMeshProUGUI>().text = text;
	}

    /// <summary>
    /// The footer is shown and the footer text hidden on every refresh because checkTownHallLevel
    /// may have swapped them on an earlier opening. Both flags are set before base.updateData runs,
    /// so they hold this model's values during that refresh.
    /// </summary>
    public override void updateData()
	{
		_isUpgrade = true;
		_isResearchLab = (_commonModel.getTID() == TID.TID_BUILDING_RESEARCH_LAB);
		if (!_footer.activeSelf) 
		{
			_footer.SetActive (true);
		}
		if (_footerText.gameObject.activeSelf) 
		{
			_footerText.gameObject.SetActive (false);
		}
		base.updateData();
    }

    public override void updateLeftTop()
	{
		// The picture comes from the next-level model, so the dialog shows what the building
		// becomes rather than what it is.
		Sprite img = _commonModel.getNextLevel().getUIBigSprite();
		_image.sprite = img;
		setImageSize();
		checkIfStorageImage();
	}

	public override void updateBot()
	{
		// Clears the description, then rebuilds the button state and the unlock list for the
		// current TID.
		_description.text = string.Empty;
		updateUpgradeButton();
		updateDataByBuilding(_commonModel.getTID());
	}

    public override void hide()
	{
		// Unlock entries are destroyed on hide so that the next opening does not append to old
		// entries.
		clear();
		base.hide();
	}

	private void clear()
	{
		UIList lista = _unlockElements.Find("Scroll/List").GetComponent<UIList>();
		// Destroy takes effect at the end of the frame, so every child is still enumerated during
		// this loop.
		foreach(Transform tr in lista.transform)
		{
			Destroy(tr.gameObject);
		}
	}

	private void updateDataByBuilding(TID tid)
	{
		// Only the town hall, barrack, defense army and spell house list unlocks, and their unlock
		// methods activate the panel again. Any other TID hides the panel.
		switch (tid)
		{
			case TID.TID_BUILDING_TOWN_HALL:
			updateDataTownHall();
			break;
			case TID.TID_BUILDING_BARRACK:
			updateDataBarrack();
			break;
			case TID.TID_BUILDING_DEFENSE_ARMY:
			updateDataDefenseArmy();
			break;
			case TID.TID_BUILDING_SPELL_HOUSE:
			updateDataSpellHouse();
			break;
			default:
			_unlockElements.gameObject.SetActive(false);
				break;
		}
	}

	private void updateDataDefenseArmy()
	{
		newUnitUnlockedInDefArmy();
		reorderList();
	}

	private void updateDataBarrack()
	{
		newUnitUnlocked();
		reorderList();
	}

	private void updateDataSpellHouse()
	{
		newSpellUnlocked();
		reorderList();
	}

	private void updateDataTownHall()
	{
		// Buildings and traps go into the same list, traps after buildings. The footer may then be
		// replaced by a level requirement message.
		newBuildingUnlocked();
		newTrapUnlocked();
		reorderList();
		checkTownHallLevel();
	}

    private void checkTownHallLevel()
	{
		// Looks up the TownHallLevelModel row named by the target level (e.g. "5" when upgrading
		// from level 4) and compares its LevelReq with the player's level. When the player is
		// below it, the cost footer is hidden and a requirement message takes its place. When show
		// is true nothing changes here; updateData already restored the footer.
		var level = BaseModel<TownHallLevelModel>.FindByName((_commonModel.getLevel()+1).ToString()).LevelReq;
		bool show = level <= Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerLevel();
		if(!show)
		{
			_footer.SetActive (false);
			_footerText.gameObject.SetActive (true);

			var db = new KeyValuePair<string, string>("<level>", (level).ToString());
			_footerText.text = TextModel.findByNameAndReplaceLbs(TID.TID_UPGRADE_TOWN_HALL_LEVEL_REQUIRED, db);

		}
	}

	/// <summary>
	/// Lists building types whose allowed count rises at the next town hall level. Consecutive rows
	/// that share a TID are handled once through oldTID. The town hall itself and any TID whose
	/// lowercase name contains "pve" are skipped.
	/// </summary>
	private void newBuildingUnlocked()
	{
      	_unlockElements.gameObject.SetActive(true);
		UIList list = _unlockElements.Find("Scroll/List").GetComponent<UIList>();
		string prefabPath = "gui/Dialogs/UpgradeDialog/NewItemAtUpgrade";
		GUINewItemAtUpgrade prefabItem = Resources.Load<GameObject>(prefabPath).GetComponent<GUINewItemAtUpgrade>();
		GUINewItemAtUpgrade playerItens;
		// The level comes from BuildingManager's main base, not from _commonModel.
		int lvlTownHall = Singleton<BuildingManager>.Instance.getMainBaseLevel();
		int amount;
		TID oldTID = TID.TID_NONE;
		Requirements req = Singleton<Requirements>.Instance;
		ICommonModel model = null;
		foreach (BuildingModel bd in BaseModel<BuildingModel>.getAllExcelRowsFirstLevel())
		{
			model = bd;
			if(oldTID == model.getTID())
			{
				continue;
			}
			oldTID = model.getTID();
			if(oldTID == TID.TID_BUILDING_TOWN_HALL || oldTID.ToString().ToLower().Contains(""+"pve"))
			{
				continue;
			}
			// Worked example: a type allowing 2 at the current town hall level and 3 at the next
			// gives amount 1, so one entry shows 1. A difference of zero or below adds nothing.
			amount = req.getMaxAmountOfBuildingByTownHallLevel(bd, lvlTownHall+1);
			amount -= req.getMaxAmountOfBuildingByTownHallLevel(bd, lvlTownHall);
			if(amount > 0)
			{
				playerItens = Instantiate(prefabItem.gameObject).GetComponent<GUINewItemAtUpgrade>();
				// SetParent keeps the world transform by default, which can change the local
				// scale, so the scale is reset to one after parenting.
				playerItens.transform.SetParent(list.transform);
				playerItens.transform.localScale = Vector3.one;
				playerItens.name = bd.getName();
				playerItens.updateData(model, amount);
			}
		}
		reorderList();
	}

	/// <summary>
	/// Same procedure as newBuildingUnlocked, run over trap rows with the same allowance lookup and
	/// the same list, so trap entries follow the building entries.
	/// </summary>
	private void newTrapUnlocked()
	{
      	_unlockElements.gameObject.SetActive(true);
		UIList list = _unlockElements.Find("Scroll/List").GetComponent<UIList>();
		string prefabPath = "gui/Dialogs/UpgradeDialog/NewItemAtUpgrade";
		GUINewItemAtUpgrade prefabItem = Resources.Load<GameObject>(prefabPath).GetComponent<GUINewItemAtUpgrade>();
		GUINewItemAtUpgrade playerItens;
		int lvlTownHall = Singleton<BuildingManager>.Instance.getMainBaseLevel();
		int amount;
		TID oldTID = TID.TID_NONE;
		Requirements req = Singleton<Requirements>.Instance;
		ICommonModel model = null;
		foreach (TrapModel bd in BaseModel<TrapModel>.getAllExcelRowsFirstLevel())
		{
			model = bd;
			if(oldTID == model.getTID())
			{
				continue;
			}
			oldTID = model.getTID();
			if(oldTID == TID.TID_BUILDING_TOWN_HALL || oldTID.ToString().ToLower().Contains(""+"pve"))
			{
				continue;
			}
			amount = req.getMaxAmountOfBuildingByTownHallLevel(bd, lvlTownHall+1);
			amount -= req.getMaxAmountOfBuildingByTownHallLevel(bd, lvlTownHall);
			if(amount > 0)
			{
				playerItens = Instantiate(prefabItem.gameObject).GetComponent<GUINewItemAtUpgrade>();
				playerItens.transform.SetParent(list.transform);
				playerItens.transform.localScale = Vector3.one;
				playerItens.name = bd.getName();
				playerItens.updateData(model, amount);
			}
		}
		reorderList();
	}

	/// <summary>
	/// A spell counts as new when canBuildSpell is false at the house's current level and true at
	/// the next. For example, with the house at level 2, a spell first buildable at 3 is listed and
	/// one buildable at 2 is not. Entries pass 0 as the amount. The list is laid out afterwards by
	/// updateDataSpellHouse.
	/// </summary>
	private void newSpellUnlocked()
	{
      	_unlockElements.gameObject.SetActive(true);
		UIList list = _unlockElements.Find("Scroll/List").GetComponent<UIList>();
		string prefabPath = "gui/Dialogs/UpgradeDialog/NewItemAtUpgrade";
		GUINewItemAtUpgrade prefabItem = Resources.Load<GameObject>(prefabPath).GetComponent<GUINewItemAtUpgrade>();
		GUINewItemAtUpgrade playerItens;
		int newLvlSpell = _commonModel.getLevel()+1;
		bool leadToNewItem;
		TID buildingTID;
		Requirements req = Singleton<Requirements>.Instance;
		ICommonModel unit = null;
		foreach (SpellModel u in BaseModel<SpellModel>.getAllExcelRowsFirstLevel())
		{
			unit = u;
			buildingTID = unit.getTID();
			leadToNewItem = !req.canBuildSpell(buildingTID, newLvlSpell-1);
			leadToNewItem = leadToNewItem &&  req.canBuildSpell(buildingTID, newLvlSpell);
			if(leadToNewItem)
			{
				playerItens = Instantiate(prefabItem.gameObject).GetComponent<GUINewItemAtUpgrade>();
				playerItens.transform.SetParent(list.transform);
				playerItens.transform.localScale = Vector3.one;
				playerItens.name = u.Name;
				playerItens.updateData(unit, 0);
			}
		}
	}

	/// <summary>
	/// Applies the same before-and-after test to units whose UnitType is "Attack". It calls
	/// canBuildUnit with 1 as the second argument and the barrack's current and next level.
	/// </summary>
	private void newUnitUnlocked()
    {
    	_unlockElements.gameObject.SetActive(true);
		UIList list = _unlockElements.Find("Scroll/List").GetComponent<UIList>();
		string prefabPath = "gui/Dialogs/UpgradeDialog/NewItemAtUpgrade";
		GUINewItemAtUpgrade prefabItem = Resources.Load<GameObject>(prefabPath).GetComponent<GUINewItemAtUpgrade>();
		GUINewItemAtUpgrade playerItens;
		int newLvlUnit = _commonModel.getLevel()+1;
		bool leadToNewItem;
		TID unitType;
		Requirements req = Singleton<Requirements>.Instance;
		ICommonModel unit = null;
		foreach (UnitModel u in BaseModel<UnitModel>.getAllExcelRowsFirstLevel())
		{
			unit = u;
			if( ((UnitModel)unit).UnitType != "Attack")
			{
				continue;
			}

			unitType = u.TID;
			leadToNewItem = !req.canBuildUnit(unitType, 1, newLvlUnit-1);
			leadToNewItem = leadToNewItem &&  req.canBuildUnit(unitType, 1, newLvlUnit);
			if(leadToNewItem)
			{
				playerItens = Instantiate(prefabItem.gameObject).GetComponent<GUINewItemAtUpgrade>();
				playerItens.transform.SetParent(list.transform);
				playerItens.transform.localScale = Vector3.one;
				playerItens.name = u.Name;
				playerItens.updateData(unit, 0);
			}
		}
    }

	/// <summary>
	/// Mirror of newUnitUnlocked, run over units whose UnitType is "Defense".
	/// </summary>
	private void newUnitUnlockedInDefArmy()
    {
    	_unlockElements.gameObject.SetActive(true);
		UIList list = _unlockElements.Find("Scroll/List").GetComponent<UIList>();
		string prefabPath = "gui/Dialogs/UpgradeDialog/NewItemAtUpgrade";
		GUINewItemAtUpgrade prefabItem = Resources.Load<GameObject>(prefabPath).GetComponent<GUINewItemAtUpgrade>();
		GUINewItemAtUpgrade playerItens;
		int newLvlUnit = _commonModel.getLevel()+1;
		bool leadToNewItem;
		TID unitType;
		Requirements req = Singleton<Requirements>.Instance;
		ICommonModel unit;
		foreach (UnitModel u in BaseModel<UnitModel>.getAllExcelRowsFirstLevel())
		{
			unit = u;
			if( ((UnitModel)unit).UnitType != "Defense")
			{
				continue;
			}

			unitType = u.TID;
			leadToNewItem = !req.canBuildUnit(unitType, 1, newLvlUnit-1);
			leadToNewItem = leadToNewItem &&  req.canBuildUnit(unitType, 1, newLvlUnit);
			if(leadToNewItem)
			{
				playerItens = Instantiate(prefabItem.gameObject).GetComponent<GUINewItemAtUpgrade>();
				playerItens.transform.SetParent(list.transform);
				playerItens.transform.localScale = Vector3.one;
				playerItens.name = u.Name;
				playerItens.updateData(unit, 0);
			}
		}
    }

    /// <summary>
    /// Lays out the list, resizes it and moves the scroll to its zero normalized position.
    /// Scrolling is turned off when the list is narrower than the scroll view, so a short list
    /// cannot be dragged. Town hall refreshes call this several times, and each call recomputes
    /// from the current children.
    /// </summary>
    public void reorderList()
    {

		UIList list = _unlockElements.Find("Scroll/List").GetComponent<UIList>();
		list.Reposition(true);
    	list.resize(0, 0);

		UnityEngine.UI.ScrollRect scroll = list.transform.parent.GetComponent<UnityEngine.UI.ScrollRect>();
		scroll.normalizedPosition = Vector2.zero;

		if(list.GetComponent<RectTransform>().sizeDelta.x < scroll.GetComponent<RectTransform>().sizeDelta.x)
		{
			scroll.enabled = false;
		}
		else
		{
			scroll.enabled = true;
		}
    }

    private enum TypeCommonModel
    {
		UNIT,
		BUILDING,
		TRAP,
		SPELL
    };

	//Upgrade Button
	private void updateUpgradeButton()
	{
		// Order matters. Both flags are reset first, the resource checks only recolour cost text
		// and raise _buttonBlock, and the level check alone sets _noLevel.
		int lvl = _commonModel.getLevel()+1;

		float upgradeTimeInSec = 0.0f;

		if(isFromResearchLab(_commonModel))
		{
			upgradeTimeInSec = _commonModel.getTotalUpgradeInSec(lvl);
		}
		else
		{
			upgradeTimeInSec = _commonModel.getTotalUpgradeInSec(lvl);
		}
		_timeTextToUpgrade.text = TimeUtils.getTimeString(upgradeTimeInSec, false);

		Sprite spriteResource = ResourceModel.getResourceIcon(_commonModel.getResourceCost());
		_imageUpgradeButtonResource.sprite = spriteResource;
		_costUpgradeButton.text = string.Empty + _commonModel.getUpgradeCost();
		_buttonBlock = false;
		_noLevel = false;
		if(!correctResource())
		{
			blockResource(true);
			_noLevel = false;
		}
		else
		{
			blockResource(false);
		}

		// The second cost row appears only for a positive second cost. At zero it is hidden and
		// never checked, so it cannot block the button.
		if(_commonModel.getUpgradeCost2() > 0)
		{
			_costUpgradeButton2.gameObject.SetActive(true);
			_imageUpgradeButtonResource2.gameObject.SetActive(true);
			spriteResource = ResourceModel.getResourceIcon(_commonModel.getResourceCost2());
			_imageUpgradeButtonResource2.sprite = spriteResource;

			_costUpgradeButton2.text = string.Empty + _commonModel.getUpgradeCost2();
			if(!correctResource(false))
			{
				blockResource(true, false);
				_noLevel = false;
			}
			else
			{
				blockResource(false, false);
			}
		}
		else
		{
			_costUpgradeButton2.gameObject.SetActive(false);
			_imageUpgradeButtonResource2.gameObject.SetActive(false);
		}

		if(!correctLevel())
		{
			_noLevel = true;
			blockLevel(true);
		}
		else
		{
			blockLevel(false);
		}

		// Research items show their own construction XP; buildings show the next level's.
		string exp = string.Empty;
		if(isFromResearchLab(_commonModel))
		{
			exp = _commonModel.getConstructionXP().ToString();
		}
		else
		{
			exp = _commonModel.getNextLevel().getConstructionXP().ToString();
		}
		_expAmount.text = exp;

		//Lab de Pesquisa pode estar bloqueado por estar pesquisando
		if(_isResearchLab)
		{
			// When the dialog is for the lab building and a research is running, the button is
			// greyed but _noLevel is left as it was. The click therefore reaches the "researching"
			// message instead of the level warning.
			ResearchLab researchLab = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_RESEARCH_LAB)[0] as ResearchLab;
			if(researchLab != null && researchLab.isResearchingOn())
			{
				blockLevel(true);
			}
		}
	}

	/// <summary>
	/// Compares the first cost (default) or the second cost with the player's stock through
	/// Requirements.
	/// </summary>
	private bool correctResource(bool mainResource = true)
	{
		if(mainResource)
		{
			return Singleton<Requirements>.Instance.haveEnoughResource(_commonModel.getResourceCost(), _commonModel.getUpgradeCost());
		}
		return Singleton<Requirements>.Instance.haveEnoughResource(_commonModel.getResourceCost2(), _commonModel.getUpgradeCost2());
	}

	/// <summary>
	/// Only ever raises _buttonBlock, so passing false never clears a failure set by an earlier
	/// check in the same refresh.
	/// </summary>
	private void blockResource(bool block, bool mainResource = true)
	{
		_buttonBlock |= block;
        if (block)
		{
			if(mainResource)
			{
				_costUpgradeButton.color = Color.red;
			}
			else
			{
				_costUpgradeButton2.color = Color.red;
			}
		}
		else
		{
			if(mainResource)
			{
				_costUpgradeButton.color = Color.white;
			}
			else
			{
				_costUpgradeButton2.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Research items are checked as they are against the research lab's level. Buildings are
	/// checked against the town hall using their next-level model.
	/// </summary>
	private bool correctLevel()
	{
		ICommonModel model = null;
		TID parentTID = TID.TID_BUILDING_TOWN_HALL;
		if(isFromResearchLab(this._commonModel))
		{
			parentTID = TID.TID_BUILDING_RESEARCH_LAB;
			model = this._commonModel;
		}
		else
		{
			model = this._commonModel.getNextLevel();
		}

		return Singleton<Requirements>.Instance.haveEnoughBuildingLevel(model, parentTID);
	}

	private void blockLevel(bool block)
	{
		_buttonBlock |= block;
		if(block)
		{
			_imageUpgradeButton.color = Color.grey;
		}
		else
		{
			_imageUpgradeButton.color = Color.white;
		}
	}

	/// <summary>
	/// There are three outcomes. A level shortfall shows a message naming the needed town hall
	/// level: the item's own for research, the next level's for buildings. A running research
	/// blocks a lab upgrade. Otherwise buildings are upgraded through _GUIManager and the dialog
	/// hides, and research items go to checkForResearch.
	/// </summary>
	public void clickInUpgradeButton() 
	{
		if(_buttonBlock && _noLevel)
		{
			int level = 0;
			TID tid = TID.TID_NONE;

			if(isFromResearchLab(this._commonModel))
			{
				tid = TID.TID_TEXT_RESEARCH_LAB_CANNOT_RESEARCH_NO_LEVEL;
				level = this._commonModel.getTHLevel();
			}
			else
			{
				tid = TID.TID_UPGRADE_TOWN_HALL_TO_LEVEL;
				level = this._commonModel.getNextLevel().getTHLevel();
			}

			var db = new KeyValuePair<string, string>("<level>", level.ToString());
			string text = TextModel.findByNameAndReplaceLbs(tid, db);
			Singleton<BothGUIManager>.Instance.showMessage(text, Color.red);
		}
		else
		{
			//Lab de Pesquisa pode estar bloqueado por estar pesquisando
			if(_isResearchLab)
			{
				ResearchLab researchLab = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_RESEARCH_LAB)[0] as ResearchLab;
				if(researchLab != null && researchLab.isResearchingOn())
				{
					Singleton<BothGUIManager>.Instance.showMessage(TID.TID_CANNOT_UPGRADE_RESEARCH_LAB_BECAUSE_RESEARCHING, Color.red);
					return;
				}
			}

			if(!isFromResearchLab(this._commonModel))
			{
				_GUIManager.upgradeBuilding(true);
				hide();
			}
			else
			{
				checkForResearch();
			}
		}
	}

	/// <summary>
	/// Checks the two costs in turn. If the first is short, the missing amount is computed (e.g.
	/// cost 500 with 320 held gives 180), converted to gems, and a purchase dialog opens before
	/// returning. The second cost is checked the same way only once the first is covered. When both
	/// are covered, the research starts.
	/// </summary>
	private void checkForResearch()
	{
		ResearchLab researchLab = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_RESEARCH_LAB)[0] as ResearchLab;
		if(researchLab.isResearchingOn())
		{
			string text = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_RESEARCH_LAB_MESSAGE_ALREADY_RESEARCHING);
			Singleton<BothGUIManager>.Instance.showMessage(text, Color.red);
			return;
		}

		_lastCost = _commonModel.getUpgradeCost();
		_lastResource = _commonModel.getResourceCost();
		if(!Singleton<Requirements>.Instance.haveEnoughResource(_lastResource, _lastCost))
		{
			int missing = _lastCost - Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(_lastResource);
			_gemsToResearch = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().gemsForResource(_lastResource, missing);
			buyResourceForResearch();			
			return;
		}

		_lastCost = _commonModel.getUpgradeCost2();
		_lastResource = _commonModel.getResourceCost2();
		if(!Singleton<Requirements>.Instance.haveEnoughResource(_lastResource, _lastCost))
		{
			int missing = _lastCost - Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(_lastResource);
			_gemsToResearch = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().gemsForResource(_lastResource, missing);
			buyResourceForResearch();	
			return;
		}

		startResearch();
	}

	/// <summary>
	/// One-button confirmation. Its amount is read from getGemsToResearch, and accepting calls
	/// spendGemsAndStartResearch, which uses the cost and resource saved in the fields.
	/// </summary>
	private void buyResourceForResearch()
	{
		GUIConfirmationDialogInfo info = new GUIConfirmationDialogInfo();
		info.oneButton = true;
		info.headerText = TID.TID_BUY_MISSING_RESOURCE_HEADER;
		info.headerParameters.Add( new KeyValuePair<string, string>( "<resource>", _lastResource.ToString() ));
		info.mainText = TID.TID_BUY_MISSING_RESOURCE;
		info.mainTextParameters.Add( new KeyValuePair<string, string>( "<resource>", _lastResource.ToString() ));
		info.acceptMethod = this.spendGemsAndStartResearch;
		info.buttonAmountMethod = this.getGemsToResearch;
		Singleton<BothGUIManager>.Instance.showConfirmationDialog(info);
	}

	private void spendGemsAndStartResearch()
	{
		// First requires that storage can hold _lastCost, otherwise a max-storage message shows.
		// If the gems are spent, the shortfall (cost minus current stock, e.g. 500 − 320 = 180)
		// goes to modifyCurrentValue and is sent with CMD.BuyResources as the resource's TID
		// number and amount. The button is then refreshed and checkForResearch runs again to cover
		// the second cost or start. If spending fails, this dialog and the research lab dialog
		// both close.
		if(Singleton<Requirements>.Instance.haveEnoughResourceMaximum(_lastResource, _lastCost))
		{
			if(Singleton<GUIManager>.Instance.spendGems(_gemsToResearch))
			{
				int with = _lastCost - Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(_lastResource);
				Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(_lastResource, with);
				Client.sendCmd(CMD.BuyResources, 
	    		this,
	    		new string[] { ResourceManager.EResourceToTID(_lastResource).ToStringAsInt(), with.ToString() });
				updateBot();
				checkForResearch();
			}
			else
			{
				hide();
				Singleton<GUIManager>.Instance.getGUIElementyByName(GUIManager.Dialogs.ResearchLabDialog).hide();
			}
		}
		else
		{
			string text = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_UPGRADE_MAX_STORAGE);
			Singleton<BothGUIManager>.Instance.showMessage(text, Color.red);
		}
    }

    private int getGemsToResearch()
	{
    	return this._gemsToResearch;
    }
    
    /// <summary>
    /// Hands the model to the first research lab returned for the map, then closes the dialog.
    /// </summary>
    private void startResearch()
    {
		ResearchLab researchLab = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_RESEARCH_LAB)[0] as ResearchLab;
		researchLab.startResearch(this._commonModel);
		hide();
	}

	/// <summary>
	/// Research items are recognized by a TID type of unit, spell or misc research. Any other model
	/// is handled as a building upgrade.
	/// </summary>
	private bool isFromResearchLab(ICommonModel model)
	{
		//Verifica se o tipo do objeto de pesquisa é valido
		return (model.getTIDType() == TID.TID_RESEARCH_TYPE_UNIT || model.getTIDType() == TID.TID_RESEARCH_TYPE_SPELL || model.getTIDType() == TID.TID_RESEARCH_TYPE_MISC);
	}
}
