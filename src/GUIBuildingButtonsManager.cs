/*
 * Shows a row of action buttons under a selected battle-map entity and carries out what those
 * buttons do. Awake runs init, which registers this manager with GUIManager, indexes each child
 * under "Buttons" by its button type and parks them all offscreen and inactive. showButtons asks
 * updateButtonData for the button list, lays the buttons out along a curve below the entity and
 * animates them in with Cocos2D actions. A click first goes to GUIManager.showBuildingDialog, and
 * only when that returns false does clickInSpecialButton act on _currentEntity. Two optional
 * filters, a building whitelist and a button-type whitelist, can limit which entities get buttons
 * and which buttons respond.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Cocos2D;

public class GUIBuildingButtonsManager : MonoBehaviour {
	/// <summary>
	/// Each GUIBuildingButton reports one of these through getTypeButton, and loadButtons keys
	/// _buttons by it, so a type that no child button reports makes the _buttons indexer throw when
	/// that type is looked up.
	/// </summary>
	public enum TYPE_BUTTON {
		INFO = 0,
		UPGRADE = 1,
		REMOVE = 2,
		FINISH_NOW = 4,
		TROOPS = 6,
		CANCEL = 7,
		COLLECT_FOOD = 8,
		COLLECT_GOLD = 9,
		MAP = 12,
		SPELLS = 13,
		BARRACK_TROOPS = 16,
		ARMY_CAMP = 17,
		RESEARCH = 18,
		REMOVE_ITEM_BUILDING = 19,
		SUPPORT = 20,
		SUPPORT_INFO = 21,
		EXPAND_WALL_SELECTION = 22,
		ROTATE_WALL_SELECTION = 23,
		REPAIR_TOWN_HALL = 24
	}
	/// <summary>
	/// Half of this is subtracted from the background's y after the buttons' base position is
	/// copied, so it lowers only the background.
	/// </summary>
	public float _offsetYBase;
	/// <summary>
	/// Used as the curve's constant term when the row does not hold exactly two buttons.
	/// </summary>
	public float _offsetYButton;
	/// <summary>
	/// Replaces _offsetYButton when exactly two buttons are shown.
	/// </summary>
	public float _offsetYButton2Button;
	/// <summary>
	/// Multiplies each button's horizontal distance from the entity centre, so with a positive
	/// value the outer buttons sit higher than the middle ones.
	/// </summary>
	public float _offsetYButtonCurve;
	/// <summary>
	/// Set on each showButtons call to either _offsetYButton or _offsetYButton2Button.
	/// </summary>
	private float _offsetYButtonReal;
	
	/// <summary>
	/// Read only in the default branch of setGUIBuildingButtonsINFO, where the first entry whose
	/// typeBuilding equals the entity TID has its buttons appended.
	/// </summary>
	public List<GUIBuildingButtonsINFO> _buttonsPerBuildings;
	
	/// <summary>
	/// Real-time seconds during which a repeated unforced showButtons for the same entity is
	/// ignored.
	/// </summary>
	public float _timeAccepted = 0.5f;
	/// <summary>
	/// Scales the button size for the leftmost offset only; the step between buttons uses the
	/// unscaled size.
	/// </summary>
	public float _modSize = 1f;
	
	/// <summary>
	/// The three lists are copied, never edited in place, and chosen by the entity controller's
	/// state in updateButtonData.
	/// </summary>
	public List<TYPE_BUTTON> _standarsButtons;
	public List<TYPE_BUTTON> _upgradeButtons;
	public List<TYPE_BUTTON> _removeButtons;
	
	/// <summary>
	/// Spread across the gaps: each step adds _distanceBetweenButtons / (count - 1).
	/// </summary>
	public float _distanceBetweenButtons;
	
	public float _botOffset;
	
	#region MEMBERS
	
	protected GUIManager _GUIManager;
	
	/// <summary>
	/// Filled once by loadButtons; buttons are reused for every entity.
	/// </summary>
	private Dictionary<TYPE_BUTTON,GUIBuildingButton> _buttons;
	/// <summary>
	/// Set by showButtons even when the building whitelist then rejects it; every button action and
	/// refreshButtons work on this entity.
	/// </summary>
	private BattleMapGameEntity _currentEntity;
	/// <summary>
	/// Left-to-right order of the visible buttons, rebuilt by updateButtonData.
	/// </summary>
	private List<TYPE_BUTTON> _currentButtons;
	private GUIBuildingButtonsINFO currentInfo;
	
	/// <summary>
	/// Stays true after hideButtons(false), so callers can hide the buttons visually while still
	/// reporting them as shown.
	/// </summary>
	private bool _showingButtons;
	/// <summary>
	/// Taken from the last child button's sizeDelta times this object's x scale; stays zero when
	/// the container has no children.
	/// </summary>
	private Vector2 _originalButtonSize;
	
	private Vector3[] _points;
	private Image _backGroundButton;
	
	/// <summary>
	/// True from init, so _buildingsAllowed is ignored until showButtonsForAllBuildings(false) is
	/// called.
	/// </summary>
	private bool _allButtons;
	private HashSet<TID> _buildingsAllowed;
	
	/// <summary>
	/// When false, clickButton only reacts to types present in _buttonsAllowed.
	/// </summary>
	private bool _allowAllButtonsFuncionality;
	private HashSet<TYPE_BUTTON> _buttonsAllowed;
	
	/// <summary>
	/// Real time of the last showButtons call that passed the repeat check.
	/// </summary>
	private float _timeStamp;
	
	#endregion
	
	#region AWAKE
	/// <summary>
	/// Initialising in Awake gives GUIManager this reference before Start methods elsewhere run.
	/// </summary>
	private void Awake(){
		init();
	}
	#endregion
	
	
	private void init(){
		_GUIManager = Singleton<GUIManager>.Instance;
		// Without a GUIManager nothing else is set up, so _buttons and _currentButtons stay null.
		if (_GUIManager == null){
			return;
		}
		gameObject.SetActive(true);
		_GUIManager.setGUIBuildingButtons(this);
		
		_currentButtons = new List<TYPE_BUTTON>();
		
		// BackGroundButton must be a direct child with an Image, or this line throws.
		_backGroundButton = transform.Find("BackGroundButton").GetComponent<Image>();
		_backGroundButton.gameObject.SetActive(false);
		
		_allButtons = true;
		
		// Runs after _backGroundButton is found because loadButtons also moves it offscreen.
		loadButtons();

		_buildingsAllowed = new HashSet<TID>();
		_allowAllButtonsFuncionality = true;
	}
	
	/// <summary>
	/// Every child of "Buttons" must carry a GUIBuildingButton; a child that reports an already
	/// seen type replaces the earlier one in the dictionary.
	/// </summary>
	private void loadButtons(){
		Transform butonsContainer = transform.Find ("Buttons");
		
		_buttons = new Dictionary<TYPE_BUTTON, GUIBuildingButton>();
		
		GUIBuildingButton button = null;
		foreach (Transform tButton in butonsContainer){
			button = tButton.GetComponent<GUIBuildingButton>();
			_buttons[button.getTypeButton()] = button;
			// Parked 1000 units below the container and deactivated until showButtons places it.
			tButton.localPosition = -(Vector3.up * 1000);
			button.init();
			tButton.gameObject.SetActive(false);
		}
		
		_backGroundButton.transform.position = (-(Vector3.up * 1000));
		
		// button holds the last child here and is null only when the container is empty.
		if (button != null){
			_originalButtonSize =  button.GetComponent<RectTransform>().sizeDelta * transform.localScale.x;
		}
	}
	
	/// <summary>
	/// Debounce example: with _timeAccepted 0.5, a second call for the same entity 0.3 s after the
	/// first returns at once unless force is true.
	/// </summary>
	public void showButtons(BattleMapGameEntity entity, bool force = false){
		if (!force && _currentEntity == entity && (Time.realtimeSinceStartup - _timeStamp) < _timeAccepted) {
			return;
		}
		_timeStamp = Time.realtimeSinceStartup;
		
		_currentEntity = entity;
		
		// Whitelist check only applies once _allButtons is false; the rejected entity still stays
		// current so enableButtonForBuilding can show it later.
		if ((_buildingsAllowed != null)  && !_allButtons && !_buildingsAllowed.Contains(entity.getCommonModel().getTID())){
			return;
		}
		
		_showingButtons = true;
		
		updateButtonData();
		
		Vector3 entityPos = entity.getCenter();
		
		Vector3 position = entityPos;
		
		
		
		float middleX = position.x;
		
		// The background starts fully transparent and fades in over 0.2 s.
		Color color = new Color(1f,1f,1f,0f);
		_backGroundButton.GetComponent<Image>().color = color;
		_backGroundButton.gameObject.SetActive(true);
		Singleton<CCActionManager>.Instance.AddAction(new CCFadeIn(0.2f), _backGroundButton.GetComponent<Image>());
		
		
		Vector3 pos = position;
		// Moves the anchor down in proportion to half the entity's total size on x, so larger
		// entities get buttons further below their centre.
		pos -= Vector3.up * (entity.getCommonModel().getTotalSize().x / 2.0f) * 0.16375f;
		
		_backGroundButton.transform.position = pos;
		position = pos;
		
		
		Vector2 newSize = _originalButtonSize * _modSize;
		
		if (_currentButtons.Count != 1){
			position -= Vector3.right * ((newSize.x * 0.5f) + ( _distanceBetweenButtons * 0.5f * 1f / (_currentButtons.Count - 1) )) * (_currentButtons.Count - 1);
		}
		
		_backGroundButton.transform.position -= Vector3.up * _offsetYBase * 0.5f;
		
		if (_currentButtons.Count == 2){
			_offsetYButtonReal = _offsetYButton2Button;
		}else{
			_offsetYButtonReal = _offsetYButton;
		}
		
		float currentY = 0;
		// Buttons hang half their scaled height below the anchor; currentY is the base for every
		// button's curve height.
		currentY = position.y - newSize.y * 0.5f;
		
		position.Set(position.x, currentY, position.z);
		
		
		// Curve height = _offsetYButtonCurve * (|middleX - x| + _offsetYButtonReal/2), so a button
		// 120 left of centre is raised more than one at centre.
		position += Vector3.up * (_offsetYButtonCurve) * (Mathf.Abs(middleX - position.x) + _offsetYButtonReal * 0.5f);
		
		Vector3 buttonPos = entityPos;
		GUIBuildingButton button;
		for (int i = 0; i < _currentButtons.Count; i++){
			button = _buttons[_currentButtons[i]];
			button.updateData(_currentEntity);
			// Each button starts one unit below the entity centre, then moves to its slot over 0.1
			// s while its CanvasGroup fades from 0 to 1.
			buttonPos = entityPos - Vector3.up * 1.0f;
			
			button.transform.position = buttonPos;
			
			buttonPos.Set(buttonPos.x - position.x, buttonPos.y - position.y, 0);
			button.gameObject.SetActive(true);
			
			Singleton<CCActionManager>.Instance.AddAction(new CCMoveTo(0.1f, new Vector2(position.x,position.y)), button.transform);
			Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeInCanvasGroup(0.1f,0,1), button.GetComponent<CanvasGroup>());
			
			position += Vector3.right * (_originalButtonSize.x + _distanceBetweenButtons / (_currentButtons.Count - 1));
			
			// Recomputed from currentY rather than added to the previous y, so heights do not
			// accumulate across buttons.
			float sinY = currentY + _offsetYButtonCurve * (Mathf.Abs(middleX - position.x) + _offsetYButtonReal * 0.5f);
			
			position.Set(position.x, sinY, position.z);
		}
		
	}
	
	/// <summary>
	/// Every button is reset, not only the ones in _currentButtons, so leftovers from a previous
	/// entity disappear too.
	/// </summary>
	public void hideButtons(bool realHide = true){
		_showingButtons = !realHide;
		
		foreach (KeyValuePair<TYPE_BUTTON,GUIBuildingButton> pair in _buttons){
			pair.Value.hideButton();
			pair.Value.transform.localPosition = -(Vector3.up * 1000);
			pair.Value.gameObject.SetActive(false);
		}
		
		_backGroundButton.transform.position = (-(Vector3.up * 1000));
		_backGroundButton.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Without force, a refresh within _timeAccepted of the last show would leave everything
	/// hidden, since showButtons would return right after this hide.
	/// </summary>
	public  void refreshButtons(bool force = false){
		hideButtons(true);
		showButtons(_currentEntity, force);
	}
	
	/// <summary>
	/// Lists are copied so the later Remove and Clear in setGUIBuildingButtonsINFO never change the
	/// inspector lists. Upgrading, creating or repairing takes precedence over removing.
	/// </summary>
	public void updateButtonData(){
		_currentButtons.Clear();
		
		if (_currentEntity.getController().isUpgrading() || _currentEntity.getController().isCreating() || _currentEntity.getController().isRepairing()){
			_currentButtons = new List<TYPE_BUTTON>(_upgradeButtons);
			// Army camps swap their first upgrade-state button for the camp button, so
			// _upgradeButtons must not be empty.
			if (_currentEntity.getCommonModel().getTID() == TID.TID_BUILDING_ARMY_CAMP){
				_currentButtons[0] = TYPE_BUTTON.ARMY_CAMP;
			}
			
		}else if (_currentEntity.getController().isRemoving()){
			_currentButtons = new List<TYPE_BUTTON>(_removeButtons);
		}else{
			_currentButtons = new List<TYPE_BUTTON>(_standarsButtons);
			// Per-building rules apply only when the entity is idle.
			setGUIBuildingButtonsINFO(_currentEntity, _currentButtons);
		}
	}
	
	/// <summary>
	/// showBuildingDialog returning false means GUIManager handled nothing, and only then does the
	/// manager perform the action itself.
	/// </summary>
	public void clickButton(GUIBuildingButton button){
		if (!_allowAllButtonsFuncionality){
			if (_buttonsAllowed.Contains(button.getTypeButton())){
				if (!_GUIManager.showBuildingDialog(button)){
					clickInSpecialButton(button.getTypeButton());
				}
			}
		}else{
			if (!_GUIManager.showBuildingDialog(button)){
				clickInSpecialButton(button.getTypeButton());
			}
		}
	}
	
	/// <summary>
	/// UPGRADE is dropped at the last level first; the switch then replaces or extends the list per
	/// TID. Hero altars keep the standard list, and the town hall appends a repair button while its
	/// lives are below the MAX_TOWN_HALL_LIVES global.
	/// </summary>
	private void setGUIBuildingButtonsINFO(BattleMapGameEntity entity, List<TYPE_BUTTON> currents){
		if (entity.getCommonModel().getLevel() == entity.getCommonModel().getLastLevel().getLevel()){
			currents.Remove(TYPE_BUTTON.UPGRADE);
		}
		
		TID tid = entity.getCommonModel().getTID() ;
		// Every item-built building shares one branch regardless of its own TID.
		if (ItemModel.isBuildingFromItem(tid)){
			tid = TID.TID_BUILDING_FROM_ITEM;
		}
		switch (tid){
			case TID.TID_BUILDING_ARMY_CAMP:
				currents.Clear();
				currents.Add(TYPE_BUTTON.ARMY_CAMP); 
				if (entity.getCommonModel().getLevel() != entity.getCommonModel().getLastLevel().getLevel()){
					currents.Add(TYPE_BUTTON.UPGRADE); 
				}
				break;
			case TID.TID_BUILDING_HERO_ALTAR:
				break;
			case TID.TID_BUILDING_FLAG_CAMP:
				currents.Clear();
				currents.Add(TYPE_BUTTON.INFO);
				break;
			case TID.TID_BUILDING_SUPPORT_ARMY:
				currents.Clear();
				currents.Add(TYPE_BUTTON.SUPPORT_INFO);
				if (entity.getCommonModel().getLevel() != entity.getCommonModel().getLastLevel().getLevel()){
					currents.Add(TYPE_BUTTON.UPGRADE); 
				}
				currents.Add(TYPE_BUTTON.SUPPORT); 
				break;
			case TID.TID_ENV_FOREST_1:
			case TID.TID_ENV_FOREST_2:
			case TID.TID_ENV_FOREST_3:
			case TID.TID_ENV_TREE_BIG:
			case TID.TID_ENV_TREE_SMALL_1:
			case TID.TID_ENV_TREE_SMALL_2:
			case TID.TID_ENV_STONE_BIG_1:
			case TID.TID_ENV_STONE_BIG_2:
			case TID.TID_ENV_STONE_SMALL_1:
			case TID.TID_ENV_GOLD_ROCK:
			case TID.TID_ENV_FOOD_ROCK:
			case TID.TID_ENV_GOLDFOOD_ROCK:
				currents.Clear();
				currents.Add(TYPE_BUTTON.REMOVE);
				break;
			case TID.TID_BUILDING_FROM_ITEM:
				currents.Clear();
				currents.Add(TYPE_BUTTON.INFO);
				currents.Add(TYPE_BUTTON.REMOVE_ITEM_BUILDING);
				break;
			case TID.TID_BUILDING_WALL:
				currents.Clear();
				MultipleWallsSelection wallsSelection = Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection();
				// A multi-wall selection gets rotate in place of info, keeping it at index 0 where
				// expandWallSelection expects it.
				if (wallsSelection != null && wallsSelection.getWallsSelected().Count > 1){
					currents.Add(TYPE_BUTTON.ROTATE_WALL_SELECTION);
				}else{
					currents.Add(TYPE_BUTTON.INFO);
				}
				
				
				// A single wall offers upgrade below its last level; a multi-selection offers it
				// when any selected wall can still level up.
				if (wallsSelection == null || wallsSelection.getWallsSelected().Count <= 1){
					if (_currentEntity.getCommonModel().getLevel() < _currentEntity.getCommonModel().getLastLevel().getLevel()){
						currents.Add(TYPE_BUTTON.UPGRADE); 
					}
				}else{
					if (canUpgradeSomeWall()){
						currents.Add(TYPE_BUTTON.UPGRADE); 
					}
				}
				
				
				// Expand is always listed but tinted grey when no unselected neighbour exists.
				currents.Add(TYPE_BUTTON.EXPAND_WALL_SELECTION); 
				if (!wallsHasNeighbours()){
					_buttons[TYPE_BUTTON.EXPAND_WALL_SELECTION].GetComponent<Image>().color = Color.gray;
				}
				
				break;
			case TID.TID_BUILDING_TOWN_HALL:
				if ((_currentEntity as TownHall).getCurrentLifes() < GlobalsModel.FindByName("MAX_TOWN_HALL_LIVES", 1).NumberValue){
					currents.Add(TYPE_BUTTON.REPAIR_TOWN_HALL);
				}
				break;	
			default:
				// The first matching entry is appended after the standard buttons and the method
				// returns at once.
				for (int i = 0; i < _buttonsPerBuildings.Count; i ++){
					if (_buttonsPerBuildings[i].typeBuilding == entity.getCommonModel().getTID()){
						currents.AddRange(_buttonsPerBuildings[i].buttons);
						return;
					}
				}
				break;
		}
	}
	
	/// <summary>
	/// False when there is no selection; otherwise true as soon as one selected wall is below its
	/// last level.
	/// </summary>
	private bool canUpgradeSomeWall(){
		if (Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection() != null){
			List<Wall> walls = Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection().getWallsSelected();
			for (int i = walls.Count-1; i >= 0; i--){
				if (walls[i].getCommonModel().getLevel() != walls[i].getCommonModel().getLastLevel().getLevel()){
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Creates a selection through checkWallSelector when none exists, so the result is always read
	/// from a selection.
	/// </summary>
	private bool wallsHasNeighbours(){
		MultipleWallsSelection selection = Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection();
		if (selection == null){
			Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().checkWallSelector();
		}
		selection = Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection();
		
		return selection.hasNeighboursUnselected();
	}
	
	private void setGUIBuildingButtonForHeroAltar(BattleMapGameEntity entity, List<TYPE_BUTTON> currents){
	}
	
	public bool isShowingButtons(){
		return _showingButtons;
	}
	
	private void clickInSpecialButton(TYPE_BUTTON button){
		switch(button){
			case TYPE_BUTTON.INFO:
				_GUIManager.openDialog(GUIManager.Dialogs.InfoDataDialog,_currentEntity.getCommonModel());
				break;
			case TYPE_BUTTON.UPGRADE:
				// With more than one wall selected, BuildingManager handles upgrading them instead
				// of the upgrade dialog.
				if (Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection() != null && Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection().getWallsSelected().Count > 1){
					Singleton<BuildingManager>.Instance.checkUpgradeWalls();
				}else{
					_GUIManager.openDialog(GUIManager.Dialogs.UpgradeDataDialog, _currentEntity.getCommonModel());
				}
				break;
			case TYPE_BUTTON.ARMY_CAMP:
				_GUIManager.openDialog(GUIManager.Dialogs.ArmyCampDataDialog, _currentEntity.getCommonModel());
				break;
			case TYPE_BUTTON.SUPPORT_INFO:
				_GUIManager.openDialog(GUIManager.Dialogs.SupportCampDataDialog, _currentEntity.getCommonModel());
				break;
			case TYPE_BUTTON.FINISH_NOW:
				finishNowButton(_currentEntity);
				break;
			case TYPE_BUTTON.CANCEL:
				cancelButton(_currentEntity);
				break;
			case TYPE_BUTTON.COLLECT_FOOD:
			case TYPE_BUTTON.COLLECT_GOLD:
				// The cast throws for an entity that is not a BuildingResource.
				collectButton((BuildingResource)_currentEntity);
				break;
			case TYPE_BUTTON.REMOVE:
				remove(_currentEntity);
				break;
			case TYPE_BUTTON.REMOVE_ITEM_BUILDING:
				removeItemBuilding(_currentEntity);
				break;
			case TYPE_BUTTON.SUPPORT:
				supportButton();
				break;
			case TYPE_BUTTON.EXPAND_WALL_SELECTION:
				expandWallSelection();
				break;
			case TYPE_BUTTON.ROTATE_WALL_SELECTION:
				rotateWallSelection();
				break;
			default:
				break;
		}
	}
	
	private void rotateWallSelection(){
		MultipleWallsSelection selection = Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection();
		selection.rotateSelection();
	}
	
	/// <summary>
	/// After expanding, the selection holds several walls, so a visible info button is swapped in
	/// place for rotate.
	/// </summary>
	private void expandWallSelection(){
		if (!wallsHasNeighbours()){
			return;
		}
		
		MultipleWallsSelection selection = Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection();
		selection.expandSelection();
		
		if (_buttons[TYPE_BUTTON.INFO].isActiveAndEnabled){
			
			_buttons[TYPE_BUTTON.INFO].gameObject.SetActive(false);
			_buttons[TYPE_BUTTON.INFO].hideButton();
			_currentButtons[0] = TYPE_BUTTON.ROTATE_WALL_SELECTION;
			_buttons[TYPE_BUTTON.ROTATE_WALL_SELECTION].transform.position = _buttons[TYPE_BUTTON.INFO].transform.position;
			_buttons[TYPE_BUTTON.ROTATE_WALL_SELECTION].updateData(null);
			_buttons[TYPE_BUTTON.ROTATE_WALL_SELECTION].gameObject.SetActive(true);
		}
		
		// When upgrade was hidden but some selected wall can now be upgraded, a forced refresh
		// rebuilds the whole row; otherwise only the upgrade button data and the expand tint are
		// updated.
		if (!_buttons[TYPE_BUTTON.UPGRADE].gameObject.activeSelf){
			if (canUpgradeSomeWall()){
				refreshButtons(true);
			}
		}else{
			_buttons[TYPE_BUTTON.UPGRADE].updateData(null);
			if (!wallsHasNeighbours()){
				_buttons[TYPE_BUTTON.EXPAND_WALL_SELECTION].GetComponent<Image>().color = Color.gray;
			}
		}
	}
	
	/// <summary>
	/// Requires the player to be in a clan; a false requestTroops shows no message.
	/// </summary>
	private void supportButton(){
		if (!Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().hasClan()){
			Singleton<BothGUIManager>.Instance.showMessage(TID.TID_SUPPORT_BUTTON_ERROR_JOIN_TO_A_CLAN, Color.red);
			return;
		}
		
		if (Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().requestTroops()){
			Singleton<BothGUIManager>.Instance.showMessage(TID.TID_SUPPORT_BUTTON_REQUEST_DONE, Color.white);
		}
	}
	
	/// <summary>
	/// Acts only on buildings created from items; the confirmation then destroys whatever
	/// _currentEntity is at acceptance.
	/// </summary>
	private void removeItemBuilding(BattleMapGameEntity entity){
		Building building = entity as Building;
		if (building != null && building.isFromItem()){
			GUIConfirmationDialogInfo info = new GUIConfirmationDialogInfo();
			info.oneButton = false;
			info.headerText = TID.TID_TEXT_REMOVE_BUILDING_CONFIRMATION_HEADER;
			info.mainText = TID.TID_TEXT_REMOVE_BUILDING_CONFIRMATION_CONTENT;
			info.mainTextParameters.Add(new KeyValuePair<string, string>("<current>",entity.name));
			info.acceptMethod = removeItemBuildingAccepted;
			Singleton<BothGUIManager>.Instance.showConfirmationDialog(info);
		}
	}
	
	private void removeItemBuildingAccepted(){
		Building building = _currentEntity as Building;
		if (building != null){
			building.getController().destroy();
		}
	}
	
	/// <summary>
	/// A forced refresh after an accepted removal switches the row to the remove-state buttons.
	/// </summary>
	private void remove(BattleMapGameEntity entity){
		bool removed = Singleton<BuildingManager>.Instance.checkRemoveEntity(entity);
		if (removed){
			refreshButtons(true);
		}
	}
	
	/// <summary>
	/// Pre-creating counts as upgrading for the text; the shown level is the current level plus
	/// one.
	/// </summary>
	private void finishNowButton(BattleMapGameEntity entity){
			TID description = TID.TID_NONE;
			if (entity.getController().isUpgrading() || entity.getController().isCreating() || entity.getController().isPreCreating()){
				description = TID.TID_FINISH_NOW_UPGRADE;
			}else if (entity.getController().isRemoving()){
				description = TID.TID_FINISH_NOW_REMOVE;
			}else if (entity.getController().isRepairing()){
				description = TID.TID_FINISH_NOW_REPAIR;
			}
			GUIConfirmationDialogInfo info = new GUIConfirmationDialogInfo();
			info.headerText = TID.TID_FINISH_NOW_HEADER;
			BattleMapEntityController controller = entity.getController();

			info.mainText = description;
			string newText = TextModel.findByNameAndReplaceLbs(entity.getCommonModel().getNameTID(),new KeyValuePair<string,string>[]{});
			KeyValuePair<string, string> parameter = new KeyValuePair<string, string>("<level>",(entity.getCommonModel().getLevel()+1).ToString());
			newText += " "+TextModel.findByNameAndReplaceLbs(TID.TID_UNIT_LEVEL_GUI,new KeyValuePair<string, string>[]{parameter});
			info.mainTextParameters.Add(new KeyValuePair<string, string>("<current>", newText));
			info.mainTextParameters.Add(new KeyValuePair<string, string>("<numberToUpdate>", controller.getCostToFinishNow().ToString()));
		// Passing the cost method lets the dialog recompute the price while open instead of
		// keeping the value read above.
		info.methodUpdateText = controller.getCostToFinishNow;
		info.buttonAmountMethod = controller.getCostToFinishNow;
		info.updateText = true;
		info.acceptMethod = finishNowBuildingAccepted;
		_GUIManager.showConfirmationDialog(info);
	
	}
	
	private void finishNowBuildingAccepted(){
		if (_currentEntity.getController().isUpgrading()){
			_GUIManager.avoidNextOpenButton();
		}
		// The cost is read again at acceptance, and finishNow runs only when the gems were spent.
		if (_GUIManager.spendGems(_currentEntity.getController().getCostToFinishNow(), null)){
			_currentEntity.getController().finishNow();	
		}
	}
	
	private void finishNowProductionAccepted(){
	}
	
	/// <summary>
	/// Picks header and text by state; with no matching state both stay TID_NONE.
	/// </summary>
	private void cancelButton(BattleMapGameEntity entity){
		TID header = TID.TID_NONE;
		TID description = TID.TID_NONE;
		if (entity.getController().isRemoving()){
			header = TID.TID_STOP_REMOVING_HEADER;
			description = TID.TID_STOP_REMOVING;
		}else if (entity.getController().isUpgrading() || entity.getController().isCreating()){
			header = TID.TID_STOP_UPGRADING_HEADER;
			description = TID.TID_STOP_UPGRADING;
		}else if (entity.getController().isRepairing()){
			header = TID.TID_STOP_REPAIR_HEADER;
			description = TID.TID_STOP_REPAIR;
		}
		GUIConfirmationDialogInfo info = new GUIConfirmationDialogInfo();
		info.oneButton = false;
		info.headerText = header;
		info.mainText = description;
		info.mainTextParameters.Add(new KeyValuePair<string, string>("<current>",entity.name));
		info.acceptMethod = cancelButtonAccepted;
		Singleton<BothGUIManager>.Instance.showConfirmationDialog(info);
	}
	
	/// <summary>
	/// Calls the cancel that matches the entity state at acceptance time.
	/// </summary>
	private void cancelButtonAccepted(){
		if (_currentEntity.getController().isUpgrading() || _currentEntity.getController().isCreating()){
			_currentEntity.getController().cancelUpgrade();
		}else if (_currentEntity.getController().isRemoving()){
			_currentEntity.getController().cancelRemove();
		}else if (_currentEntity.getController().isRepairing()){
			_currentEntity.getController().cancelRepair();
		}
	}
	
	private void collectButton(BuildingResource building){
			building.collectResource();
	}

	/// <summary>
	/// Passing false makes showButtons skip buildings not added through enableButtonForBuilding.
	/// </summary>
	public void showButtonsForAllBuildings(bool showAllButton){
		_allButtons = showAllButton;
	}

	public void enableButtonForBuilding(TID tidBuilding){
		if (_buildingsAllowed == null){
			_buildingsAllowed = new HashSet<TID>();
		}

		if (!_buildingsAllowed.Contains(tidBuilding)){
			_buildingsAllowed.Add(tidBuilding);
		}

		// Shows buttons at once for a current entity that was rejected earlier for this TID.
		if ((_currentEntity != null) && (!_showingButtons) && (_currentEntity.getCommonModel().getTID() == tidBuilding)){
			showButtons(_currentEntity);
		}
	}

	public void enableAllButtonFuncionality(bool enable){
		// Visible buttons are hidden before clicks become restricted.
		if (!enable){
			hideButtons();
		}
		_allowAllButtonsFuncionality = enable;
	}

	public void enableButtonFuncionality(TYPE_BUTTON typeButton){
		if (_buttonsAllowed == null){
			_buttonsAllowed = new HashSet<TYPE_BUTTON>();
		}

		if (!_buttonsAllowed.Contains(typeButton)){
			_buttonsAllowed.Add(typeButton);
		}

		// Reshows for the current entity without force, so a call within _timeAccepted of the last
		// show changes nothing on screen.
		if (_currentEntity != null){
			showButtons(_currentEntity);
		}
	}
}
