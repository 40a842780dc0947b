/*
 * Walks the player through building an archer tower. startBuildTower arms nine step flags. Each
 * Update finds the shop dialogs and the archer tower and derives shop and construction state from
 * them. It then picks the first step, in a fixed priority order, whose flag and conditions hold,
 * and checkEvents runs the old step's finish handler and the new step's start handler when the
 * step changes. Start handlers aim a screen or world arrow at the next control and restrict the
 * shop; finishing step 31 or 32 restores the shop and reports completion to the TutorialDirector.
 * Update also hides the tutorial text while a popup is open.
 */
using UnityEngine;
using System.Collections.Generic;
using GarnoVik;

public class TutorialVillageBuildTower : MonoBehaviour
{
	public enum Events
	{
		NONE,
		EVENT24,
		EVENT25,
		EVENT26,
		EVENT27,
		EVENT28,
		EVENT29,
		EVENT30,
        EVENT31,
        EVENT32
	}

	TutorialDirector _tutDir;

	[Header("battle info")]
	public Vector3 _arrowWorldOffset;
	public Vector3 _arrowScreenOffset;

	bool _event24;
	bool _event25;
	bool _event26;
	bool _event27;
	bool _event28;
	bool _event29;
	bool _event30;
    bool _event31;
    bool _event32;

	/// <summary>
	/// Offsets used to place and move the arrow for each target. Outside step 25, a movement offset
	/// whose x and y are both zero is skipped, leaving the previous movement in place.
	/// </summary>
	[Header("shop button")]
	public Vector3 _arrowShopButtonPosOffset;
	public Vector3 _arrowShopButtonMovOffset;

	[Header("Defense button")]
	public Vector3 _arrowDefenseButtonPosOffset;
	public Vector3 _arrowDefenseButtonMovOffset;

	[Header("Tower button")]
	public Vector3 _arrowTowerButtonPosOffset;
	public Vector3 _arrowTowerButtonMovOffset;

	[Header("Confirm button")]
	public Vector3 _arrowConfirmButtonPosOffset;
	public Vector3 _arrowConfirmButtonMovOffset;

	[Header("archer tower building")]
	public Vector3 _arrowArcherBuildingPosOffset;
	public Vector3 _arrowArcherBuildingMovOffset;

	[Header("Finish Now button")]
	public Vector3 _arrowFinishNowButtonPosOffset;
	public Vector3 _arrowFinishNowButtonMovOffset;

	public Events _lastEvent;
	public Events _currentEvent;

	List<GameObject> _objectsToEnable;

	GUIShop _shopDialog;
	GUIShopDialog _shopDefenseDialog;

	DefenseBuilding _archerTower;

	UnityEngine.UI.Button _shopCategoryArmy;
	UnityEngine.UI.Button _shopCategoryResource;
	UnityEngine.UI.Button _shopCategoryTreasure;
	UnityEngine.UI.Button _shopCategoryShield;

	UnityEngine.UI.ScrollRect _shopScroll;

	/// <summary>
	/// Records that Update hid the text for a popup, so hiding and restoring each run once per
	/// popup rather than every frame.
	/// </summary>
	bool _hideForPopUp;
	bool _clickable = true;

	public void init()
	{
		_tutDir = GetComponent<TutorialDirector>();
	}

	private void onBattleMapSceneWasLoaded()
	{
	}

	public void startBuildTower()
	{
		enabled = true;
		_event24 = true;
		_event25 = true;
		_event26 = true;
		_event27 = true;
		_event28 = true;
		_event29 = true;
		_event30 = true;
        _event31 = true;
        _event32 = true;
	}

