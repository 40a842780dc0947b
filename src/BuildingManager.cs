/*
 * Drives the player's construction flow on the village map: placing a new building or trap,
 * upgrading, removing, repairing and bulk-upgrading walls, each gated by resource, builder and
 * placement checks. A check method records the entity and the kind of job in _currentEntity and
 * _state, or the wall totals in the _lastCost and _lastRes fields. It then either starts the job
 * or opens a dialog whose accept callback buys the shortfall with gems or finishes a busy builder,
 * and re-enters the same check so every gate runs again. It also keeps a per-TID count of
 * entities, rebuilt on each battle-map scene load and kept only in the village. Alongside this it
 * tests grid placement against map margins and other entities, spreads a stored resource amount
 * across storage buildings, and tracks the main base level, announcing changes through
 * OnTownLevelChange.
 */
using System;
using System.Collections.Generic;

using GarnoVik;

using UnityEngine;

using GarnoVik.Game;



public class BuildingManager : Singleton<BuildingManager>
{
	/// <summary>
	/// Kind of job the pending check is for; the shared purchase and free-builder callbacks read it
	/// to decide which check to run again.
	/// </summary>
	public enum BuildingMState
	{
		creating,
		upgrading,
		removing,
		repairing
	}

	/// <summary>
	/// Signature for OnTownLevelChange listeners, which receive the new main base level.
	/// </summary>
	public delegate void ChangeInTownHallLevel(int level);

	/// <summary>
	/// Raised by setMainBaseLevelUp after the stored level is set, so a handler calling
	/// getMainBaseLevel already sees the new value.
	/// </summary>
	public event BuildingManager.ChangeInTownHallLevel OnTownLevelChange;

	/// <summary>
	/// Set by checkUpgradeEntity, checkRemoveEntity and checkRepairEntity and read later by dialog
	/// callbacks, so it must still match _currentEntity when those callbacks run.
	/// </summary>
	private BuildingManager.BuildingMState _state;

	/// <summary>
	/// Entity count per TID in the village; filled by checkBuiltBuildings and
	/// incrementEntityCounter, lowered by removeEntityCount and read through getAmountBuilt.
	/// </summary>
	private Dictionary<TID, int> _amountUnitByTID;

	/// <summary>
	/// True while _currentEntity is a freshly created preview not yet confirmed;
	/// deleteCurrentEntity clears it and deleteBuildingIfCreating uses it to decide whether to
	/// destroy the entity.
	/// </summary>
	private bool _newEntity;

	/// <summary>
	/// Gem price of the last shortfall priced by notEnoughResource; shown on the dialog button by
	/// getGemsByCost and spent by the purchase callbacks.
	/// </summary>
	private int _gems;

	/// <summary>
	/// Created by init and set to null by onGameClose; notFreeBuilder reads it, so init must run
	/// first.
	/// </summary>
	private WorkersManager workersManager;

	private TouchOnBattleMapEntity _touchOnEntity;

	/// <summary>
	/// Entity the pending action concerns: the placement preview, or the target of an upgrade,
	/// removal or repair check.
	/// </summary>
	private BattleMapGameEntity _currentEntity;

	/// <summary>
	/// Entity whose job completes soonest, chosen by notFreeBuilder; freeBuilderAndContinue pays
	/// for and finishes it.
	/// </summary>
	private BattleMapGameEntity _lastEntity;

	/// <summary>
	/// Main base level, starting at 1; setMainBaseLevelUp changes it and raises the event.
	/// </summary>
	public int _currentLevelMainBase = 1;

	/// <summary>
	/// Picks free cells for new entities and is told the cell of the last placed wall before the
	/// next wall preview is created.
	/// </summary>
	private BuildingPositionSetup _buildingPosSetup;

	/// <summary>
	/// TIDs for which starting an upgrade or repair first calls avoidNextOpenButton on the GUI.
	/// </summary>
	private List<TID> _buildingNotShowWhenPopUpHide;

	/// <summary>
	/// Set when the shortfall dialog concerns the second resource, so the purchase callback prices
	/// the second cost; cleared once read and on cancel.
	/// </summary>
	private bool _checkSecondaryResources;

	/// <summary>
	/// Summed primary wall upgrade cost and its resource, filled by checkUpgradeWalls and reused by
	/// getResourceAndUpgradeWalls.
	/// </summary>
	private int _lastCost;

	private EResource _lastRes;

	/// <summary>
	/// Summed second wall upgrade cost; its resource defaults to STONES and is taken from the last
	/// scanned wall that has a second cost.
	/// </summary>
	private int _lastCost2;

	private EResource _lastRes2;

	/// <summary>
	/// True while the pending flow is a bulk wall upgrade; freeBuilderAndContinue then reruns
	/// checkUpgradeWalls instead of the single-entity checks.
	/// </summary>
	private bool _workingWithWalls;

	/// <summary>
	/// Finds the touch handler by scene object name and subscribes checkBuiltBuildings, so counts
	/// are rebuilt each time the battle map scene loads.
	/// </summary>
	private void Awake()
	{
		this._touchOnEntity = GameObject.Find("TouchOnBattleMapEntity").GetComponent<TouchOnBattleMapEntity>();
		this._amountUnitByTID = new Dictionary<TID, int>();
		this._buildingPosSetup = new BuildingPositionSetup();
		this._buildingNotShowWhenPopUpHide = new List<TID>();
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += new SceneManager.Loaded(this.checkBuiltBuildings);
	}

	/// <summary>
	/// Must run before any flow that reaches notFreeBuilder, which reads the workers manager.
	/// </summary>
	public void init(bool isVillage)
	{
		this.workersManager = new WorkersManager(isVillage);
	}

