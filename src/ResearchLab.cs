/*
 * Runs one research at a time for the player's lab: it charges the cost, times the work with a
 * GlobalTimePlanner planner keyed by the building ID, and applies the level-up when the research
 * finishes. While the lab itself is upgrading, the research planner is unregistered and kept in
 * the inherited _timePlanner field. When the upgrade finishes, a new planner is built from the
 * remaining seconds. Subscribers learn about start, pause and finish through the three research
 * events. canResearchSomething scans units, spells and misc rows to say whether anything is both
 * unlocked and affordable.
 */
using UnityEngine;
using System.Collections.Generic;
using GarnoVik.Game;
using GarnoVik.Loading;


/// <summary>
/// Esta clase se encarga de controlar el estado del Research Lab y dar una forma de comunicarse con el mismo
/// </summary>
public class ResearchLab : Building
{
    /// <summary>
    /// UI or other dependents hook their own register and unregister callbacks here;
    /// onBattleMapSceneWasLoaded and OnDestroy fire them.
    /// </summary>
    public delegate void ListenersDependencies();
    public event ListenersDependencies OnRegisterListenersHandler = null;
    public event ListenersDependencies OnUnRegisterListenersHandler = null;


    /// <summary>
    /// True from startResearch until finishResearch, including while paused by an upgrade; the
    /// pause checks combine it with the controller state.
    /// </summary>
    private bool _researching;

    /// <summary>
    /// Model of the element being researched at its current level; getNextLevel on it gives the
    /// target level.
    /// </summary>
    private ICommonModel _elemntResearching;

    public delegate void TimePlannerDelegate(TID tid, TimePlanner time);
    public event TimePlannerDelegate OnResearchStart;

    public delegate void BoolDelegate(bool paused);
    public event BoolDelegate OnResearchPause;

    public delegate void EmptyDelegate();
    public event EmptyDelegate OnResearchFinish;

    /// <summary>
    /// Upgrade listeners are attached only in the village. The scene-loaded handler is subscribed
    /// in every scene but acts only in the village. If no scene is loading, the handler runs at
    /// once, so listeners are set up even when the load event has already passed.
    /// </summary>
    public override bool init(BattleMap world, BuildingModel buildingModel, Team team, Point cell, int level, int id)
    {
        bool Ok = base.init(world, buildingModel, team, cell, level, id);

        _researching = false;

        if (Singleton<SceneManager>.Instance.isVillage())
        {
            getController().getListeners().addStartUpgradeListener(new BuildingControllerListeners.StartUpgradeListener(startUpgrade));
            getController().getListeners().addFinishUpgradeListener(new BuildingControllerListeners.FinishUpgradeListener(finishUpgrade));
        }

        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += onBattleMapSceneWasLoaded;	

        if (!Singleton<SceneManager>.Instance.isLoadingScene())
        {
            onBattleMapSceneWasLoaded();
        }
        return Ok;
    }

