using System;
using UnityEngine;
using GarnoVik.Game;

/// <summary>
/// The work state of one building, trap or scenery entity, on the entity's GameObject: placing a new
/// one (pre-creating), building it (creating), upgrading, removing scenery and repairing the town
/// hall, each with its completion timer (a BarHelper on the global planner), its builder and its
/// server command, plus the selection and can-build flags. Every change is announced through the
/// entity's BuildingControllerListeners. Costs, builders and commands apply in the village only; in
/// other scenes a loaded timer just runs out.
/// </summary>
public class BattleMapEntityController : MonoBehaviour
{
    private enum Work { None, Upgrade, Remove, Repair }

    private BattleMapGameEntity _entity;
    private BuildingControllerListeners _listeners;
    private BarHelper _barHelper;
    private RangeController _attackRange;
    private Work _work = Work.None;
    private bool _preCreating;
    private bool _creating;
    private bool _selected;
    private bool _canBuild = true;

    void Awake()
    {
        getListeners();
        _preCreating = isPlacingNew();
    }

    /// <summary>Binds the controller to the entity on its GameObject. A new entity being placed from the shop starts pre-creating.</summary>
    public void init()
    {
        _entity = GetComponent<BattleMapGameEntity>();
        if (_work == Work.None && !_creating)
            _preCreating = isPlacingNew();
    }

    /// <summary>True while BuildingManager places a new entity from the shop (it sets the touch state first).</summary>
    private static bool isPlacingNew()
    {
        return Singleton<SceneManager>.Instance.isVillage()
            && Singleton<TouchController>.Instance.getState() == TouchController.TouchState.CREATING_BUILDING;
    }

    public BuildingControllerListeners getListeners()
    {
        if (_listeners == null)
            _listeners = new BuildingControllerListeners(this);
        return _listeners;
    }

    public BattleMapGameEntity getBattleMapGameEntity()
    {
        if (_entity == null)
            _entity = GetComponent<BattleMapGameEntity>();
        return _entity;
    }

    public BarHelper getBarHelper() { return _barHelper; }

    /// <summary>The entity's range drawing (a RangeController below it), if it has one; shown while selected.</summary>
    public RangeController getAttackRangeRef()
    {
        if (_attackRange == null)
            _attackRange = GetComponentInChildren<RangeController>(true);
        return _attackRange;
    }

    #region state

    public bool isPreCreating() { return _preCreating; }
    /// <summary>Being built for the first time; this also counts as upgrading.</summary>
    public bool isCreating() { return _creating; }
    public bool isUpgrading() { return _work == Work.Upgrade; }
    public bool isRemoving() { return _work == Work.Remove; }
    public bool isRepairing() { return _work == Work.Repair; }
    public bool isSelected() { return _selected; }
    public bool canBuild() { return _canBuild; }

    /// <summary>Marks the upgrade as over without levelling up (the upgrade's end as a battle sees it).</summary>
    public void setUpgrading(bool upgrading)
    {
        if (upgrading)
        {
            _work = Work.Upgrade;
            return;
        }
        if (_work == Work.Upgrade)
            _work = Work.None;
        _creating = false;
    }

    /// <summary>
    /// Sets the selection and runs the selected listeners (after time seconds when time is above 0).
    /// A listener may refuse a selection (a collector tapped to collect): then it returns false and
    /// the entity stays unselected.
    /// </summary>
    public bool setSelected(bool selected, float time = 0f)
    {
        if (time > 0f)
        {
            getListeners().executeSelectedListenerInXSeconds(selected, time);
            return true;
        }
        _selected = selected;
        bool accepted = getListeners().executeSelectedListeners(selected);
        if (selected && !accepted)
            _selected = false;
        RangeController range = getAttackRangeRef();
        if (range != null)
            range.show(_selected);
        return accepted;
    }

    /// <summary>Sets whether the entity stands on a free spot and runs the can-build listeners.</summary>
    public bool setCanBuild(bool canBuild, float time = 0f)
    {
        _canBuild = canBuild;
        if (time > 0f)
        {
            getListeners().executeCanBuildListenerInXSeconds(canBuild, time);
            return true;
        }
        return getListeners().executeCanBuildListeners(canBuild);
    }

    #endregion

    #region upgrade

