/*
 * Acts as the scene-wide hub for the village and battle map GUI. Awake creates the UI object
 * pools, hooks scene-load events and resets the shared building overlays; other components then
 * hand in their shop, dialogs and button manager through the set methods. Registered elements go
 * into one list that backs the popup-open flag, closing everything, and lookups by type or name.
 * Most popup openers hide the building action buttons and raise the flag, and the selected entity
 * is kept so buttons can be reshown for it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using GarnoVik.Loading;

public class GUIManager : Singleton<GUIManager> {

	public Transform _poolGUIContainer;
	public GameObject _prefabInventoryItem;
	public GameObject _prefabInventoryItemActive;
	public GameObject _prefabRouletteInventoryItem;
	public GameObject _prefabChatMessage;

	[Header("shopPrefabs")]
	public GUIShopBuildingElement _prefabShopBuildingElemnt;
	public GUIShopResourceElement _prefabShopResourceElemnt;
	public GUIShopBillingElement _prefabShopBillingElemnt;
	public GUIShopShieldElement _prefabShopShieldElemnt;
	public GUIChatPositionButton _prefabChatPositionButtonElement;

	public CloudsController _clouds;

	[Header("Share Building GUI")]
	public MoveArrowParent _sharedBuildingArrow;
	public BHUDConstruction _sharedConstructionButtons;
	/// <summary>
	/// Each shared overlay array is a fixed pool of slots. A slot whose getBattleMapEntity is null
	/// is free, and the showShared methods below claim or release slots by entity.
	/// </summary>
	public BHUDUpgradeBarParent[] _sharedUpgradeBar;
	public BHUDRemoveBarParent[] _sharedRemoveBar;
	public BHUDNameParent[] _sharedBHUDNameText;
	public BHUDLevelParent[] _sharedBHUDLevelText;
	public BHUDRepairBarParent[] _sharedRepairBar;
	
	private GUIShop _GUIShop;
	private GUIBuildingButtonsManager _buildingButtons;
	private GUIBuildingDialogManager _dialogs;
	private GUIBattleLogDialog _attackHistory;
	private GUIActiveItemDialog _activeItemDialog;
	private GUIItemDialog _itemDialog;
	private GUIGemsDialog _gemDialog;
	private GUIChapterInfoDialog _chInfoDialog;
	private GUIChat _chat;
	
	[Header("GUI Info Bubble")]
	public GUIAditionalGUIInfo _guiInfo;
	
	/// <summary>
	/// Holds every registered popup or dialog. Visibility across this list decides the popup flag,
	/// and openDialog, getGUIElementyByName and closeAllGUI search it in insertion order.
	/// </summary>
	private List<GUIElement> _GUIElements;
	private bool _somePopUpOpen;
	
	private BattleMapGameEntity _currentEntity;
	
	private bool _finishLoad;
	
	private ScenesTransition _transitions;
	/// <summary>
	/// Together with the timestamp, this suppresses one showButtons call made within 0.2 seconds of
	/// avoidNextOpenButton, measured in real time since startup.
	/// </summary>
	private bool _avoidNextOpenButton;
	private double _timeSetAvoidNextButton;

	void Awake(){

		_GUIElements = new List<GUIElement> ();
		
		initGUIPools ();


		// finishLoad is subscribed before onBattleMapWasLoaded. A battle map load therefore
		// unlocks hideShop and refreshes shop counts before the village overlays are reset.
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded           += finishLoad;
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded           += onBattleMapWasLoaded;
		Singleton<SceneManager>.Instance.OnQuestGuySceneWasLoaded            += onQuestGuySceneWasLoadedHandler;

		initSharedBuildingGUI ();
	}

	/// <summary>
	/// Enum names double as type names. openDialog prefixes "GUI" to the ToString() result, so
	/// InfoDataDialog resolves to GUIInfoDataDialog, while getGUIElementyByName matches the bare
	/// name against GameObject names.
	/// </summary>
	public enum Dialogs {
		DailyBountyDialog,
		InfoDataDialog,
		UpgradeDataDialog,
		ArmyCampDataDialog,
		HonorPayoutDialog,
		ClanHonorPayoutDialog, 
		ClanDialog,
		CreateClanDialog,
		SpellDialog,
		DonateTroopDialog,
		SupportCampDataDialog,
		RankDialog,
		ResearchLabDialog,
	}

	void onBuildingsStartLoading(){
		foreach(BHUDRemoveBarParent b in getAllSharedRemoveBar()){
			b.setupWith(null, false);
		}
	}

	void onBattleMapWasLoaded(){
        bool isVillage = Singleton<SceneManager>.Instance.isVillage();
        bool isPlayerBigMapCached = Singleton<SceneManager>.Instance.isMainPlayerBattleMapSceneCached();
        // The action buttons are hidden and the move arrow, level and name overlays are released
        // only when arriving in the village without a cached main-player battle map. With a cached
        // map, the current overlays stay as they are.
        if (isVillage && !isPlayerBigMapCached) {		
			hideButtons();
			showSharedBuildingMoveArrow (null, false);
			showSharedLevelText (null, false);
			showSharedNameText (null, false);
		}
	}

	void onQuestGuySceneWasLoadedHandler(){
	}

	void initGUIPools(){
        // The inspector value is replaced by the object found at this path. Because .transform is
        // read directly, BothGUIManager/PoolsContainer must exist in the scene.
        _poolGUIContainer = GameObject.Find("BothGUIManager/PoolsContainer").transform;

        PoolSystem.initGUIInventoryItemPrefabPool(_prefabInventoryItem, _poolGUIContainer);
		PoolSystem.initGUIInventoryActiveItemPrefabPool(_prefabInventoryItemActive, _poolGUIContainer);
		PoolSystem.initGUIRouletteInventoryItemPrefabPool(_prefabRouletteInventoryItem, _poolGUIContainer);
		PoolSystem.initGUIChatMessagesPrefabPool(_prefabChatMessage, _poolGUIContainer);

		PoolSystem.initGUIShopBuildingPrefabPool(_prefabShopBuildingElemnt.gameObject, _poolGUIContainer);
		PoolSystem.initGUIShopResourcePrefabPool(_prefabShopResourceElemnt.gameObject, _poolGUIContainer);
		PoolSystem.initGUIShopBillingPrefabPool(_prefabShopBillingElemnt.gameObject, _poolGUIContainer);
		PoolSystem.initGUIShopShieldPrefabPool(_prefabShopShieldElemnt.gameObject, _poolGUIContainer);
		PoolSystem.initGUIChatPosButtonPrefabPool(_prefabChatPositionButtonElement.gameObject, _poolGUIContainer);
	}

	void initSharedBuildingGUI (){
		_sharedBuildingArrow.setupWith (null, false);
		_sharedConstructionButtons.init();
		_sharedConstructionButtons.setupWith (null, false);

		// Each slot is initialised and then released by binding it to null, which leaves every
		// slot free for the showShared methods.
		for (int i = (_sharedUpgradeBar.Length - 1); i >= 0; --i) {
			_sharedUpgradeBar[i].init();
			_sharedUpgradeBar [i].setupWith (null, false);
		}

		for (int i = (_sharedRemoveBar.Length - 1); i >= 0; --i) {
			_sharedRemoveBar[i].init();
			_sharedRemoveBar [i].setupWith (null, false);
		}

		for (int i = (_sharedBHUDNameText.Length - 1); i >= 0; --i) {
			_sharedBHUDNameText[i].init();
			_sharedBHUDNameText [i].setupWith (null, false);
		}

		for (int i = (_sharedBHUDLevelText.Length - 1); i >= 0; --i) {
			_sharedBHUDLevelText[i].init();
			_sharedBHUDLevelText [i].setupWith (null, false);
		}

		for (int i = (_sharedRepairBar.Length - 1); i >= 0; --i) {
			_sharedRepairBar[i].init();
			_sharedRepairBar [i].setupWith (null, false);
		}
	}

	/// <summary>
	/// Until this first battle map load, hideShop does nothing.
	/// </summary>
	void finishLoad(){
		_finishLoad = true;
		updateShopData();
	}

	public bool isSomePopUpOpen (){
		return _somePopUpOpen;
	}

	public void setSomePopUpOpen (bool open){
		_somePopUpOpen = open;
	}

	/// <summary>
	/// Recomputes the flag: it is cleared first, then set true as soon as any registered element
	/// other than exclude is visible. Otherwise BothGUIManager's confirmation dialog can still set
	/// it, if that dialog is visible and is not the one excluded.
	/// </summary>
	public void checkSomePopUpOpen(GUIElement exclude = null){

		setSomePopUpOpen (false);

		foreach (GUIElement GUIElem in _GUIElements ) {
			if (exclude == GUIElem)
				continue;
		
			if (GUIElem.isVisible ()){
				setSomePopUpOpen (true);
				return;				
			}
		}

		if (BothGUIManager.Instance != null) {
			GUIElement dialog = Singleton<BothGUIManager>.Instance.getConfirmationDialog ();

			if (dialog != null && exclude != dialog) {

				// The flag is known to be false here, so the OR simply takes the dialog's
				// visibility.
				_somePopUpOpen |= dialog.isVisible ();

				setSomePopUpOpen (_somePopUpOpen);
			}
		}
	}

	public void closeAllGUI () {
		foreach (GUIElement GUIElem in _GUIElements) {
			if (GUIElem.isVisible ())
			{
				GUIElem.hide ();
			}
		}
	}
	
	/// <summary>
	/// A null or empty category opens the shop with show(true). A category name goes through
	/// clickInShopButton instead.
	/// </summary>
	public void showShop(string categoryToOpen = "") {
		
		//Hide BH_UD
		if (_buildingButtons != null) {
			if (_buildingButtons.isShowingButtons ()){
				_buildingButtons.hideButtons (false);
			}
		}
		if (_GUIShop != null) {
			if (!string.IsNullOrEmpty (categoryToOpen)) {
				_GUIShop.clickInShopButton (categoryToOpen, false);
			} else {
				_GUIShop.show (true);
			}

			setSomePopUpOpen (true);
		}

		//hace que se deseliecciones cualquier entidad seleccionada en el mapa de batalla
		GameObject touchBattleMap = GameObject.Find ("TouchOnBattleMapEntity");
		if (touchBattleMap != null) {
			touchBattleMap.GetComponent<TouchOnBattleMapEntity>().setBattleMapEntitySelection (false);
		}
	}
	public void hideShop() {
		// Hiding the shop is ignored before the first battle map load. Afterwards it only
		// refreshes the action buttons for the current entity if they are showing.
		if (!_finishLoad) {
			return;
		}
		checkShowButtons ();
	}
	public void updateShopData() {

		// No GUI at the beginning
		if (BuildingManager.Instance != null && BuildingManager.Instance.getMainBaseLevel () <= 0){
			return;
		}

		if (_GUIShop != null) {
			_GUIShop.updateNumberBuildingNotBuilt();
		}
	}

	public void setEntity(BattleMapGameEntity entity) {
		_currentEntity = entity;
	}

	public void showButtons(BattleMapGameEntity entity, bool force = false) {
		// The entity is stored even when the suppression below swallows the call, so later resets
		// still use it.
		_currentEntity = entity;

		// Example: armed at 10.00 s and called at 10.15 s gives 0.15 < 0.2, so the flag is
		// consumed and nothing is shown. Called at 10.25 s instead, the buttons show; the flag
		// stays set but can no longer fall within the window.
		if(_avoidNextOpenButton && (Time.realtimeSinceStartup - _timeSetAvoidNextButton) < 0.2f){
			_avoidNextOpenButton = false;
			return;
		}

		if (_buildingButtons != null) {
			_buildingButtons.showButtons (entity, force);
		}
	}

	public void hideButtons() {
		if (_buildingButtons != null) {
			if (_buildingButtons.isShowingButtons())
				_buildingButtons.hideButtons();
		}
	}

	public void resetButtons(bool force = false){

		hideButtons ();
		// Suppression is cleared for this call only, so a reset always reshows the buttons. It is
		// then restored, so a pending avoidNextOpenButton still applies to the next normal
		// showButtons.
		bool tmp = _avoidNextOpenButton;
		_avoidNextOpenButton = false;
		showButtons (_currentEntity, force);
		_avoidNextOpenButton = tmp;
	}

	public void checkShowButtons(){
		
		// Calling showButtons again for the current entity refreshes the visible buttons. Nothing
		// happens when they are hidden.
		if (_buildingButtons.isShowingButtons()) {
			_buildingButtons.showButtons (_currentEntity);
		}
	}

	public void handleFinishAnyProduction(int buildingID, Productions.Production production){
		// The buttons are rebuilt only when they are showing for the building whose production
		// finished.
		if (_buildingButtons.isShowingButtons() && _currentEntity.getID () == buildingID) {
			resetButtons ();
		}
	}
	
	/// <summary>
	/// Returns false only when the dialog manager refuses the dialog for this button and entity.
	/// With no dialog manager, it returns true without showing anything.
	/// </summary>
	public bool showBuildingDialog(GUIBuildingButton button) {
		if (_dialogs != null) {
			if (_dialogs.showDialog (button, _currentEntity)) {

				if (_buildingButtons.isShowingButtons ())
					_buildingButtons.hideButtons (false);

				setSomePopUpOpen (true);
			}else{
				return false;
			}
		}

		return true;
	}
	public void hideDialog() {
		if (_buildingButtons != null) {
			// Restores the action buttons for the current entity once no popup remains open.
			if (_buildingButtons.isShowingButtons() && !isSomePopUpOpen() ) {
				showButtons(_currentEntity);
			}
		}
	}

	public void showAttackHistory(){

		if (_attackHistory != null) {
			//Hide BH_UD
			if (_buildingButtons.isShowingButtons()){
				_buildingButtons.hideButtons(false);
			}

			_attackHistory.show (true);
			setSomePopUpOpen (true);
		}
	}

	public void showItemDialog(){
		
		if (_itemDialog != null) {
			//Hide BH_UD
			if (_buildingButtons.isShowingButtons()){
				_buildingButtons.hideButtons(false);
			}
			
			_itemDialog.show(true);
			setSomePopUpOpen(true);
		}
	}

	public void showActiveItemDialog(){
		
		if (_activeItemDialog != null) {
			//Hide BH_UD
			if (_buildingButtons.isShowingButtons()){
				_buildingButtons.hideButtons(false);
			}
			
			_activeItemDialog.show(true);
			setSomePopUpOpen(true);
		}
	}
	
	public void showQuestDialog(){
		if (_chInfoDialog != null) {
			_chInfoDialog.show(true);
			setSomePopUpOpen(true);
		}
	}

	public void openDialog(Dialogs dialog, ICommonModel commonModel = null){
		openDialog(dialog.ToString(), commonModel);
	}

	public void openDialog(string typeStr){
		openDialog (typeStr, null);
	}

	/// <summary>
	/// Names that lack "GUI" anywhere get it as a prefix, and the type is then resolved by name.
	/// The first registered element whose exact runtime type matches is shown; subclasses do not
	/// match.
	/// </summary>
	public void openDialog(string typeStr, ICommonModel commonModel){
		if (!typeStr.Contains ("GUI")) {
			typeStr = "GUI" + typeStr;
		}

		Type type = Type.GetType (typeStr);
		if (type == null) {
			Debug.Log ("Dialog Type: " + typeStr + ", not found");
			return;
		}

		GUIElement dialog = null;
		for (int i = 0; dialog == null && i < _GUIElements.Count; ++i) {
			if(_GUIElements[i].GetType().Equals(type)){
				dialog = _GUIElements[i];
			}
		}

		if (dialog != null) {
			//Hide BH_UD
			if (_buildingButtons.isShowingButtons()){
				_buildingButtons.hideButtons(false);
			}

			// Only info dialogs receive the model. Other dialog types never see commonModel, and a
			// null model is passed through unchanged.
			if(dialog is GUIInfoDataDialog){
				(dialog as GUIInfoDataDialog).setCommonModel(commonModel);
			}
			dialog.show(true);

			setSomePopUpOpen(true);
		}
	}

	public void showConfirmationDialog(GUIConfirmationDialogInfo info){
		
		// The flag is raised before the dialog is shown. When BothGUIManager has no confirmation
		// dialog, the only effect is a log message.
		if ( Singleton<BothGUIManager>.instance.getConfirmationDialog () != null) {
			setSomePopUpOpen (true);
			
			//Hide BH_UD
			if (_buildingButtons.isShowingButtons()){
				_buildingButtons.hideButtons(false);
			}
			
			Singleton<BothGUIManager>.Instance.showConfirmationDialog (info);
		} else {
			Debug.Log ("confirmation dialog disable");
		}
	}
	
	public void showGemDialog(){
		if (_gemDialog != null) {
			//Hide BH_UD
			if (_buildingButtons.isShowingButtons()){
				_buildingButtons.hideButtons(false);
			}
			
			_gemDialog.show(true);
			setSomePopUpOpen(true);
		}
		
	}

	public void clickInHomekbutton() {
		// Ignored during a scene load. Otherwise the big map is pointed at the main player's cell,
		// that node's selection is cleared and the camera stops following before the player's own
		// state loads.
		if(Singleton<SceneManager>.Instance.isLoadingScene()){
			return;
		}

		Point cell = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getMapCell();

		Singleton<BigMap>.Instance.getBigMapRefresh().goingToBigMapTargetCell(cell);
		Singleton<TouchController>.Instance.getTouchOnBigMap ().removeNodeSelection(cell);
		
		Camera.main.GetComponent<TouchCameraInertiaTest>().stopFollow();

		// During the tutorial, the director is notified before the load starts, but only if it is
		// present in the scene.
		if (Singleton<GameInfo>.Instance.playingTutorial) {
			var tutorial = GameObject.Find ("TutorialDirector");
			if (tutorial != null) {
				tutorial.GetComponent<TutorialDirector> ().onFinishBigMap ();
			}
		}

        Singleton<SceneManager>.Instance.loadMainPlayerGameState();
	}

	public void clickInAttackbutton() {
	}

	public void clickInMapButton() {
		if(Singleton<SceneManager>.instance.isLoadingScene()){
			return;
		}
		// Selections are cleared and any building still being created is deleted, but only when
		// the battle map touch object exists.
		GameObject touchBattleMap = GameObject.Find ("TouchOnBattleMapEntity");
		if (touchBattleMap != null) {
			touchBattleMap.GetComponent<TouchOnBattleMapEntity>().unselectAll();
			BuildingManager.Instance.deleteBuildingIfCreating();
		}

		// The target cell is handed to the big map before the scene load begins.
		Point cell = Singleton<BigMap>.Instance.getNodeCellToGoTo ();
		Singleton<BigMap>.Instance.gotoCellWhenBigMapOpens (cell);
		Singleton<SceneManager>.Instance.loadBigMapScene ();
	}

	public void onQuestLogHandler ()
	{
	}


	public void clickInGoToVillage() {
		if(Singleton<SceneManager>.instance.isLoadingScene()){
			return;
		}

		Point curCell = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getMapCell();
		// The camera position is converted to a big map grid cell. If it differs from the player's
		// cell, that node's selection is cleared and the view moves to the player's cell;
		// otherwise the player's node is selected.
		Point nodeCell = GridExtensions.worldSpaceToGridSpace(CSTransform.getPosition(Camera.main.transform), Constants.BIG_MAP_GRID_SPACE);

		if(curCell != nodeCell) {
			Singleton<TouchController>.Instance.getTouchOnBigMap().removeNodeSelection(curCell);
			BigMapExtensions.moveToCell(curCell);
		}
		else {
			Singleton<TouchController>.Instance.getTouchOnBigMap().selectNodeAt(curCell);
		}
	}

    public void clickInQuestButton() {
        Point mapCell = Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getMapCell();
        BigMapSectorRulesModel ruleModel = BigMapSectorRulesModel.getSectorRuleModel(mapCell);

        Quest curQuest = Singleton<DataPersistent>.instance.getMainPlayer().getChapterPerArea().getQuestSys().getCurQuest();
        QuestModel curQuestModel = curQuest.getQuestModel();

        string message = null;

        // These two checks reject a mismatch between the sector and the current quest: a volcano
        // sector with a non-volcano-boss quest, or the reverse. Either case shows its message in
        // red and stops.
        if (ruleModel.IsVolcano && !curQuestModel.IsVolcanoBoss) {
            message = TextModel.findByNameAndReplaceLbs(TID.TID_FIND_QUEST_NODE_BOSS_FAIL);
        }

        if (!ruleModel.IsVolcano && curQuestModel.IsVolcanoBoss) {
            message = TextModel.findByNameAndReplaceLbs(TID.TID_FIND_QUEST_NODE_VOLCANO_BOSS_FAIL);
        }

        if (message != null) {
            Singleton<BothGUIManager>.instance.showMessage(message, Color.red);
            return;
        }

        Point cell = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getMapCell();
        cell = cell.getClossestCellTo();

        // From the village, the cell and its node selection are queued and the big map scene is
        // loaded. On the big map, the view moves to the cell directly.
        if (Singleton<SceneManager>.instance.isVillage()) {
            Singleton<BigMap>.instance.gotoCellWhenBigMapOpens(cell);
            Singleton<TouchController>.instance.getTouchOnBigMap().selectNodeWhenLoads(cell);

            Singleton<SceneManager>.instance.loadBigMapScene();
            return;
        }
        Singleton<BigMap>.instance.getBigMapRefresh().goingToBigMapTargetCell(cell);

        cell.moveToCell();
    }

	public void setGUIChat (GUIChat chat){
		this._chat = chat;
	}
	
	/// <summary>
	/// Each call appends the shop to the element list and immediately refreshes its counts.
	/// </summary>
	public void setGUIShop(GUIShop shop) {
		this._GUIShop = shop;
		
		_GUIElements.Add (_GUIShop);

		updateShopData();
	}

	public void setGUIBuildingButtons(GUIBuildingButtonsManager buildingButtons){
		_buildingButtons = buildingButtons;
	}

	public void setGUIDialogManager(GUIBuildingDialogManager dialogManager){
		_dialogs = dialogManager;
		// All dialogs the manager owns join the element list, so they count toward the popup flag
		// and can be opened by type.
		_GUIElements.AddRange(_dialogs.getAllDialogs().ToArray());
	}

	public void setAttackHistory(GUIBattleLogDialog attackHistory){
		this._attackHistory = attackHistory;
		_GUIElements.Add (_attackHistory);
	}

	public void setItemDialog(GUIItemDialog itemDialog){
		this._itemDialog = itemDialog;
		_GUIElements.Add (_itemDialog);
	}

	public void setActiveItemDialog(GUIActiveItemDialog activeItemDialog){
		this._activeItemDialog = activeItemDialog;
		_GUIElements.Add (_activeItemDialog);
	}

	public void setGemDialog(GUIGemsDialog gemDialog){
		_gemDialog = gemDialog;
		_GUIElements.Add (_gemDialog);
	}

	public void setChapterInfoDialog(GUIChapterInfoDialog chInfoDialog) {
		_chInfoDialog = chInfoDialog;
		_GUIElements.Add (_chInfoDialog);
	}

	public void addGUIElement(GUIElement newElement){
		_GUIElements.Add (newElement);
	}
	public void removeGUIElement(GUIElement newElement){
		_GUIElements.Remove(newElement);
	}

	/// <summary>
	/// The lookup is by GameObject name, not by type, so it finds only elements whose object is
	/// named exactly as the enum value. Returns null when none matches.
	/// </summary>
	public GUIElement getGUIElementyByName(Dialogs dialog) {
		return getGUIElementyByName (Enum.GetName(typeof(Dialogs), dialog));
	}

	public GUIElement getGUIElementyByName(string name) {

		for (int i=0; i<_GUIElements.Count; ++i) {
			if (_GUIElements[i].name == name)  {
				return _GUIElements[i];
			}
		}
		return null;
	}

	public GUIChat getChat(){
		return _chat;
	}
	
	public GUIShop getGUIShop() {
		return _GUIShop;
	}

	public void createBuilding(ICommonModel commonModel) {
		
		BuildingManager.Instance.createNewEntity(commonModel);
		closeAllGUI();
	}
	
	public void upgradeBuilding(bool upgrade = true) {
		if (upgrade) {
			if (_currentEntity is Building || _currentEntity is Trap) {
				if (BuildingManager.Instance.checkUpgradeEntity (_currentEntity, false)) {
				}
			}
		}
	}

	/// <summary>
	/// When the main player lacks amountGems gems, this opens the gem dialog, hides the caller's
	/// element and returns false without spending. Example: asking for 50 gems while holding 30
	/// opens the dialog; holding 80 leaves 30.
	/// </summary>
	public bool spendGems(int amountGems, GUIElement element = null) {
		
		// Show shop dialog for gems
		if (!Requirements.instance.haveEnoughResource (EResource.GEMS, amountGems)) {
			showGemDialog();
			if(element != null){
				element.hide();
			}
			
			return false;
		}
		
		DataPersistent.instance.getMainPlayer().getResourceM().modifyCurrentValue(EResource.GEMS, -amountGems);
		
		return true;
	}

	public BattleMapGameEntity getCurrentEntity() {
		return _currentEntity;
	}

	public void avoidNextOpenButton(){

		_avoidNextOpenButton = true;
		_timeSetAvoidNextButton = Time.realtimeSinceStartup;
	}

	public void showSharedBuildingMoveArrow(BattleMapGameEntity battleMapEntity, bool selected){

		_sharedBuildingArrow.setupWith (battleMapEntity, selected);
	}

	public void showSharedConfirmationButtons(BattleMapGameEntity battleMapEntity, bool selected){

		_sharedConstructionButtons.setupWith (battleMapEntity, selected);
	}

	public void showSharedUpgradeBar(BattleMapGameEntity battleMapEntity, bool selected){

		// Selecting claims the first free slot, scanning from the end; if every slot is taken, the
		// entity gets no bar. Deselecting frees the slot bound to this entity. Selecting the same
		// entity twice here can claim two slots.
		if(selected){

			for (int i = (_sharedUpgradeBar.Length - 1); i >= 0; --i) {
				if(_sharedUpgradeBar[i].getBattleMapEntity() == null){
					_sharedUpgradeBar[i].setupWith (battleMapEntity, true);
					break;
				}
			}
		}else{

			for (int i = (_sharedUpgradeBar.Length - 1); i >= 0; --i) {
				if(_sharedUpgradeBar[i].getBattleMapEntity() == battleMapEntity){
					_sharedUpgradeBar[i].setupWith (battleMapEntity, false);
					break;
				}
			}
		}
	}

	public void showSharedRemoveBar(BattleMapGameEntity battleMapEntity, bool selected){

		if(selected){

			// The scan also stops at a slot already bound to this entity, which blocks a second
			// claim only if that slot is reached before a free one.
			for (int i = (_sharedRemoveBar.Length - 1); i >= 0; --i) {
				if(_sharedRemoveBar[i].getBattleMapEntity() == null){
					_sharedRemoveBar[i].setupWith (battleMapEntity, true);
					break;
				}
				if(_sharedRemoveBar[i].getBattleMapEntity() == battleMapEntity){
					break;
				}
			}
		}else{

			for (int i = (_sharedRemoveBar.Length - 1); i >= 0; --i) {
				if(_sharedRemoveBar[i].getBattleMapEntity() == battleMapEntity){
					_sharedRemoveBar[i].setupWith (battleMapEntity, false);
					break;
				}
			}
		}
	}
	
	public void showSharedRepairBar(BattleMapGameEntity battleMapEntity, bool selected){
		
		if(selected){
			
			// Follows the same slot rules as the remove bar: a free slot is claimed unless this
			// entity's slot comes first in the scan.
			for (int i = (_sharedRepairBar.Length - 1); i >= 0; --i) {
				if(_sharedRepairBar[i].getBattleMapEntity() == null){
					_sharedRepairBar[i].setupWith (battleMapEntity, true);
					break;
				}else if(_sharedRepairBar[i].getBattleMapEntity() == battleMapEntity){
					break;
				}
			}
		}else{
			
			for (int i = (_sharedRepairBar.Length - 1); i >= 0; --i) {
				if ( (_sharedRepairBar[i].getBattleMapEntity() == battleMapEntity) ) { 
					_sharedRepairBar[i].setupWith (battleMapEntity, false);
					break;
				}
			}
		}
	}

	public void showSharedNameText(BattleMapGameEntity battleMapEntity, bool selected){

		if(selected){
			
			for (int i = (_sharedBHUDNameText.Length - 1); i >= 0; --i) {
				if(_sharedBHUDNameText[i].getBattleMapEntity() == null){
					_sharedBHUDNameText[i].setupWith (battleMapEntity, true);
					break;
				}
			}
		}else{
			
			for (int i = (_sharedBHUDNameText.Length - 1); i >= 0; --i) {
				if(_sharedBHUDNameText[i].getBattleMapEntity() == battleMapEntity){
					_sharedBHUDNameText[i].setupWith (battleMapEntity, false);
					break;
				}
			}
		}
	}

	public BHUDName getCurrentSharedName(){

		// Returns the name from the first active and enabled slot, scanning from the end, or null
		// when there is none.
		for (int i = (_sharedBHUDNameText.Length - 1); i >= 0; --i) {
			if(_sharedBHUDNameText[i].isActiveAndEnabled){
				return _sharedBHUDNameText[i].getBHUDName();;
			}
		}

		return null;
	}

	public void showSharedLevelText(BattleMapGameEntity battleMapEntity, bool selected){

		if(selected){
			
			for (int i = (_sharedBHUDLevelText.Length - 1); i >= 0; --i) {
				if(_sharedBHUDLevelText[i].getBattleMapEntity() == null){
					_sharedBHUDLevelText[i].setupWith (battleMapEntity, true);
					break;
				}
			}
		}else{
			
			for (int i = (_sharedBHUDLevelText.Length - 1); i >= 0; --i) {
				if(_sharedBHUDLevelText[i].getBattleMapEntity() == battleMapEntity){
					_sharedBHUDLevelText[i].setupWith (battleMapEntity, false);
					break;
				}
			}
		}
	}

	public BHUDUpgradeBarParent[] getAllSharedUpgradeBar(){

		return _sharedUpgradeBar;
	}

	public BHUDRemoveBarParent[] getAllSharedRemoveBar(){
		
		
		return _sharedRemoveBar;
	}

	public BHUDRepairBarParent[] getAllSharedRepairBar(){
		
		
		return _sharedRepairBar;
	}

	public GUIAditionalGUIInfo getGuiInfoBubble(){
		return _guiInfo;
	}

	void OnDestroy(){
		// Handlers stay attached when the object is destroyed during a reload or an application
		// quit.
		if(StartGameFlow.reLoading || GameApplication.quitting){
			return;
		}
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= onBattleMapWasLoaded;
		Singleton<SceneManager>.Instance.OnQuestGuySceneWasLoaded -= onQuestGuySceneWasLoadedHandler;
	}
}