	void Update()
	{
		if(!enabled)
			return;

		// Check buildings and called Gui
		bool shopVisible = false;
		bool shopDefenseVisible = false;
		bool isCreating = false;
		bool isPreCreating = false;
		bool isConstructing = false;
		bool isSelected = false;
		bool notCreatingNotConstructing = false;

		// The shop is looked up by name until it is found. On the first find, every building is
		// made unbuildable except the archer tower, so this restriction is applied once.
		if(_shopDialog != null)
			shopVisible = _shopDialog.isVisible();
		else
		{
			// Find Gui Shop Dialog
			GameObject shopDialogObject = GameObject.Find("GUIShop");
			if(shopDialogObject != null)
			{
				_shopDialog = shopDialogObject.GetComponent<GUIShop>();
				if(_shopDialog != null)
				{
					shopVisible = _shopDialog.isVisible();
					_shopDialog.canBuildAll(false);
					_shopDialog.modifyBuildingCanBuild(true, TID.TID_BUILDING_ARCHER_TOWER);
				}
			}
		}

		// Once cached, the defense dialog counts as visible only on its Defense category, and that
		// also marks the shop as visible. On the frame it is first found, its plain visibility is
		// used and shopVisible is left alone.
		if(_shopDefenseDialog != null)
		{
			shopDefenseVisible = _shopDefenseDialog.isVisible() && _shopDefenseDialog.getCurrentCategory() == "Defense";
			shopVisible |= shopDefenseVisible;
		}
		else
		{
			// Find Gui Shop Dialog
			GameObject shopDialogObject = GameObject.Find("Archer Tower");
			if(shopDialogObject != null)
			{
				_shopDefenseDialog = shopDialogObject.GetComponentInParent<GUIShopDialog>();
				if(_shopDefenseDialog != null)
				{
					shopDefenseVisible = _shopDefenseDialog.isVisible();
				}
			}
		}

		// Archer tower building
		BattleMapGameEntity gameEntity = Singleton<BuildingManager>.Instance.getCurrentBuilding();

		if(gameEntity == null){
			List<Building> towers = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_ARCHER_TOWER);
			if(towers.Count > 0){
				gameEntity = towers[0];
			}
		}
		if(gameEntity != null){
			_archerTower = (DefenseBuilding) gameEntity;
			isCreating = _archerTower.getController().isCreating();
			isPreCreating = _archerTower.getController().isPreCreating();
			// isConstructing reads the same call as isCreating. With a tower present, steps 25 and
			// 26 therefore cannot be chosen; they apply only while no tower exists, when
			// isConstructing is forced true below.
			isConstructing = _archerTower.getController().isCreating();
			isSelected = _archerTower.getController().isSelected();
			notCreatingNotConstructing = !_archerTower.getController().isPreCreating() && !_archerTower.getController().isCreating();
		}else
		{
			// With no tower, only isConstructing is true, so the choice falls among steps 25, 26
			// and 27 depending on the shop.
			isConstructing = true;
		}

		// Check which event is next
		if(_event24)
			_currentEvent = Events.EVENT24;
		else if(_event25 && !shopVisible && !isPreCreating && isConstructing && !isCreating)
			_currentEvent = Events.EVENT25;
		else if(_event26 && shopVisible && !shopDefenseVisible && isConstructing && !isCreating)
			_currentEvent = Events.EVENT26;
		else if(_event27 && shopDefenseVisible && isConstructing)
			_currentEvent = Events.EVENT27;
		else if(_event28 && isPreCreating)
			_currentEvent = Events.EVENT28;
		else if(_event29 && isConstructing && isCreating && !isSelected)
			_currentEvent = Events.EVENT29;
		else if(_event30 && isConstructing && isCreating && isSelected)
			_currentEvent = Events.EVENT30;
        else if (_event31 && notCreatingNotConstructing)
			_currentEvent = Events.EVENT31;
        else if (_event32)
            _currentEvent = Events.EVENT32;
		else
			_currentEvent = Events.NONE;

		// Check changes of events
		checkEvents();
		// _lastEvent is stored after checkEvents, so the next frame compares against the step just
		// started. Only steps 24, 31 and 32 clear their own flags, so steps 25 to 30 are entered
		// again whenever their conditions return. For example, closing the shop before a tower
		// exists goes back from 26 to 25.
		_lastEvent = _currentEvent;