    /// <summary>
    /// Starts building (creating) or upgrading: takes the cost (not for a defense building from an item),
    /// a builder and, when sendCommand, tells the server; then the timer runs. A zero build time
    /// finishes at once.
    /// </summary>
    public void beginUpgrade(bool creating, bool sendCommand = true)
    {
        ICommonModel model = getBattleMapGameEntity().getCommonModel();
        ICommonModel target = creating ? model : model.getNextLevel();
        if (target == null)
            return;
        if (!isFromItem())
        {
            spend(model.getResourceCost(), creating ? model.getCost() : model.getUpgradeCost());
            spend(model.getResourceCost2(), creating ? model.getCost2() : model.getUpgradeCost2());
        }
        if (sendCommand)
        {
            CMD cmd = PathFinderExtensions.isAnyTrap(model.getTID()) ? CMD.UpgradeTrap : CMD.UpgradeBuilding;
            Client.sendCmd(cmd, _entity, _entity.getID().ToString(), ((int)model.getTID()).ToString(), target.getLevel().ToString(),
                _entity.getCell().x.ToString(), _entity.getCell().y.ToString());
        }
        int totalSec = target.getTotalUpgradeInSec();
        startUpgradeTimer(creating, SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + totalSec, totalSec);
        if (totalSec <= 0)
            finishUpgrade();
    }

    /// <summary>Resumes an upgrade (or, when isNotBuilt, a first build) loaded from the server, ending at completeTimeSec.</summary>
    public void continueToUpgrade(double completeTimeSec, bool isNotBuilt)
    {
        ICommonModel model = getBattleMapGameEntity().getCommonModel();
        ICommonModel target = isNotBuilt ? model : model.getNextLevel();
        startUpgradeTimer(isNotBuilt, completeTimeSec, target == null ? 0 : target.getTotalUpgradeInSec());
    }

    private void startUpgradeTimer(bool creating, double completeTimeSec, int totalSec)
    {
        _preCreating = false;
        _creating = creating;
        _work = Work.Upgrade;
        _barHelper = new BarHelper(finishUpgrade, completeTimeSec, totalSec);
        _barHelper.setCreating(creating);
        takeBuilder();
        if (isVillage())
            Singleton<GUIManager>.Instance.showSharedUpgradeBar(_entity, true);
        getListeners().executeStartUpgradeListener();
    }

    /// <summary>
    /// The upgrade's end: a level up (not for a first build), the builder back, the construction XP,
    /// then the finish listeners with true.
    /// </summary>
    private void finishUpgrade()
    {
        bool created = _creating;
        _work = Work.None;
        _creating = false;
        _barHelper = null;
        if (isVillage())
        {
            if (!created)
                _entity.entityLevelUp();
            freeBuilder();
            Player player = Singleton<DataPersistent>.Instance.getMainPlayer();
            int xp = _entity.getCommonModel().getConstructionXP();
            if (xp != 0)
                player.getResourceM().modifyCurrentValue(EResource.EXPERIENCE, xp);
            Vector2 pos = _entity.getCenter();
            Singleton<BattleMap>.Instance.addEffectAndPlay("Building Complete", 0f, pos.x, pos.y);
            Singleton<GUIManager>.Instance.showSharedUpgradeBar(_entity, false);
            player.getTriggerSys().trigger(1048576, string.Empty, -1, -1);
        }
        getListeners().executeFinishUpgradeListener(true);
        refreshGUI();
    }

    /// <summary>
    /// Stops the upgrade: half of its cost comes back and the builder is freed. A building that was
    /// being built for the first time is taken off the map.
    /// </summary>
    public void cancelUpgrade()
    {
        if (_work != Work.Upgrade)
            return;
        ICommonModel model = _entity.getCommonModel();
        bool created = _creating;
        if (!isFromItem())
        {
            refund(model.getResourceCost(), (created ? model.getCost() : model.getUpgradeCost()) / 2);
            refund(model.getResourceCost2(), (created ? model.getCost2() : model.getUpgradeCost2()) / 2);
        }
        CMD cmd = PathFinderExtensions.isAnyTrap(model.getTID()) ? CMD.CancelTrap : CMD.CancelConstruction;
        Client.sendCmd(cmd, _entity, _entity.getID().ToString());
        _work = Work.None;
        _barHelper = null;
        freeBuilder();
        Singleton<GUIManager>.Instance.showSharedUpgradeBar(_entity, false);
        getListeners().executeFinishUpgradeListener(false);
        if (created)
        {
            Singleton<BuildingManager>.Instance.destroyEntity(_entity);
            _creating = false;
            return;
        }
        refreshGUI();
    }