    /// <summary>
    /// Pauses a running research when the building starts upgrading. It takes the live planner out
    /// of GlobalTimePlanner but keeps it in _timePlanner, so its remaining time can be read later
    /// by finishUpgrade or getTimePlannerOnPaused.
    /// </summary>
    private void startUpgrade()
    {
        if (_researching)
        {
            _timePlanner = SingletonEntity<GlobalTimePlanner>.Instance.findTimePlanner(getID());
            SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_timePlanner);

            if (OnResearchPause != null)
            {
                OnResearchPause(true);
            }
        }        
    }

    /// <summary>
    /// Resumes research after an upgrade, whether or not it succeeded. A new planner is created
    /// only when none is registered under this ID, so an already running one is never duplicated.
    /// Example: with 1200 remaining seconds saved at pause, the new planner starts now and runs
    /// 1200 seconds.
    /// </summary>
    private void finishUpgrade(bool finishOk)
    {
        if (_researching)
        {
            TimePlanner timePlaner = SingletonEntity<GlobalTimePlanner>.Instance.findTimePlanner(getID());
            if (timePlaner == null)
            {
                timePlaner = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(getID(), _timePlanner.remainingTotalTimeSec, new ResearchLabTimeFinish(this));

                if (OnResearchStart != null)
                {
                    OnResearchStart(getTIDResearching(), timePlaner);
                }

                // setTimePlanner receives the new planner, but _timePlanner still refers to the
                // old paused one.
                this.setTimePlanner(timePlaner);                
            }            
        }
    }

    /// <summary>
    /// Unregisters any existing listeners before registering again, so a repeated scene load does
    /// not attach them twice. Nothing is called unless a register handler exists.
    /// </summary>
    private void onBattleMapSceneWasLoaded()
    {
        if (Singleton<SceneManager>.Instance.isVillage())
        {
            if(this.OnRegisterListenersHandler != null)
            {
                if (this.OnUnRegisterListenersHandler != null)
                {
                    this.OnUnRegisterListenersHandler();
                }

                this.OnRegisterListenersHandler();
            }
        }
    }

    /// <summary>
    /// Reads costs and duration from the model before the network command is sent, then does the
    /// local work in the private overload. The command carries the building ID, the element TID,
    /// the next level and the research type.
    /// </summary>
    public void startResearch(ICommonModel model)
    {
        EResource resource = model.getResourceCost();
        int spend = model.getUpgradeCost();
        EResource resource2 = model.getResourceCost2();
        int spend2 = model.getUpgradeCost2();
        double totalSec = model.getTotalUpgradeInSec();

        this._elemntResearching = model;

        // Notify the network
        Client.sendCmd(CMD.Research, this, 
            this.getID().ToString(),
            ((int)model.getTID()).ToString(),
            model.getNextLevel().getLevel().ToString(),
            ((int)model.getTIDType()).ToString());

        startResearch(model.getTID(), resource, spend, resource2, spend2, totalSec);
    }

    /// <summary>
    /// Deducts the first cost unconditionally and the second only when it is positive. Example:
    /// cost 500 and cost2 0 take only 500 of res. It then marks the lab busy and registers a
    /// planner of totalSec seconds that finishes through ResearchLabTimeFinish. Listeners are told
    /// before setTimePlanner runs.
    /// </summary>
    private void startResearch(TID tid, EResource res, int cost, EResource res2, int cost2, double totalSec)
    {
        Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(res, -cost);

        if (cost2 > 0)
        {
            Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(res2, -cost2);
        }

        _researching = true;

        this._timePlanner = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(getID(), totalSec, new ResearchLabTimeFinish(this));

        if (OnResearchStart != null)
        {
            OnResearchStart(tid, _timePlanner);
        }

        this.setTimePlanner(_timePlanner);
    }

    /// <summary>
    /// Finishes the research now.
    /// </summary>
    /// <param name="finishNow">If set to <c>true</c> finish now.</param>
    /// <param name="gemsSpended">Gems spended.</param>
    public void finishResearch(bool finishNow, int gemsSpended = 0)
    {
        // The planner is removed first, so the timer cannot fire again once the research is
        // applied here.
        TimePlanner timePlaner = SingletonEntity<GlobalTimePlanner>.Instance.findTimePlanner(getID());
        SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(timePlaner);

        int xp = 0;
        xp = _elemntResearching.getConstructionXP();            

        // The target level is one above the element's current level. Example: a unit at level 3 is
        // set to level 4.
        int level = _elemntResearching.getLevel() + 1;

        // Notify the network
        if (finishNow)
        {
            CMD cmd = CMD.FinishNowResearch;
            Client.sendCmd(cmd, this,
                this.getID().ToString(),
                ((int)_elemntResearching.getTID()).ToString(),
                level.ToString(),
                ((int)_elemntResearching.getTIDType()).ToString());
        }

        // The applied effect depends on the element type. Attack units notify the attacking team,
        // defense units swap the model in matching defense buildings, and spells go to
        // upgradeSpell.
        if (_elemntResearching.getTIDType() == TID.TID_RESEARCH_TYPE_UNIT)
        {
            if (((UnitModel)_elemntResearching).UnitType == "Attack")
            {
                upgradeAttackUnit();
            }
            else
            {
                upgradeDefeseUnit();
            }

        }
        else if (_elemntResearching.getTIDType() == TID.TID_RESEARCH_TYPE_SPELL)
        {
            upgradeSpell();
        }
        else if (_elemntResearching.getTIDType() == TID.TID_RESEARCH_TYPE_SPELL)
        {
            upgradeMisc();
        }

        // The stored research level is set before listeners hear OnResearchFinish, so they read
        // the new level.
        Singleton<DataPersistent>.Instance.getMainPlayer().getReserachInfo().setLevel(this._elemntResearching.getTID(), level);

        _researching = false;
        if (OnResearchFinish != null)
        {
            OnResearchFinish();
        }

        Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(EResource.EXPERIENCE, xp);

        this._timePlanner = null;

        Singleton<DataPersistent>.Instance.getMainPlayer().getTriggerSys().trigger(16777216, string.Empty, -1, -1);
    }

    private void upgradeAttackUnit()
    {
        // Sends a level-up message with the next-level model to the attacker team of this lab's
        // battle map.
        this.battleMap.getAttackerTeam().notifyTeam(0, this.id, MessageType.Msg_LevelUp, this._elemntResearching.getNextLevel());
    }

    /// <summary>
    /// Walks every defense army building and gives the next-level model to each one whose current
    /// unit shares the researched TID.
    /// </summary>
    private void upgradeDefeseUnit()
    {
        IList<Building> buildingList = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_DEFENSE_ARMY);
        DefenseArmy defenseTower;
        for (int i = buildingList.Count - 1; i >= 0; --i)
        {
            defenseTower = buildingList[i] as DefenseArmy;
            if (defenseTower.getUnitModel().getTID() == this._elemntResearching.getTID())
            {
                defenseTower.changeUnitModel(_elemntResearching.getNextLevel() as UnitModel);
            }
        }
    }

    private void upgradeSpell()
    {

    }

    private void upgradeMisc()
    {
        Debug.Log("some misc finish, upgrade data if necesary");
    }

    #region getters & setters

    /// <summary>
    /// Counts as running only while the lab is neither upgrading nor being created.
    /// isResearchingPaused is the complement for a lab that has research.
    /// </summary>
    public bool isResearchingOn()
    {
        return _researching && !(getController().isUpgrading() || getController().isCreating());
    }

    /// <summary>
    /// True even while paused; it ignores the building's upgrade state.
    /// </summary>
    public bool hasSomethingToResearch()
    {
        return _researching;
    }

    public bool isResearchingPaused()
    {
        return _researching && (getController().isUpgrading() || getController().isCreating());
    }

    public void setResearching(bool res)
    {
        this._researching = res;
    }

    public int getTimePlanningID()
    {
        return getID();
    }

    public TID getTIDResearching()
    {
        return _elemntResearching.getTID();
    }

    /// <summary>
    /// Sets the TIDE of what is beeing researched
    /// </summary>
    /// <param name="tid">TIDE.</param>
    public void setTIDResearching(TID tid)
    {
        // Check if the element is "researched"
        int level = Singleton<DataPersistent>.Instance.getMainPlayer().getReserachInfo().getLevel(tid);

        if (tid.isSpellTid())
        {
            this._elemntResearching = SpellModel.getByTID(tid, level);
        }
        else
        {
            this._elemntResearching = UnitModel.getByTID(tid, level);
        }
    }

    public ICommonModel getElementResearching()
    {
        return _elemntResearching;
    }

    public void setElementResearching(ICommonModel model)
    {
        this._elemntResearching = model;
    }

    /// <summary>
    /// Checks only upgrading, unlike isResearchingPaused, which also counts creation.
    /// </summary>
    public bool isResearchPaused()
    {
        return getController().isUpgrading();
    }

    #endregion

    /// <summary>
    /// Skips cleanup during a reload or a quit. Otherwise it drops the scene subscription and lets
    /// dependents unregister.
    /// </summary>
    private void OnDestroy()
    {
        if (StartGameFlow.reLoading || GameApplication.quitting)
        {
            return;
        }

        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= onBattleMapSceneWasLoaded;

        if (this.OnUnRegisterListenersHandler != null)
        {
            this.OnUnRegisterListenersHandler();
        }
    }

    /// <summary>
    /// Determines if there is a element to research avaliable for the next level of research lab.
    /// By element we mean Spell, Unit or Misc.
    /// </summary>
    /// <returns><c>true</c> if there is a element avaliable; otherwise, <c>false</c>.</returns>
    public bool canResearchSomething()
    {
        bool avaliable = false;

        Requirements requirementsInstance = Singleton<Requirements>.Instance;
        int tmpLevel = 1;

        // First we find if there is a possible unit
        foreach (UnitModel _um in BaseModel<UnitModel>.getAllExcelRowsFirstLevel())
        {
            UnitModel tmpUnitModel = _um;
            // Rows come at level 1; a stored level other than 1 swaps in the model for that level,
            // so costs and requirements match the next research.
            tmpLevel = Singleton<DataPersistent>.Instance.getMainPlayer().getReserachInfo().getLevel(_um.TID);
            if (tmpLevel != 1)
            {
                tmpUnitModel = UnitModel.getByTID(_um.TID, tmpLevel);
            }
            if (tmpUnitModel.getLevel() >= tmpUnitModel.getLastLevel().getLevel())
                continue;
            // If the unit is not to show in the research lab, we continue
            if (!_um.showInResearchLab())
                continue;

            // First resource
            EResource tmpResource = tmpUnitModel.getResourceCost();

            avaliable = this.getCommonModel().getLevel() >= tmpUnitModel.getResearchLevelReq();
            if (avaliable)
            {
                avaliable = requirementsInstance.haveEnoughResource(tmpResource, tmpUnitModel.getUpgradeCost());
                // The second resource is checked only when its cost is positive.
                if (avaliable && tmpUnitModel.getUpgradeCost2() > 0)
                {
                    avaliable &= requirementsInstance.haveEnoughResource(tmpUnitModel.getResourceCost2(), tmpUnitModel.getUpgradeCost2());
                }

                if (avaliable)
                {
                    return true;
                }
            }
        }

        foreach (SpellModel _sm in BaseModel<SpellModel>.getAllExcelRowsFirstLevel())
        {
            SpellModel tmpSpellModel = _sm;
            tmpLevel = Singleton<DataPersistent>.Instance.getMainPlayer().getReserachInfo().getLevel(_sm.TID);
            if (tmpLevel != 1)
            {
                tmpSpellModel = SpellModel.getByTID(_sm.TID, tmpLevel);
            }
            if (tmpSpellModel.getLevel() >= tmpSpellModel.getLastLevel().getLevel())
                continue;
            // If the unit is not to show in the research lab, we continue
            if (!tmpSpellModel.ShowInResearchLab)
                continue;

            // First resource
            EResource tmpResource = tmpSpellModel.getResourceCost();

            avaliable = this.getCommonModel().getLevel() >= tmpSpellModel.getResearchLevelReq();
            if (avaliable)
            {
                avaliable = requirementsInstance.haveEnoughResource(tmpResource, tmpSpellModel.getUpgradeCost());
                if (avaliable && tmpSpellModel.getUpgradeCost2() > 0)
                {
                    avaliable &= requirementsInstance.haveEnoughResource(tmpSpellModel.getResourceCost2(), tmpSpellModel.getUpgradeCost2());
                }

                if (avaliable)
                {
                    return true;
                }
            }
        }

        // Misc rows have no visibility check, so any unfinished, affordable one counts.
        foreach (ResearchesMiscModel _rmm in BaseModel<ResearchesMiscModel>.getAllExcelRowsFirstLevel())
        {
            ResearchesMiscModel tmpRMM = _rmm;
            tmpLevel = Singleton<DataPersistent>.Instance.getMainPlayer().getReserachInfo().getLevel(_rmm.TID);
            if (tmpLevel != 1)
            {
                tmpRMM = ResearchesMiscModel.getByTID(_rmm.TID, tmpLevel);
            }
            if (tmpRMM.getLevel() >= tmpRMM.getLastLevel().getLevel())
                continue;
            // First resource
            EResource tmpResource = tmpRMM.getResourceCost();

            avaliable = this.getCommonModel().getLevel() >= tmpRMM.getResearchLevelReq();
            if (avaliable)
            {
                avaliable = requirementsInstance.haveEnoughResource(tmpResource, tmpRMM.getUpgradeCost());
                if (avaliable && tmpRMM.getUpgradeCost2() > 0)
                {
                    avaliable &= requirementsInstance.haveEnoughResource(tmpRMM.getResourceCost2(), tmpRMM.getUpgradeCost2());
                }

                if (avaliable)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the planner kept by startUpgrade, whose remainingTotalTimeSec holds the paused
    /// research time.
    /// </summary>
    public TimePlanner getTimePlannerOnPaused()
    {
        return _timePlanner;
    }
}