		// Check if a popup is opened
		if(Singleton<GUIManager>.Instance != null)
		{
			// Because this runs after the step handlers, a text box a handler just showed is
			// hidden again while a popup is open. When no popup remains, the text box and guide
			// image come back only if they are hidden.
			if(Singleton<GUIManager>.Instance.isSomePopUpOpen() && !_hideForPopUp)
			{
				// Hide testoo
				if(_tutDir.getTextBox().isVisible())
				{
					_tutDir.showTextBox(false, 0f);
					_tutDir.showOldGuyImage(false);
				}

				_hideForPopUp = true;
			}
			else if(!Singleton<GUIManager>.Instance.isSomePopUpOpen() && _hideForPopUp)
			{
				// Show text
				if(!_tutDir.getTextBox().isVisible())
				{
					_tutDir.showTextBox();
					_tutDir.showOldGuyImage();
				}

				_hideForPopUp = false;
			}
		}
	}

	public void checkEvents()
	{
		if(_lastEvent != _currentEvent)
		{
			// Finish of last event
			switch(_lastEvent)
			{
				case Events.EVENT24:
					finishEvent24();
					break;

				case Events.EVENT25:
					finishEvent25();
					break;

				case Events.EVENT26:
					finishEvent26();
					break;

				case Events.EVENT27:
					finishEvent27();
					break;

				case Events.EVENT28:
					finishEvent28();
					break;

				case Events.EVENT29:
					finishEvent29();
					break;

				case Events.EVENT30:
					finishEvent30();
					break;

				case Events.EVENT31:
					finishEvent31();
					break;

				case Events.EVENT32:
					finishEvent32();
					break;
			}

			// Start of actual event
			switch(_currentEvent)
			{
				case Events.EVENT24:
					startEvent24();
					break;

				case Events.EVENT25:
					startEvent25();
					break;

				case Events.EVENT26:
					startEvent26();
					break;

				case Events.EVENT27:
					startEvent27();
					break;

				case Events.EVENT28:
					startEvent28();
					break;

				case Events.EVENT29:
					startEvent29();
					break;

				case Events.EVENT30:
					startEvent30();
					break;

				case Events.EVENT31:
					startEvent31();
					break;

				case Events.EVENT32:
					startEvent32();
					break;

				case Events.NONE:
					noEvent();
					break;
			}
		}
	}

	public void startEvent24()
	{
		// Without a GUIManager, the step resets the current step to NONE and returns with _event24
		// still set. Update then stores NONE as the last step, so step 24 is chosen and retried on
		// the next frame.
		if(Singleton<GUIManager>.Instance == null)
		{
			_currentEvent = Events.NONE;
			return;
		}

		// Enable archer tower button
		GUIBuildingButtonsManager buildingsButtons = GameObject.Find("BuildingsButtons").GetComponent<GUIBuildingButtonsManager>();
		buildingsButtons.enableButtonForBuilding(TID.TID_BUILDING_ARCHER_TOWER);

		// Show the ShopButton
		showObjectHiddenWithName("ShopButton");

		// Show the BuilderCounter
		showObjectHiddenWithName("BuilderCounter");

		// Show the ExpCounter
		showObjectHiddenWithName("ExpCounter");

		// Show text
		_tutDir.showOldGuyImage();
		_tutDir.showTextBox();
		_tutDir.showText();
		// nextText shows the build-tower text only while _event24 is set, so the flag is cleared
		// after this call. Clearing it also ends step 24 from the next frame.
		nextText();
		_event24 = false;
	}

	public void finishEvent24()
	{}

	public void startEvent25()
	{
		// Move the arrow to the start
		_tutDir.setArrowScreenMovement(_arrowShopButtonMovOffset);

		// Arrow up to the ShopButton
		GameObject shopButton = GameObject.Find("ShopButton");
		RectTransform shopButtonRec = shopButton.GetComponent<RectTransform>();
		// Offsets from the button's position by half its scaled width to the left and its full
		// scaled height upward. For example, a 200 by 80 button at scale 1 gives (-100, 80, 0).
		Vector3 posOffset = new Vector3(-shopButtonRec.sizeDelta.x * shopButtonRec.transform.lossyScale.x * 0.5f, shopButtonRec.sizeDelta.y * shopButtonRec.transform.lossyScale.y, 0f);
		Vector3 posToTrack = shopButton.transform.position + posOffset;

		if(_arrowShopButtonMovOffset.x != 0f || _arrowShopButtonMovOffset.y != 0f)
			_tutDir.setArrowScreenMovement(_arrowShopButtonMovOffset);

		_tutDir.setArrowPosition(posToTrack);

		// Show the arrow
		_tutDir.showArrow();

		if(!_tutDir.getTextBox().isVisible())
		{
			_tutDir.showOldGuyImage();
			_tutDir.showTextBox();
		}
	}

	public void finishEvent25()
	{
		// Hide the arrow
		_tutDir.showArrow(false, 0f, true);
	}

	public void startEvent26()
	{
		// Disable shop categories
		_shopCategoryTreasure = GameObject.Find("TreasureCategory").GetComponent<UnityEngine.UI.Button>();
		_shopCategoryTreasure.interactable = false;
		_shopCategoryResource = GameObject.Find("ResourceCategory").GetComponent<UnityEngine.UI.Button>();
		_shopCategoryResource.interactable = false;
		_shopCategoryArmy = GameObject.Find("ArmyCategory").GetComponent<UnityEngine.UI.Button>();
		_shopCategoryArmy.interactable = false;

		// Move arrow
		if(_arrowDefenseButtonMovOffset.x != 0f || _arrowDefenseButtonMovOffset.y != 0f)
			_tutDir.setArrowScreenMovement(_arrowDefenseButtonMovOffset);

		// Arrow up to the Tower button gui
		Vector3 posToTrack1 = GameObject.Find("DefenseCategory").transform.position;
		posToTrack1 += _arrowDefenseButtonPosOffset;

		_tutDir.setArrowPosition(posToTrack1);
		_tutDir.setArrowFollow(true, "DefenseCategory", _arrowDefenseButtonPosOffset);

		_tutDir.showArrow();

		// Hide text
		_tutDir.showOldGuyImage(false);
		_tutDir.showTextBox(false);
	}

	public void finishEvent26()
	{
		_tutDir.showArrow(false, 0f, true);
	}

	public void startEvent27()
	{
		// Move arrow
		if(_arrowTowerButtonMovOffset.x != 0f || _arrowTowerButtonMovOffset.y != 0f)
			_tutDir.setArrowScreenMovement(_arrowTowerButtonMovOffset);

		// The shop entries are the children of the Wall button's parent. Every entry except Archer
		// Tower is disabled, and the ScrollRect is taken from that parent's parent.
		Transform vetticalView = GameObject.Find("Wall").transform.parent;
		foreach(Transform buttonTransform in vetticalView)
		{
			if(buttonTransform.name == "Archer Tower")
				continue;

			buttonTransform.GetComponent<UnityEngine.UI.Button>().interactable = false;
		}

		_shopScroll = vetticalView.parent.GetComponent<UnityEngine.UI.ScrollRect>();
		// Horizontal scrolling stays locked until finishEvent31 or finishEvent32 turns it back on.
		_shopScroll.horizontal = false;

		// Arrow up to the Tower button gui
		Vector3 posToTrack = GameObject.Find("Archer Tower").transform.position;
		posToTrack += _arrowTowerButtonPosOffset;

		_tutDir.setArrowPosition(posToTrack);
		_tutDir.setArrowFollow(true, "Archer Tower", _arrowTowerButtonPosOffset);

		_tutDir.showArrow();
	}

	public void finishEvent27()
	{
		// Hide the arrow
		_tutDir.showArrow(false, 0f, true);
	}

	/// <summary>
	/// Steps 28 to 30 point at objects in the world with the world-space arrow, and their finish
	/// handlers hide that arrow rather than the screen one.
	/// </summary>
	public void startEvent28()
	{
		// Move the arrow to the start
		if(_arrowConfirmButtonMovOffset.x != 0f || _arrowConfirmButtonMovOffset.y != 0f)
			_tutDir.setArrowWorldMovement(_arrowConfirmButtonMovOffset);

		// Arrow to the confirm button
		Transform button = GameObject.Find("ConstructionAcceptSprite").transform;
		Vector3 posToTrack = button.position;
		posToTrack += _arrowConfirmButtonPosOffset;
		_tutDir.setArrowWorldFollow(false, "ConstructionAcceptSprite/Button", _arrowConfirmButtonPosOffset);
		_tutDir.setArrowWorldFollow(true, "ConstructionAcceptSprite/Button", _arrowConfirmButtonPosOffset);

		// Show the arrow
		_tutDir.showArrowWorld();

		if(!_tutDir.getTextBox().isVisible())
		{
			_tutDir.showOldGuyImage();
			_tutDir.showTextBox();
		}
	}

	public void finishEvent28()
	{
		// Hide the arrow
		_tutDir.showArrowWorld(false, 0f, true);
	}

	public void startEvent29()
	{
		// Move the arrow to the start
		if(_arrowArcherBuildingMovOffset.x != 0f || _arrowArcherBuildingMovOffset.y != 0f)
			_tutDir.setArrowWorldMovement(_arrowArcherBuildingMovOffset);

		// Arrow to an archer tower
		Vector3 posToTrack = _archerTower.getCenter();
		posToTrack += _arrowArcherBuildingPosOffset;

		_tutDir.setArrowWorldFollow(true, _archerTower.name, _arrowArcherBuildingPosOffset);

		// Show the arrow
		_tutDir.showArrowWorld();

		if(!_tutDir.getTextBox().isVisible())
		{
			_tutDir.showOldGuyImage();
			_tutDir.showTextBox();
		}
	}

	public void finishEvent29()
	{
		// Clears the world arrow's follow target so it no longer tracks the tower.
		_tutDir.setArrowWorldFollow(false, null, Vector3.zero);
		// Hide the arrow
		_tutDir.showArrowWorld(false, 0f, true);
	}

	public void startEvent30()
	{
		// Move the arrow to the start
		if(_arrowFinishNowButtonMovOffset.x != 0f || _arrowFinishNowButtonMovOffset.y != 0f)
			_tutDir.setArrowWorldMovement(_arrowFinishNowButtonMovOffset);

		// Arrow to the Finish now button
		Transform finishNowButton = GameObject.Find("FinishNowButton").transform;
		Vector3 posToTrack = finishNowButton.position;
		posToTrack += _arrowFinishNowButtonPosOffset;

		_tutDir.setArrowWorldFollow(true, "FinishNowButton", _arrowFinishNowButtonPosOffset);

		// Show the arrow
		_tutDir.showArrowWorld();

		if(!_tutDir.getTextBox().isVisible())
		{
			_tutDir.showOldGuyImage();
			_tutDir.showTextBox();
		}
	}

	public void finishEvent30()
	{
		// Hide the arrow
		_tutDir.showArrowWorld(false, 0f, true);
	}

	public void startEvent31()
	{
		// Clearing both flags means step 32 can no longer be chosen. If the tower is still idle,
		// the next Update picks NONE, which runs finishEvent31 and ends the tutorial.
		_event31 = false;
		_event32 = false;
	}

	public void finishEvent31()
	{
		_tutDir.showArrowWorld(false, 0f, true);

		if(_shopScroll != null)
			_shopScroll.horizontal = true;

		finishTutorialBuildTower();
	}

	public void startEvent32()
	{
		// With the flag cleared, the next frame leaves step 32, and finishEvent32 ends the
		// tutorial.
		_event32 = false;
	}

	public void finishEvent32()
	{
		// This path turns horizontal scrolling back on, as does finishEvent31. It expects step 27
		// to have already set _shopScroll.
		_shopScroll.horizontal = true;

		finishTutorialBuildTower();
	}

	public void finishTutorialBuildTower()
	{
		_tutDir.showArrow(false, 0f, true);
		_tutDir.showOldGuyImage(false);
		_tutDir.showTextBox(false);
		_tutDir.onFinishBuildTower();

		// Restores the category buttons step 26 captured. Fields never assigned are skipped; the
		// bare checks use UnityEngine.Object's bool conversion, which is false for null or
		// destroyed objects.
		if(_shopCategoryArmy != null)
		   _shopCategoryArmy.interactable = true;

		if(_shopCategoryResource)
			_shopCategoryResource.interactable = true;

		if(_shopCategoryTreasure)
			_shopCategoryTreasure.interactable = true;

		if(_shopCategoryShield)
			_shopCategoryShield.interactable = true;
	}

	public void noEvent()
	{}

	//######## OTHERS #########

	public void nextText()
	{
		if(!_clickable)
			return;

		if(_event24)
		{
			_tutDir.setText("Village old guy 4 build tower", 0f, false);
		}
	}

	//######## GET & SET #########

	public Events getCurrentEvent()
	{
		return _currentEvent;
	}

	public void setGUIObjects(List<GameObject> guiObjects)
	{
		_objectsToEnable = guiObjects;
	}

	public List<GameObject> getGUIObjects()
	{
		return _objectsToEnable;
	}

	//######## OTHERS #########

	public void showObjectHiddenWithName(string name)
	{
		bool found = false;
		for(int i = 0; !found && i < _objectsToEnable.Count; i++)
		{
			if(_objectsToEnable[i].name == name)
			{
				_objectsToEnable[i].SetActive(true);
				_objectsToEnable.RemoveAt(i);
				found = true;
			}
		}
	}

	private void disableClickable()
	{
		_clickable = false;
	}

	private void enableClickable()
	{
		_clickable = true;
	}

	public void finishAllTutorials()
	{
		// Lifts the archer-tower-only build restriction. It uses the shop Update cached, or else
		// the one the GUIManager holds.
		if(_shopDialog == null)
			Singleton<GUIManager>.Instance.getGUIShop().canBuildAll(true);
		else
			_shopDialog.canBuildAll(true);
	}
}