    #endregion

    #region remove

    /// <summary>Starts clearing a piece of scenery: its cost, a builder, the server command, then the timer.</summary>
    public void beginRemove()
    {
        ICommonModel model = getBattleMapGameEntity().getCommonModel();
        spend(model.getResourceCost(), model.getCost());
        Client.sendCmd(CMD.ClearObstacle, _entity, _entity.getID().ToString());
        int totalSec = model.getTotalUpgradeInSec();
        startRemoveTimer(SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + totalSec, totalSec);
        if (totalSec <= 0)
            finishRemove();
    }

    /// <summary>Resumes a clearing loaded from the server, ending at completeTimeSec.</summary>
    public void continueToRemove(double completeTimeSec)
    {
        startRemoveTimer(completeTimeSec, getBattleMapGameEntity().getCommonModel().getTotalUpgradeInSec());
    }

    private void startRemoveTimer(double completeTimeSec, int totalSec)
    {
        _work = Work.Remove;
        _barHelper = new BarHelper(finishRemove, completeTimeSec, totalSec);
        takeBuilder();
        if (isVillage())
            Singleton<GUIManager>.Instance.showSharedRemoveBar(_entity, true);
        getListeners().executeStartRemoveListener();
    }

    /// <summary>The clearing's end: the builder back, its XP, the finish listeners, then the scenery leaves the map.</summary>
    private void finishRemove()
    {
        _work = Work.None;
        _barHelper = null;
        if (isVillage())
        {
            freeBuilder();
            int xp = _entity.getCommonModel().getConstructionXP();
            if (xp != 0)
                Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(EResource.EXPERIENCE, xp);
            Singleton<GUIManager>.Instance.showSharedRemoveBar(_entity, false);
        }
        getListeners().executeFinishRemoveListener();
        if (isVillage())
        {
            if (_selected)
                Singleton<GUIManager>.Instance.hideButtons();
            Singleton<BuildingManager>.Instance.destroyEntity(_entity);
            Singleton<DataPersistent>.Instance.getMainPlayer().getTriggerSys().trigger(2097152, string.Empty, -1, -1);
        }
    }

    /// <summary>Stops the clearing: the whole cost comes back, since nothing was cleared.</summary>
    public void cancelRemove()
    {
        if (_work != Work.Remove)
            return;
        ICommonModel model = _entity.getCommonModel();
        refund(model.getResourceCost(), model.getCost());
        Client.sendCmd(CMD.CancelClearing, _entity, _entity.getID().ToString());
        _work = Work.None;
        _barHelper = null;
        freeBuilder();
        Singleton<GUIManager>.Instance.showSharedRemoveBar(_entity, false);
        getListeners().executeFinishRemoveListener();
        refreshGUI();
    }

    #endregion

    #region repair

    /// <summary>Starts repairing the town hall: the repair cost (in its first level's resource), a builder, the command, the timer.</summary>
    public void beginRepair()
    {
        BuildingModel model = (BuildingModel)getBattleMapGameEntity().getCommonModel();
        spend(model.getBMFirstLevel().getResourceCost(), model.RepairCost);
        Client.sendCmd(CMD.RepairTownHall, _entity, _entity.getID().ToString());
        int totalSec = model.getRepairTotalTime();
        startRepairTimer(SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + totalSec, totalSec);
        if (totalSec <= 0)
            finishRepair();
    }

    /// <summary>Resumes a repair loaded from the server, ending at completeTimeSec.</summary>
    public void continueToRepair(double completeTimeSec)
    {
        startRepairTimer(completeTimeSec, ((BuildingModel)getBattleMapGameEntity().getCommonModel()).getRepairTotalTime());
    }

    private void startRepairTimer(double completeTimeSec, int totalSec)
    {
        _work = Work.Repair;
        _barHelper = new BarHelper(finishRepair, completeTimeSec, totalSec);
        takeBuilder();
        if (isVillage())
            Singleton<GUIManager>.Instance.showSharedRepairBar(_entity, true);
        getListeners().executeStartRepairListener();
    }

    /// <summary>The repair's end: the town hall is back at full lives and the builder is free.</summary>
    private void finishRepair()
    {
        _work = Work.None;
        _barHelper = null;
        TownHall townHall = _entity as TownHall;
        if (townHall != null)
            townHall.setCurrentLifes(GlobalsModel.FindByName("MAX_TOWN_HALL_LIVES").NumberValue);
        if (isVillage())
        {
            freeBuilder();
            Singleton<GUIManager>.Instance.showSharedRepairBar(_entity, false);
        }
        getListeners().executeFinishRepairListener();
        refreshGUI();
    }