	/// <summary>
	/// Spawns a placement preview at a free cell on the defender team with a fresh admin id, shows
	/// confirm buttons and tints it by whether the spot is valid. The entity is not yet added to
	/// the battle map; addCurrentEntity does that when the player confirms.
	/// </summary>
	public BattleMapGameEntity createNewEntity(ICommonModel commonModel)
	{
		// An earlier unconfirmed preview is destroyed first, so only one preview exists at a time.
		if (this._newEntity && this._currentEntity != null)
		{
			this.deleteCurrentEntity();
		}
		Singleton<TouchController>.Instance.setState(TouchController.TouchState.CREATING_BUILDING, true);
		Point availableWorldPosition = this.getAvailableWorldPosition(commonModel);
		// Buildings and traps use different factory calls; a trap is built from its model row at
		// the given level.
		if (PathFinderExtensions.isAnyBuilding(commonModel.getTID()))
		{
			this._currentEntity = Singleton<BattleMap>.Instance.createBuilding(commonModel.getTID(), commonModel.getLevel(), availableWorldPosition, Singleton<BattleMap>.Instance.getDefenderTeam(), AdminID.getNextValidID());
		}
		else if (PathFinderExtensions.isAnyTrap(commonModel.getTID()))
		{
			this._currentEntity = Singleton<BattleMap>.Instance.createTrap(BaseModel<TrapModel>.getByTID(commonModel.getTID(), commonModel.getLevel()), availableWorldPosition, Singleton<BattleMap>.Instance.getDefenderTeam(), AdminID.getNextValidID(), false);
		}
		Singleton<GUIManager>.instance.showSharedConfirmationButtons(this._currentEntity, true);
		// Uses the same overlap and margin test as the later placement, passing the entity so it
		// is not compared with itself.
		this._currentEntity.getController().setCanBuild(this.checkIfCanBuild(this._currentEntity), 0f);
		this._touchOnEntity.setEntitySelect(this._currentEntity);
		this._newEntity = true;
		return this._currentEntity;
	}

	/// <summary>
	/// Confirms the preview. A normal entity must pass checkUpgradeEntity in creating mode, which
	/// charges and starts construction, or opens a dialog and returns false. A defense building
	/// that comes from an item skips the cost and builder checks and starts at once.
	/// </summary>
	public void addCurrentEntity()
	{
		bool fromItem = false;
		DefenseBuilding defenseBuilding = this._currentEntity as DefenseBuilding;
		if (defenseBuilding != null)
		{
			fromItem = defenseBuilding.isFromItem();
		}
		// On failure the preview stays and _newEntity stays true, so the dialog's accept path can
		// retry the confirmation.
		if (!fromItem && !this.checkUpgradeEntity(this._currentEntity, true))
		{
			return;
		}
		if (fromItem)
		{
			this.startUpgrade(this._currentEntity, true, true);
		}
		// Counting comes after the checks, so a refused placement is not counted.
		this.incrementEntityCounter(this._currentEntity.getCommonModel().getTID());
		Singleton<BattleMap>.Instance.addEntity(this._currentEntity);
		this._currentEntity.getController().setCanBuild(true, 0f);
		this._currentEntity.getController().setSelected(true, 0f);
		Singleton<TouchController>.Instance.setState(TouchController.TouchState.NONE, true);
		this._touchOnEntity.setEntitySelect(this._currentEntity);
		this._touchOnEntity.onEntityTick();
		Singleton<GUIManager>.Instance.updateShopData();
		// TID and cell are read here because _currentEntity is cleared below.
		bool placedWall = this._currentEntity.getCommonModel().getTID() == TID.TID_BUILDING_WALL;
		Point cell = this._currentEntity.cell;
		Singleton<GUIManager>.instance.showSharedConfirmationButtons(this._currentEntity, false);
		this._currentEntity = null;
		this._newEntity = false;
		// After a wall, another level 1 wall preview opens straight away while
		// haveEnoughBuildingAmount allows one, with the position setup told the cell just used.
		if (placedWall)
		{
			BuildingModel byTID = BaseModel<BuildingModel>.getByTID(TID.TID_BUILDING_WALL, 1);
			if (Singleton<Requirements>.Instance.haveEnoughBuildingAmount(byTID))
			{
				this._buildingPosSetup.lastWallConstructedAt(cell);
				this.createNewEntity(byTID);
			}
		}
	}

	/// <summary>
	/// Destroys the preview through its controller and returns touch to its normal state;
	/// _currentEntity keeps its reference.
	/// </summary>
	public void deleteCurrentEntity()
	{
		if (this._currentEntity != null)
		{
			this._currentEntity.getController().destroy();
			Singleton<TouchController>.Instance.setState(TouchController.TouchState.NONE, true);
		}
		this._newEntity = false;
	}

	/// <summary>
	/// Cancel path for dialogs: clears the second-resource flag, hides the move arrow and confirm
	/// buttons, and destroys the entity only if it is an unconfirmed preview, so a placed building
	/// under upgrade is left alone.
	/// </summary>
	public void deleteBuildingIfCreating()
	{
		this._checkSecondaryResources = false;
		Singleton<GUIManager>.instance.showSharedBuildingMoveArrow(this._currentEntity, false);
		Singleton<GUIManager>.instance.showSharedConfirmationButtons(this._currentEntity, false);
		if (this._newEntity)
		{
			this.deleteCurrentEntity();
		}
	}

	/// <summary>
	/// Removes a placed entity from the map and hides its shared HUD pieces. An entity still in its
	/// creating phase is uncounted, since incrementEntityCounter ran when it was placed.
	/// </summary>
	public void destroyEntity(BattleMapGameEntity battleMapEntity)
	{
		if (battleMapEntity.getController().isCreating())
		{
			this.removeEntityCount(battleMapEntity.getCommonModel().getTID());
		}
		if (Singleton<GUIManager>.Instance != null)
		{
			Singleton<GUIManager>.Instance.updateShopData();
			Singleton<GUIManager>.Instance.hideButtons();
		}
		Singleton<GUIManager>.instance.showSharedBuildingMoveArrow(null, false);
		Singleton<GUIManager>.instance.showSharedConfirmationButtons(battleMapEntity, false);
		Singleton<GUIManager>.instance.showSharedNameText(battleMapEntity, false);
		Singleton<GUIManager>.instance.showSharedLevelText(battleMapEntity, false);
		Singleton<GUIManager>.instance.showSharedUpgradeBar(battleMapEntity, false);
		Singleton<BattleMap>.Instance.removeEntity(battleMapEntity);
		battleMapEntity.destroy();
	}

	/// <summary>
	/// Gate for building or upgrading one entity, in order: first resource, second resource when
	/// its cost is above zero, free builder. The first failure opens a dialog whose accept callback
	/// buys or frees and calls this again; if all pass, work starts and true is returned. Example:
	/// with a cost of 500 and only 300 held, the shortfall dialog opens and the later gates are not
	/// checked.
	/// </summary>
	public bool checkUpgradeEntity(BattleMapGameEntity entity, bool creating = false)
	{
		this._workingWithWalls = false;
		// State and entity are stored before any gate, because every failure path hands off to a
		// callback that reads them.
		this._state = (creating ? BuildingManager.BuildingMState.creating : BuildingManager.BuildingMState.upgrading);
		this._currentEntity = entity;
		EResource resourceCost = entity.getCommonModel().getResourceCost();
		int cost;
		if (this._state == BuildingManager.BuildingMState.creating)
		{
			cost = entity.getCommonModel().getCost();
		}
		else
		{
			cost = entity.getCommonModel().getUpgradeCost();
		}
		if (!Singleton<Requirements>.Instance.haveEnoughResource(resourceCost, cost))
		{
			this.notEnoughResource(resourceCost, cost, new GUIConfirmationDialog.AcceptButton(this.getResourceAndUpgrade));
			return false;
		}
		// The second cost is read for the same mode; a second cost of zero skips this gate.
		if (this._state == BuildingManager.BuildingMState.creating)
		{
			cost = entity.getCommonModel().getCost2();
		}
		else
		{
			cost = entity.getCommonModel().getUpgradeCost2();
		}
		if (cost > 0)
		{
			resourceCost = entity.getCommonModel().getResourceCost2();
			if (!Singleton<Requirements>.Instance.haveEnoughResource(resourceCost, cost))
			{
				// Tells getResourceAndUpgrade to price the second cost and resource when buying.
				this._checkSecondaryResources = true;
				this.notEnoughResource(resourceCost, cost, new GUIConfirmationDialog.AcceptButton(this.getResourceAndUpgrade));
				return false;
			}
		}
		if (!Singleton<Requirements>.Instance.thereAreFreeBuilder())
		{
			this.notFreeBuilder(entity);
			return false;
		}
		this.startUpgrade(entity, creating, true);
		return true;
	}

	/// <summary>
	/// Starts the timed job through the controller, passing creating and sendCommand through.
	/// </summary>
	public void startUpgrade(BattleMapGameEntity entity, bool creating, bool sendCommand = true)
	{
		if (this._buildingNotShowWhenPopUpHide.Contains(entity.getCommonModel().getTID()))
		{
			Singleton<GUIManager>.Instance.avoidNextOpenButton();
		}
		entity.getController().beginUpgrade(creating, sendCommand);
	}

	/// <summary>
	/// Gate for removing an entity: forest blocking, town hall level, cost from getCost in
	/// getResourceCost, then a free builder. The first two failures only show a red message with no
	/// way to pay past them; the last two open the buy or builder dialog.
	/// </summary>
	public bool checkRemoveEntity(BattleMapGameEntity entity)
	{
		this._workingWithWalls = false;
		this._state = BuildingManager.BuildingMState.removing;
		EResource resourceCost = entity.getCommonModel().getResourceCost();
		int cost = entity.getCommonModel().getCost();
		this._currentEntity = entity;
		if (!Singleton<Requirements>.Instance.canRemoveEntityForestFull(entity))
		{
			string message = TextModel.findByNameAndReplaceLbs(TID.TID_CANT_REMOVE_FOREST_BLOCKED, new KeyValuePair<string, string>[0]);
			Singleton<BothGUIManager>.Instance.showMessage(message, Color.red);
			return false;
		}
		if (!Singleton<Requirements>.Instance.canRemoveEntityForestTHLevel(entity, this.getMainBaseLevel()))
		{
			// The required town hall level comes from the environment model and is substituted
			// into the message text.
			int townHallLevel = ((EnvironmentEntity)entity).envModel.TownHallLevel;
			KeyValuePair<string, string> item = new KeyValuePair<string, string>("<level>", townHallLevel.ToString());
			string message2 = TextModel.findByNameAndReplaceLbs(TID.TID_CANT_REMOVE_REQUIRES_TOWNHALL_LEVEL, new KeyValuePair<string, string>[]
			{
				item
			});
			Singleton<BothGUIManager>.Instance.showMessage(message2, Color.red);
			return false;
		}
		if (!Singleton<Requirements>.Instance.haveEnoughResource(resourceCost, cost))
		{
			this.notEnoughResource(resourceCost, cost, new GUIConfirmationDialog.AcceptButton(this.removeCallBack));
			return false;
		}
		if (!Singleton<Requirements>.Instance.thereAreFreeBuilder())
		{
			this.notFreeBuilder(entity);
			return false;
		}
		entity.getController().beginRemove();
		return true;
	}

	/// <summary>
	/// Prices the shortfall in gems and opens a one-button dialog; the price is kept in _gems so
	/// the button label and the accept callback agree. Example: cost 1000 with 700 held gives a
	/// diff of 300, which gemsForResource converts. Cancel always goes to deleteBuildingIfCreating.
	/// </summary>
	public void notEnoughResource(EResource res, int cost, GUIConfirmationDialog.AcceptButton onAccept)
	{
		int diff = cost - Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(res);
		this._gems = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().gemsForResource(res, diff);
		GUIConfirmationDialogInfo guiconfirmationDialogInfo = new GUIConfirmationDialogInfo();
		guiconfirmationDialogInfo.oneButton = true;
		guiconfirmationDialogInfo.headerText = TID.TID_BUY_MISSING_RESOURCE_HEADER;
		guiconfirmationDialogInfo.headerParameters.Add(new KeyValuePair<string, string>("<resource>", res.ToString()));
		guiconfirmationDialogInfo.mainText = TID.TID_BUY_MISSING_RESOURCE;
		guiconfirmationDialogInfo.mainTextParameters.Add(new KeyValuePair<string, string>("<resource>", res.ToString()));
		guiconfirmationDialogInfo.acceptMethod = onAccept;
		guiconfirmationDialogInfo.buttonAmountMethod = new GUIConfirmationDialog.UpdateButtonAmount(this.getGemsByCost);
		guiconfirmationDialogInfo.cancelMethod = new GUIConfirmationDialog.CancelButton(this.deleteBuildingIfCreating);
		Singleton<BothGUIManager>.Instance.showConfirmationDialog(guiconfirmationDialogInfo);
	}