    /// <summary>Stops the repair: the whole repair cost comes back.</summary>
    public void cancelRepair()
    {
        if (_work != Work.Repair)
            return;
        BuildingModel model = (BuildingModel)_entity.getCommonModel();
        refund(model.getBMFirstLevel().getResourceCost(), model.RepairCost);
        Client.sendCmd(CMD.CancelRepair, _entity, _entity.getID().ToString());
        _work = Work.None;
        _barHelper = null;
        freeBuilder();
        Singleton<GUIManager>.Instance.showSharedRepairBar(_entity, false);
        getListeners().executeFinishRepairListener();
        refreshGUI();
    }

    #endregion

    #region timers

    /// <summary>Steps the running timer; it ends the work once the planner's time reaches it.</summary>
    public void update(float dt)
    {
        if (_barHelper != null)
            _barHelper.update(dt);
    }

    /// <summary>Seconds left of the running work (0 when idle or overdue).</summary>
    public float getRemainingTime()
    {
        if (_barHelper == null)
            return 0f;
        return Mathf.Max(0f, (float)SingletonEntity<GlobalTimePlanner>.Instance.remainingTimeSec(_barHelper.getCompletedTimeSec()));
    }

    /// <summary>Gems that finish the running work now.</summary>
    public int getCostToFinishNow()
    {
        return _barHelper == null ? 0 : GlobalsModel.getGemsForTime(getRemainingTime());
    }

    /// <summary>Ends the running work at once (the caller has paid the gems) and tells the server.</summary>
    public void finishNow()
    {
        if (_barHelper == null)
            return;
        string id = _entity.getID().ToString();
        switch (_work)
        {
            case Work.Upgrade:
                Client.sendCmd(PathFinderExtensions.isAnyTrap(_entity.getCommonModel().getTID()) ? CMD.FinishNowTrap : CMD.FinishNowBuilding, _entity, id);
                finishUpgrade();
                break;
            case Work.Remove:
                Client.sendCmd(CMD.FinishNowClearing, _entity, id);
                finishRemove();
                break;
            case Work.Repair:
                Client.sendCmd(CMD.FinishNowRepair, _entity, id);
                finishRepair();
                break;
        }
    }

    /// <summary>The entity and its timers were loaded from the server: runs the finish-load listeners.</summary>
    public void finishLoadFromServer()
    {
        _preCreating = false;
        getListeners().executeFinishLoadListener(true);
    }

    #endregion

    /// <summary>Takes the entity off the map (a placement given up, or a building from an item removed).</summary>
    public void destroy()
    {
        if (_work != Work.None)
        {
            freeBuilder();
            _work = Work.None;
            _barHelper = null;
        }
        Singleton<BuildingManager>.Instance.destroyEntity(getBattleMapGameEntity());
    }

    private bool isVillage()
    {
        return Singleton<SceneManager>.Instance.isVillage();
    }

    /// <summary>Only a defense building from an item skips the cost (BuildingManager.addCurrentEntity's rule).</summary>
    private bool isFromItem()
    {
        DefenseBuilding building = _entity as DefenseBuilding;
        return building != null && building.isFromItem();
    }

    private void spend(EResource resource, int amount)
    {
        if (amount > 0 && resource != EResource.SIZE && isVillage())
            Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(resource, -amount);
    }

    private void refund(EResource resource, int amount)
    {
        if (amount > 0 && resource != EResource.SIZE)
            Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(resource, amount);
    }

    private void takeBuilder()
    {
        WorkersManager workers = isVillage() ? Singleton<BuildingManager>.Instance.getWorkersManager() : null;
        if (workers != null)
            workers.addWork(_entity);
    }

    private void freeBuilder()
    {
        WorkersManager workers = Singleton<BuildingManager>.Instance.getWorkersManager();
        if (workers != null)
            workers.removeWork(_entity);
    }

    /// <summary>The entity's buttons follow its new state when it is the selected one.</summary>
    private void refreshGUI()
    {
        if (!isVillage())
            return;
        GUIManager gui = Singleton<GUIManager>.Instance;
        gui.updateShopData();
        if (_selected && gui.getCurrentEntity() == _entity)
            gui.resetButtons(true);
    }
}