	public int getGemsByCost()
	{
		return this._gems;
	}

	/// <summary>
	/// Accept callback for a checkUpgradeEntity shortfall. It picks the primary or second cost from
	/// _checkSecondaryResources and _state, refuses if storage could never hold that cost, charges
	/// gems, sends a buy command for the missing amount, adds it locally and resumes the pending
	/// flow. Resuming reruns the gates, so a second shortfall or a busy builder opens its own
	/// dialog.
	/// </summary>
	public void getResourceAndUpgrade()
	{
		if (Singleton<GUIManager>.Instance != null)
		{
			Singleton<GUIManager>.Instance.hideDialog();
		}
		EResource resource;
		ResourceModel resourceModel;
		int cost;
		if (!this._checkSecondaryResources)
		{
			resource = this._currentEntity.getCommonModel().getResourceCost();
			// The resource model is looked up by build-resource name to get the TID sent in the
			// buy command.
			resourceModel = BaseModel<ResourceModel>.FindByName(this._currentEntity.getCommonModel().getBuildResource(), 1);
			if (this._state == BuildingManager.BuildingMState.creating)
			{
				cost = this._currentEntity.getCommonModel().getCost();
			}
			else
			{
				cost = this._currentEntity.getCommonModel().getUpgradeCost();
			}
		}
		else
		{
			resource = this._currentEntity.getCommonModel().getResourceCost2();
			resourceModel = BaseModel<ResourceModel>.FindByName(this._currentEntity.getCommonModel().getBuildResource2(), 1);
			if (this._state == BuildingManager.BuildingMState.creating)
			{
				cost = this._currentEntity.getCommonModel().getCost2();
			}
			else
			{
				cost = this._currentEntity.getCommonModel().getUpgradeCost2();
			}
			this._checkSecondaryResources = false;
		}
		// When storage cannot hold the full cost, buying cannot help: a creating preview is
		// removed and a message shown.
		if (!Singleton<Requirements>.Instance.haveEnoughResourceMaximum(resource, cost))
		{
			if (this._state == BuildingManager.BuildingMState.creating)
			{
				this.deleteCurrentEntity();
			}
			if (Singleton<GUIManager>.Instance != null)
			{
				string message = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_UPGRADE_MAX_STORAGE, new KeyValuePair<string, string>[0]);
				Singleton<BothGUIManager>.Instance.showMessage(message, Color.red);
			}
			return;
		}
		// Missing gems are not bought with gems: their price is the whole cost, which the player does not hold, so
		// spendGems opens the gems dialog.
		if (!Singleton<GUIManager>.Instance.spendGems((resource == EResource.GEMS) ? cost : this._gems, null))
		{
			this.deleteBuildingIfCreating();
			return;
		}
		// Computed before the local add below, so afterwards the player holds exactly the cost;
		// with cost 1000 and 700 held, 300 is sent and added.
		int missing = cost - Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(resource);
		GarnoVik.Game.Client.sendCmd(CMD.BuyResources, this, new string[]
		{
			((int)resourceModel.TID).ToString(),
			missing.ToString()
		});
		Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(resource, missing, null);
		// A preview still pre-creating is confirmed through addCurrentEntity, which runs the
		// creating check itself; otherwise the check for the current job runs again.
		bool preCreating = this._currentEntity.getController().isPreCreating();
		if (!preCreating && (this._state == BuildingManager.BuildingMState.creating || this._state == BuildingManager.BuildingMState.upgrading))
		{
			this.checkUpgradeEntity(this._currentEntity, this._state == BuildingManager.BuildingMState.creating);
		}
		else if (this._state == BuildingManager.BuildingMState.removing)
		{
			this.checkRemoveEntity(this._currentEntity);
		}
		else if (preCreating)
		{
			this.addCurrentEntity();
		}
	}

	/// <summary>
	/// Bulk upgrade of the selected walls. It sums the costs of each wall below its last level
	/// whose next level's town hall requirement is met, runs the single-upgrade gates on those
	/// totals, then asks for confirmation. Example: three walls at 5000 each with one at max level
	/// gives _lastCost 10000. At least one wall must be selected, since the first sets the primary
	/// resource.
	/// </summary>
	public bool checkUpgradeWalls()
	{
		this._workingWithWalls = true;
		List<Wall> wallsSelected = Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection().getWallsSelected();
		// The primary resource comes from the first selected wall alone and is used for every
		// wall's primary cost.
		this._lastRes = wallsSelected[0].getCommonModel().getResourceCost();
		this._lastRes2 = EResource.STONES;
		this._lastCost = 0;
		this._lastCost2 = 0;
		int mainBaseLevel = Singleton<BuildingManager>.Instance.getMainBaseLevel();
		for (int i = wallsSelected.Count - 1; i >= 0; i--)
		{
			if (wallsSelected[i].getCommonModel().getLastLevel().getLevel() != wallsSelected[i].getCommonModel().getLevel() && wallsSelected[i].getCommonModel().getNextLevel().getTHLevel() <= mainBaseLevel)
			{
				this._lastCost += wallsSelected[i].getCommonModel().getUpgradeCost();
				this._lastCost2 += wallsSelected[i].getCommonModel().getUpgradeCost2();
				if (wallsSelected[i].getCommonModel().getUpgradeCost2() > 0)
				{
					this._lastRes2 = wallsSelected[i].getCommonModel().getResourceCost2();
				}
			}
		}
		// Nothing can be upgraded when each selected wall is at its last level or blocked by the
		// main base level.
		if (this._lastCost <= 0 && this._lastCost2 <= 0)
		{
			Singleton<BothGUIManager>.Instance.showMessage(TID.TID_TEXT_MSG_CANNOT_UPGRADE_SELECTED_WALLS, Color.red, new string[0]);
			return false;
		}
		if (!Singleton<Requirements>.Instance.haveEnoughResource(this._lastRes, this._lastCost))
		{
			this.notEnoughResource(this._lastRes, this._lastCost, new GUIConfirmationDialog.AcceptButton(this.getResourceAndUpgradeWalls));
			return false;
		}
		if (this._lastCost2 > 0 && !Singleton<Requirements>.Instance.haveEnoughResource(this._lastRes2, this._lastCost2))
		{
			this._checkSecondaryResources = true;
			this.notEnoughResource(this._lastRes2, this._lastCost2, new GUIConfirmationDialog.AcceptButton(this.getResourceAndUpgradeWalls));
			return false;
		}
		if (!Singleton<Requirements>.Instance.thereAreFreeBuilder())
		{
			this.notFreeBuilder(null);
			return false;
		}
		// All gates passed; work starts only when the player accepts, with one or two resource
		// totals shown in the text.
		GUIConfirmationDialogInfo guiconfirmationDialogInfo = new GUIConfirmationDialogInfo();
		guiconfirmationDialogInfo.headerText = TID.TID_UPGRADE_MULTIPLE_WALLS_CONFIRM_HEADER;
		List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
		list.Add(new KeyValuePair<string, string>("<current>", this._lastCost.ToString()));
		list.Add(new KeyValuePair<string, string>("<name>", ResourceManager.EresourceToString(this._lastRes)));
		if (this._lastCost2 <= 0)
		{
			guiconfirmationDialogInfo.mainText = TID.TID_UPGRADE_MULTIPLE_WALLS_CONFIRM_ONE_RESOURCE;
		}
		else
		{
			list.Add(new KeyValuePair<string, string>("<count>", this._lastCost2.ToString()));
			list.Add(new KeyValuePair<string, string>("<name1>", ResourceManager.EresourceToString(this._lastRes2)));
			guiconfirmationDialogInfo.mainText = TID.TID_UPGRADE_MULTIPLE_WALLS_CONFIRM_TWO_RESOURCE;
		}
		guiconfirmationDialogInfo.mainTextParameters = list;
		guiconfirmationDialogInfo.oneButton = false;
		guiconfirmationDialogInfo.acceptMethod = new GUIConfirmationDialog.AcceptButton(this.acceptUpgradeMultipleWalls);
		Singleton<BothGUIManager>.instance.showConfirmationDialog(guiconfirmationDialogInfo);
		return true;
	}

	/// <summary>
	/// Levels up every wall the selection reports as upgradable, locally and at once, then sends
	/// one command listing their ids as a JSON array and refreshes the buttons and the upgradable
	/// set.
	/// </summary>
	private void acceptUpgradeMultipleWalls()
	{
		List<Wall> wallsSelectedCanBeUpgraded = Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection().getWallsSelectedCanBeUpgraded();
		SimpleJSON.JSONArray jsonarray = new SimpleJSON.JSONArray();
		for (int i = wallsSelectedCanBeUpgraded.Count - 1; i >= 0; i--)
		{
			this.upgradeSingleWall(wallsSelectedCanBeUpgraded[i]);
			jsonarray.Add(wallsSelectedCanBeUpgraded[i].getID().ToString());
		}
		GarnoVik.Game.CMD cmd = CMD.UpgradeMultipleBuildings;
		GarnoVik.Game.Client.sendCmd(cmd, new string[]
		{
			jsonarray.ToString()
		});
		Singleton<GUIManager>.Instance.resetButtons(true);
		Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection().updateWallsCanBeUpgraded();
	}

	/// <summary>
	/// Completes one wall upgrade with no build time: grants the new level's construction XP, fires
	/// the finish listeners and a trigger, and deducts the costs read before the level-up.
	/// </summary>
	private void upgradeSingleWall(Wall wall)
	{
		// Costs are read before entityLevelUp changes the model's level.
		int upgradeCost = wall.getCommonModel().getUpgradeCost();
		int upgradeCost2 = wall.getCommonModel().getUpgradeCost2();
		int totalUpgradeInSec = wall.getCommonModel().getNextLevel().getTotalUpgradeInSec();
		wall.entityLevelUp();
		int constructionXP = wall.getCommonModel().getConstructionXP();
		if (constructionXP != 0)
		{
			Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(EResource.EXPERIENCE, constructionXP, wall);
		}
		wall.getController().getListeners().executeFinishUpgradeListener(true);
		Singleton<DataPersistent>.Instance.getMainPlayer().getTriggerSys().trigger(1048576, string.Empty, -1, -1);
		EResource resourceCost = wall.getCommonModel().getResourceCost();
		Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(resourceCost, -upgradeCost, null);
		if (upgradeCost2 > 0)
		{
			resourceCost = wall.getCommonModel().getResourceCost2();
			Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(resourceCost, -upgradeCost2, null);
		}
	}

	/// <summary>
	/// Accept callback for a wall shortfall: same pattern as getResourceAndUpgrade but priced from
	/// the stored totals, ending by rerunning checkUpgradeWalls, which may show another shortfall,
	/// the builder dialog or the confirmation.
	/// </summary>
	private void getResourceAndUpgradeWalls()
	{
		if (Singleton<GUIManager>.Instance != null)
		{
			Singleton<GUIManager>.Instance.hideDialog();
		}
		int cost = (!this._checkSecondaryResources) ? this._lastCost : this._lastCost2;
		EResource resource = (!this._checkSecondaryResources) ? this._lastRes : this._lastRes2;
		// The flag is cleared before the storage check, so a refusal also resets it.
		this._checkSecondaryResources = false;
		if (!Singleton<Requirements>.Instance.haveEnoughResourceMaximum(resource, cost))
		{
			if (Singleton<GUIManager>.Instance != null)
			{
				string message = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_UPGRADE_MAX_STORAGE, new KeyValuePair<string, string>[0]);
				Singleton<BothGUIManager>.Instance.showMessage(message, Color.red);
			}
			return;
		}
		// Pays the gem price computed by notEnoughResource for this shortfall.
		if (!Singleton<GUIManager>.Instance.spendGems(this._gems, null))
		{
			this.deleteBuildingIfCreating();
			return;
		}
		int missing = cost - Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(resource);
		GarnoVik.Game.Client.sendCmd(CMD.BuyResources, this, new string[]
		{
			ResourceManager.EResourceToTID(resource).ToStringAsInt(),
			missing.ToString()
		});
		Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(resource, missing, null);
		this.checkUpgradeWalls();
	}

	/// <summary>
	/// Accept callback for a removal shortfall: buys the missing amount, reruns checkRemoveEntity
	/// and shows the entity's buttons again.
	/// </summary>
	public void removeCallBack()
	{
		if (Singleton<GUIManager>.Instance != null)
		{
			Singleton<GUIManager>.Instance.hideDialog();
		}
		EResource resource = this._currentEntity.getCommonModel().getResourceCost();
		ResourceModel resourceModel = BaseModel<ResourceModel>.FindByName(this._currentEntity.getCommonModel().getResourceCostStr(), 1);
		int cost = this._currentEntity.getCommonModel().getCost();
		if (!Singleton<Requirements>.Instance.haveEnoughResourceMaximum(resource, cost))
		{
			if (Singleton<GUIManager>.Instance != null)
			{
				string message = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_UPGRADE_MAX_STORAGE, new KeyValuePair<string, string>[0]);
				Singleton<BothGUIManager>.Instance.showMessage(message, Color.red);
			}
			return;
		}
		if (!Singleton<GUIManager>.Instance.spendGems(this._gems, null))
		{
			this.deleteBuildingIfCreating();
			return;
		}
		int missing = cost - Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(resource);
		GarnoVik.Game.Client.sendCmd(CMD.BuyResources, this, new string[]
		{
			((int)resourceModel.TID).ToString(),
			missing.ToString()
		});
		Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(resource, missing, null);
		this.checkRemoveEntity(this._currentEntity);
		Singleton<GUIManager>.Instance.showButtons(this._currentEntity, false);
	}

	/// <summary>
	/// Offers to finish the job that completes soonest. The dialog text and button amount are bound
	/// to that entity's getCostToFinishNow, so they refresh while the dialog stays open.
	/// </summary>
	public void notFreeBuilder(BattleMapGameEntity entity)
	{
		this._lastEntity = this.getWorkersManager().getEntityWithMinCompleteTime();
		GUIConfirmationDialogInfo guiconfirmationDialogInfo = new GUIConfirmationDialogInfo();
		guiconfirmationDialogInfo.headerText = TID.TID_BUILDER_BUSY_HEADER;
		int costToFinishNow = this._lastEntity.getController().getCostToFinishNow();
		guiconfirmationDialogInfo.mainText = TID.TID_BUILDER_BUSY;
		guiconfirmationDialogInfo.mainTextParameters.Add(new KeyValuePair<string, string>("<numberToUpdate>", costToFinishNow.ToString()));
		guiconfirmationDialogInfo.updateText = true;
		guiconfirmationDialogInfo.methodUpdateText = new GUIConfirmationDialog.UpdateButtonAmount(this._lastEntity.getController().getCostToFinishNow);
		guiconfirmationDialogInfo.buttonAmountMethod = new GUIConfirmationDialog.UpdateButtonAmount(this._lastEntity.getController().getCostToFinishNow);
		guiconfirmationDialogInfo.acceptMethod = new GUIConfirmationDialog.AcceptButton(this.freeBuilderAndContinue);
		guiconfirmationDialogInfo.cancelMethod = new GUIConfirmationDialog.CancelButton(this.cancelInfoDialog);
		Singleton<GUIManager>.instance.showConfirmationDialog(guiconfirmationDialogInfo);
	}

	/// <summary>
	/// Cancel for the builder dialog: hides confirm buttons and discards a pending preview.
	/// </summary>
	private void cancelInfoDialog()
	{
		Singleton<GUIManager>.instance.showSharedConfirmationButtons(this._currentEntity, false);
		this.deleteBuildingIfCreating();
	}

	/// <summary>
	/// Pays gems for the soonest job's remaining time, finishes it, then resumes the pending flow,
	/// tested in this order: walls, create or upgrade, remove, pre-creating preview, repair. If the
	/// gem spend fails, nothing else happens.
	/// </summary>
	public void freeBuilderAndContinue()
	{
		// The price is recomputed from the remaining time at accept, not taken from the amount
		// shown in the dialog.
		int cost = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().gemsForTime(this._lastEntity.getController().getRemainingTime());
		if (!Singleton<GUIManager>.Instance.spendGems(cost, null))
		{
			return;
		}
		this._lastEntity.getController().finishNow();
		if (this._workingWithWalls)
		{
			this.checkUpgradeWalls();
			return;
		}
		bool preCreating = this._currentEntity.getController().isPreCreating();
		if (!preCreating && (this._state == BuildingManager.BuildingMState.creating || this._state == BuildingManager.BuildingMState.upgrading))
		{
			this.checkUpgradeEntity(this._currentEntity, this._state == BuildingManager.BuildingMState.creating);
			return;
		}
		if (this._state == BuildingManager.BuildingMState.removing)
		{
			this.checkRemoveEntity(this._currentEntity);
			return;
		}
		if (preCreating)
		{
			this.addCurrentEntity();
			return;
		}
		if (this._state == BuildingManager.BuildingMState.repairing)
		{
			this.checkRepairEntity(this._currentEntity);
		}
	}

	/// <summary>
	/// Gate for repairing a building: the model's RepairCost in the first level's resource, then a
	/// free builder, with the same dialog pattern as upgrades and getResourceAndRepair as the buy
	/// callback. The entity's model must be a BuildingModel.
	/// </summary>
	public bool checkRepairEntity(BattleMapGameEntity entity)
	{
		this._workingWithWalls = false;
		this._state = BuildingManager.BuildingMState.repairing;
		this._currentEntity = entity;
		BuildingModel buildingModel = entity.getCommonModel() as BuildingModel;
		EResource resourceCost = buildingModel.getBMFirstLevel().getResourceCost();
		int repairCost = buildingModel.RepairCost;
		if (!Singleton<Requirements>.Instance.haveEnoughResource(resourceCost, repairCost))
		{
			this.notEnoughResource(resourceCost, repairCost, new GUIConfirmationDialog.AcceptButton(this.getResourceAndRepair));
			return false;
		}
		if (!Singleton<Requirements>.Instance.thereAreFreeBuilder())
		{
			this.notFreeBuilder(entity);
			return false;
		}
		this.startRepair(entity, true);
		return true;
	}

	/// <summary>
	/// Starts the repair through the controller, first suppressing the next open button for listed
	/// TIDs as startUpgrade does.
	/// </summary>
	public void startRepair(BattleMapGameEntity entity, bool sendCommand = true)
	{
		if (this._buildingNotShowWhenPopUpHide.Contains(entity.getCommonModel().getTID()))
		{
			Singleton<GUIManager>.Instance.avoidNextOpenButton();
		}
		entity.getController().beginRepair();
	}

	/// <summary>
	/// Buys the missing repair resource at the stored gem price, adds it locally, then reruns
	/// checkRepairEntity.
	/// </summary>
	public void getResourceAndRepair()
	{
		if (Singleton<GUIManager>.Instance != null)
		{
			Singleton<GUIManager>.Instance.hideDialog();
		}
		BuildingModel buildingModel = this._currentEntity.getCommonModel() as BuildingModel;
		EResource resourceCost = buildingModel.getBMFirstLevel().getResourceCost();
		int repairCost = buildingModel.RepairCost;
		if (!Singleton<Requirements>.Instance.haveEnoughResourceMaximum(resourceCost, repairCost))
		{
			if (Singleton<GUIManager>.Instance != null)
			{
				string message = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_UPGRADE_MAX_STORAGE, new KeyValuePair<string, string>[0]);
				Singleton<BothGUIManager>.Instance.showMessage(message, Color.red);
			}
			return;
		}
		if (!Singleton<GUIManager>.Instance.spendGems(this._gems, null))
		{
			this.deleteBuildingIfCreating();
			return;
		}
		int missing = repairCost - Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(resourceCost);
		GarnoVik.Game.Client.sendCmd(CMD.BuyResources, this, new string[]
		{
			ResourceManager.EResourceToTID(resourceCost).ToStringAsInt(),
			missing.ToString()
		});
		Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(resourceCost, missing, null);
		this.checkRepairEntity(this._currentEntity);
	}

	/// <summary>
	/// Rebuilds the per-TID counts from what stands on the map after a scene load, in the village
	/// only; buildings that come from items are left out, while every trap counts.
	/// </summary>
	private void checkBuiltBuildings()
	{
		if (!Singleton<SceneManager>.Instance.isVillage())
		{
			return;
		}
		this._amountUnitByTID.Clear();
		foreach (Building building in Singleton<BattleMap>.Instance.getAllBuidings())
		{
			TID tid = building.getCommonModel().getTID();
			if (!ItemModel.isBuildingFromItem(tid))
			{
				this.incrementEntityCounter(tid);
			}
		}
		foreach (Trap trap in Singleton<BattleMap>.Instance.getAllTraps())
		{
			TID tid2 = trap.getCommonModel().getTID();
			this.incrementEntityCounter(tid2);
		}
	}

	/// <summary>
	/// Adds one for the TID, starting at 1 for a new key, then refreshes shop data so the shop
	/// reflects the count. Outside the village nothing is counted.
	/// </summary>
	public void incrementEntityCounter(TID buildingTid)
	{
		if (!Singleton<SceneManager>.Instance.isVillage())
		{
			return;
		}
		if (this._amountUnitByTID.ContainsKey(buildingTid))
		{
			int count = this._amountUnitByTID[buildingTid];
			count++;
			this._amountUnitByTID[buildingTid] = count;
		}
		else
		{
			this._amountUnitByTID.Add(buildingTid, 1);
		}
		if (Singleton<GUIManager>.Instance != null)
		{
			Singleton<GUIManager>.Instance.updateShopData();
		}
	}

	/// <summary>
	/// Returns zero for a TID that was never counted.
	/// </summary>
	public int getAmountBuilt(TID buildingTid)
	{
		int result = 0;
		if (this._amountUnitByTID.ContainsKey(buildingTid))
		{
			result = this._amountUnitByTID[buildingTid];
		}
		return result;
	}

	/// <summary>
	/// Subtracts one only for a TID already present; an absent TID stays absent.
	/// </summary>
	public void removeEntityCount(TID buildingTid)
	{
		int count;
		if (this._amountUnitByTID.TryGetValue(buildingTid, out count))
		{
			count--;
			this._amountUnitByTID[buildingTid] = count;
		}
	}

	/// <summary>
	/// Empties every storage of the resource and spreads amount over them again. Storages are
	/// sorted smallest capacity first and each gets an equal share; one that cannot take its share
	/// is filled to capacity and dropped, and the share is recomputed over the rest. Leftover units
	/// from flooring are then handed out one each. Resources without a storage TID are ignored.
	/// </summary>
	public void distributeResourcesAmoungStorages(EResource resource, int amount)
	{
		TID tidBuildingStorageByResource = this.getTidBuildingStorageByResource(resource);
		if (tidBuildingStorageByResource == TID.TID_NONE)
		{
			return;
		}
		IList<Building> allBuidingsByType = Singleton<BattleMap>.Instance.getAllBuidingsByType(tidBuildingStorageByResource);
		// The first town hall, if any and if its row gives it mana room, also holds mana, so it joins the storages as
		// one more target. The list returned by getAllBuidingsByType is added to in place.
		if (resource == EResource.MANA)
		{
			IList<Building> allBuidingsByType2 = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_TOWN_HALL);
			if (allBuidingsByType2.Count > 0 && allBuidingsByType2[0].buildingModel.MaxMana > 0)
			{
				allBuidingsByType.Add(allBuidingsByType2[0]);
			}
		}
		if (allBuidingsByType.Count == 0)
		{
			return;
		}
		List<BuildingResource> list = new List<BuildingResource>(allBuidingsByType.Count);
		int minCapacity = 2147483647;
		for (int i = 0; i < allBuidingsByType.Count; i++)
		{
			BuildingResource buildingResource = (BuildingResource)allBuidingsByType[i];
			Collector collector = buildingResource.getCollector();
			int maxCapacity = collector.getMaxCapacity();
			// Each collector is zeroed first, so the amount replaces what was stored rather than
			// adding to it.
			collector.setAmount(0);
			if (maxCapacity < minCapacity)
			{
				minCapacity = maxCapacity;
			}
			list.Add(buildingResource);
		}
		list.Sort(new Comparison<BuildingResource>(this.orderByCapacity));
		// Example: 1000 over capacities 200, 500 and 500 gives share 333; the 200 storage cannot
		// take it, is filled with 200 and dropped, leaving 800 over two storages at 400 each,
		// which both accept.
		int share = Mathf.FloorToInt((float)amount / (float)list.Count);
		// Bounds the loop: it breaks on the pass after the counter falls below zero, and a
		// negative counter afterwards logs an error.
		int triesLeft = 80;
		int index = 0;
		while (index < list.Count)
		{
			Collector collector = list[index].getCollector();
			if (collector.canAdd(share))
			{
				list[index].addToCollector(share, false);
				amount -= share;
				index++;
			}
			else
			{
				list[index].addToCollector(collector.getMaxCapacity(), false);
				amount -= collector.getMaxCapacity();
				list.RemoveAt(index);
				// The index is not advanced after a removal, because the next storage has moved
				// into this slot.
				share = Mathf.FloorToInt((float)amount / (float)list.Count);
			}
			if (triesLeft-- < 0)
			{
				break;
			}
		}
		if (triesLeft < 0)
		{
			Debug.LogError("error at distritube items");
		}
		// Gives any units left by flooring one each to storages from the front of the list,
		// smallest first.
		if (amount > 0)
		{
			int i = 0;
			while (amount > 0 && i < list.Count)
			{
				list[i].addToCollector(1, false);
				amount--;
				i++;
			}
		}
	}

	/// <summary>
	/// Ascending comparison by model level, in the shape List.Sort expects.
	/// </summary>
	private int orderByLevel(Building b1, Building b2)
	{
		if (b1.getCommonModel().getLevel() < b2.getCommonModel().getLevel())
		{
			return -1;
		}
		if (b1.getCommonModel().getLevel() > b2.getCommonModel().getLevel())
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Ascending by collector max capacity, so distribution meets the smallest storages first.
	/// </summary>
	private int orderByCapacity(BuildingResource b1, BuildingResource b2)
	{
		if (b1.getCollector().getMaxCapacity() < b2.getCollector().getMaxCapacity())
		{
			return -1;
		}
		if (b1.getCollector().getMaxCapacity() > b2.getCollector().getMaxCapacity())
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Maps a resource to its storage building TID; any other resource gives TID_NONE, which makes
	/// distribution do nothing.
	/// </summary>
	private TID getTidBuildingStorageByResource(EResource resource)
	{
		switch (resource)
		{
		case EResource.GOLD:
			return TID.TID_BUILDING_GOLD_STORAGE;
		case EResource.FOOD:
			return TID.TID_BUILDING_FOOD_STORAGE;
		case EResource.STONES:
			return TID.TID_BUILDING_STONE_STORAGE;
		case EResource.MANA:
			return TID.TID_BUILDING_MANA_STORAGE;
		default:
			return TID.TID_NONE;
		}
	}

	/// <summary>
	/// Tests the entity's own footprint at its current cell, passing itself so it is not counted as
	/// overlapping itself.
	/// </summary>
	public bool checkIfCanBuild(BattleMapGameEntity entity)
	{
		Point cell = entity.getCell();
		Point b = new Point(entity.width, entity.height);
		return this.checkIfCanBuild(cell, b, entity);
	}

	/// <summary>
	/// Placement test: army camps always pass; otherwise the footprint must lie inside the margins
	/// and overlap no other entity. Example: with 60 columns and width 3, x must be from 8 to 49; y
	/// must be from 28 to numRows minus height minus 8.
	/// </summary>
	public bool checkIfCanBuild(Point cellBuildSel, Point buildSelecSize, BattleMapGameEntity entityToCheck = null)
	{
		if (entityToCheck != null && entityToCheck.getCommonModel().getTID() == TID.TID_BUILDING_ARMY_CAMP)
		{
			return true;
		}
		int numCols = Constants.BATTLE_MAP_GRID_SPACE.numCols;
		int numRows = Constants.BATTLE_MAP_GRID_SPACE.numRows;
		if (cellBuildSel.x < 8 || cellBuildSel.y < 28 || cellBuildSel.x > numCols - buildSelecSize.x - 8 || cellBuildSel.y > numRows - buildSelecSize.y - 8)
		{
			return false;
		}
		IList<BattleMapGameEntity> allEntities = BattleMapGameEntity.getAllEntities();
		for (int i = 0; i < allEntities.Count; i++)
		{
			BattleMapGameEntity battleMapGameEntity = allEntities[i];
			// The entity under test is skipped so it does not collide with itself.
			if (!(entityToCheck == battleMapGameEntity))
			{
				Point cell = battleMapGameEntity.getCell();
				Point b = new Point(battleMapGameEntity.getWidth(), battleMapGameEntity.getHeight());
				if (TileUtils.cellGroupInCellGroup(cellBuildSel.x, cellBuildSel.y, buildSelecSize.x, buildSelecSize.y, cell.x, cell.y, b.x, b.y))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// The level is stored before the event is raised, so handlers read the new value.
	/// </summary>
	public void setMainBaseLevelUp(int level)
	{
		this._currentLevelMainBase = level;
		if (this.OnTownLevelChange != null)
		{
			this.OnTownLevelChange(level);
		}
	}

	public int getMainBaseLevel()
	{
		return this._currentLevelMainBase;
	}

	public BattleMapGameEntity getCurrentBuilding()
	{
		return this._currentEntity;
	}

	public WorkersManager getWorkersManager()
	{
		return this.workersManager;
	}

	public Point getAvailableWorldPosition(ICommonModel commonModel)
	{
		return this._buildingPosSetup.getAvaliableCell(commonModel);
	}

	/// <summary>
	/// Clears per-game state: empties counts, unbinds every shared upgrade and remove bar, and
	/// drops the workers manager, so init must run again before any builder check.
	/// </summary>
	public void onGameClose()
	{
		if (this._amountUnitByTID != null)
		{
			this._amountUnitByTID.Clear();
		}
		if (Singleton<GUIManager>.Instance)
		{
			BHUDUpgradeBarParent[] allSharedUpgradeBar = Singleton<GUIManager>.Instance.getAllSharedUpgradeBar();
			for (int i = 0; i < allSharedUpgradeBar.Length; i++)
			{
				allSharedUpgradeBar[i].setupWith(null, false);
			}
			BHUDRemoveBarParent[] allSharedRemoveBar = Singleton<GUIManager>.Instance.getAllSharedRemoveBar();
			for (int i = 0; i < allSharedRemoveBar.Length; i++)
			{
				allSharedRemoveBar[i].setupWith(null, false);
			}
		}
		this.workersManager = null;
	}
}
