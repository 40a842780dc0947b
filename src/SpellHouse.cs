/*
 * Trains mana in the village. The player pays up front for all missing mana, and
 * UnitProductionManager delivers it one unit at a time under this building's ID. Production is
 * paused while the building upgrades and resumed afterwards. finishProduction completes the queue
 * at once, up to the free mana capacity. Listener and production-event subscriptions are attached
 * when the scene finishes loading and detached when a new map scene starts loading.
 */
using UnityEngine;
using System;
using GarnoVik.Game;
using GarnoVik.Loading;

public class SpellHouse : Building {
    public delegate void ListenersDependencies();
    public event ListenersDependencies OnRegisterListenersHandler = null;
    public event ListenersDependencies OnUnRegisterListenersHandler = null;

    private SpellSys spellSys;

    /// <summary>
    /// Whether the player has recharged mana before, read back from a saved local string.
    /// </summary>
    bool _firstRechargedDone = false;    

    /// <summary>
    /// Cleared by finishProduction so its bulk completion plays a single sound instead of one per
    /// unit.
    /// </summary>
    private bool _soundPerMana = true;

    /// <summary>
    /// Scene events and upgrade listeners are attached only in the village. If no scene is loading,
    /// the loaded handler runs at once.
    /// </summary>
    public override bool init(BattleMap world, BuildingModel buildingModel, Team team, Point cell, int level, int id)
    {
        spellSys = new SpellSys();

        bool Ok = base.init(world, buildingModel, team, cell, level, id);

        if (Singleton<SceneManager>.Instance.isVillage())
        {
            Singleton<SceneManager>.Instance.OnMapSceneStartLoading += onMapSceneStartLoading;
            Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += onBattleMapSceneWasLoaded;

            battleMapEntityController.getListeners().addStartUpgradeListener(handleStartUpgrade);
            battleMapEntityController.getListeners().addFinishUpgradeListener(handleFinishUpgrade);            
        }

        if (!Singleton<SceneManager>.Instance.isLoadingScene())
        {
            onBattleMapSceneWasLoaded();
        }
        return Ok;
    }

    private void onBattleMapSceneWasLoaded()
    {
        if (Singleton<SceneManager>.Instance.isVillage())
        {
            if (this.OnRegisterListenersHandler != null)
            {
                this.OnRegisterListenersHandler();
            }
			
            Singleton<UnitProductionManager>.Instance.OnProduceAUnit += onProduceResourceHandler;	
        }
        // Any non-empty saved value counts as done.
        _firstRechargedDone = !string.IsNullOrEmpty(SaveSys.getString("RECHARGE_MANA_FIRST_TIME", string.Empty, SaveSys.Mode.Local));
    }

    private void onMapSceneStartLoading(IScene oldScene, IScene curScene)
    {     
        if (this.OnUnRegisterListenersHandler != null)
        {
            this.OnUnRegisterListenersHandler();
        }

        Singleton<UnitProductionManager>.Instance.OnProduceAUnit -= onProduceResourceHandler;
    }

    public SpellSys getSpellSys()
    {
        return spellSys;
    }

    public void handleStartUpgrade()
    {
        if (Singleton<UnitProductionManager>.Instance.isProductionOn(this.getID()))
        {
            Singleton<UnitProductionManager>.Instance.pauseProduction(this.getID(), true);
        }
    }

    /// <summary>
    /// Records the ID and current level with the player's mana system before resuming any paused
    /// production.
    /// </summary>
    public void handleFinishUpgrade(bool ok)
    {
        Singleton<DataPersistent>.Instance.getMainPlayer().getAvaliableManaSys().setSpellHouseIDAndLvl(this.getID(), this.buildingModel.Level);

        if (Singleton<UnitProductionManager>.Instance.isProductionOn(this.getID()))
        {
            Singleton<UnitProductionManager>.Instance.pauseProduction(this.getID(), false);
        }
    }

    /// <summary>
    /// Gets the remaining mana. Counts how much is missing to full mana, including the mana in Progress
    /// </summary>
    /// <returns>The remaining mana.</returns>
    public int getRemainingMana()
    {
        int originalMana = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(EResource.MANA);
        int maxMana = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getMaxValue(EResource.MANA);
        // Mana still needed after the amount already queued. Example: max 100, current 60 and 25
        // in production give 15.
        int remainingMana = maxMana - originalMana;

        UnitProductionManager _upm = Singleton<UnitProductionManager>.Instance;
        if (_upm.isProductionOn(id))
        {
            Productions.ResourceProduction prod = (Productions.ResourceProduction)_upm.getProduction(id);
            remainingMana -= prod.nResourceUnits;
        }

        return remainingMana;
    }

    /// <summary>
    /// Determines if there is enought resources to recharge all mana
    /// </summary>
    /// <returns><c>true</c> if there is enought resources to recharge all the remaining mana; otherwise, <c>false</c>.</returns>
    public bool hasEnoughtResource()
    {
        int remainingMana = getRemainingMana();
        // Total cost is the missing mana times the per-unit training cost, compared against gold.
        // Example: 15 missing at 4 each needs 60 gold.
        int spend = remainingMana * buildingModel.ManaTrainingCost;
        int originalGold = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(EResource.GOLD);

        return originalGold >= spend;
    }

    public void onProduceButtonHandler()
    {
        if( ! _firstRechargedDone)
        {
            _firstRechargedDone = true;
            // The flag is saved with LocalGoogleCloud mode, while onBattleMapSceneWasLoaded reads
            // it with Local mode.
            SaveSys.setString("RECHARGE_MANA_FIRST_TIME", "1", SaveSys.Mode.LocalGoogleCloud);
        }

        int remainingMana = getRemainingMana();       

        // The first unit finishes one training interval from now; the interval is then used for
        // each unit.
        int timeToProduceOneSolider = 1 * this.buildingModel.ManaTrainingTime;
        double timeToFinish = SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + timeToProduceOneSolider;

        Singleton<UnitProductionManager>.Instance.addResourceProduction(this.id, buildingModel.Level, buildingModel.TID, TID.TID_MANA, remainingMana, timeToFinish, timeToProduceOneSolider);

        int spend = remainingMana * buildingModel.ManaTrainingCost;
        string resourceType = this.buildingModel.ManaResource;
        // The resource name from the model is upper-cased and parsed as an EResource; Enum.Parse
        // throws if no member matches.
        EResource resource = (EResource) Enum.Parse(typeof(EResource), resourceType.ToUpper());

        Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(resource, -spend);

        Client.sendCmd(CMD.TrainMana, this, ((int) this.getID()).ToString());
    }

    /// <summary>
    /// Cancels one queued unit and refunds one unit's training cost in the same resource that was
    /// charged.
    /// </summary>
    public void removeManaToProduction()
    {
        // 1 is the only value we can, always remove 1
        UnitProductionManager _upm = Singleton<UnitProductionManager>.Instance;
        _upm.removePartOfTheResouceProduction(this.getID(), 1);

        string resourceType = this.buildingModel.ManaResource;
        EResource resource = (EResource) Enum.Parse(typeof(EResource), resourceType.ToUpper());
        Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(resource, this.buildingModel.ManaTrainingCost);

        // Notify to Network
        Client.sendCmd(CMD.CancelManaProduction, this, ((int) this.getID()).ToString(), 1.ToString());
    }

    /// <summary>
    /// Called when production is complete.
    /// </summary>
    /// <param name="buildingID">Spell house ID.</param>
    /// <param name="tid">Resource type.</param>
    /// <param name="level">Level.</param>
    /// <param name="unitID">Unit identifier.</param>
    public void onProduceResourceHandler(int buildingID, TID tid, int level, int unitID)
    {
        // The production event is raised for every producer, so units from other buildings are
        // ignored.
        if (!isMyID(buildingID))
            return;

        if (_soundPerMana)
        {
            this.battleMap.addEffectAndPlay("ManaTrainingFinished", 0, 0, 0);
        }
    }

    /// <summary>
    /// Completes queued units one at a time until the queue ends or the mana gap is filled, then
    /// credits that count. Example: 10 free mana and 15 queued finish 10, and the 5 left are
    /// paused. Per-unit sounds are muted during the loop, and one sound plays at the end.
    /// </summary>
    public void finishProduction(int gemsToFinishNow)
    {
        bool hasMoreToCreate = true;
        _soundPerMana = false;

        // Modificar Recursos
        ResourceManager _rm = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM();
        UnitProductionManager _upm = Singleton<UnitProductionManager>.Instance;
        int spend = 0;

        // The gap is fixed before the loop, so finishing units inside it does not change the
        // limit.
        int miss = _rm.getMaxValue(EResource.MANA) - _rm.getCurrentValue(EResource.MANA);
        for (int i = 0; hasMoreToCreate && i < miss; ++i)
        {
            _upm.finishOneUnitOfTheProductionInProgress(this.getID());
            ++spend;

            if (! _upm.isProductionOn(this.getID()))
                hasMoreToCreate = false;
        }

        _rm.modifyCurrentValue(EResource.MANA, spend);

        if (_upm.isProductionOn(this.getID()))
        {
            _upm.pauseProduction(this.getID(), true);
        }

        // Notify to the network
        Client.sendCmd(CMD.FinishNowTrainMana, this, ((int) this.getID()).ToString());

        this.battleMap.addEffectAndPlay("ManaTrainingFinished", 0, 0, 0);

        _soundPerMana = true;
    }

    private void OnDestroy()
    {
        if (StartGameFlow.reLoading || GameApplication.quitting)
        {
            return;
        }

        if (this.OnUnRegisterListenersHandler != null)
        {
            this.OnUnRegisterListenersHandler();
        }

        Singleton<SceneManager>.Instance.OnMapSceneStartLoading -= onMapSceneStartLoading;
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= onBattleMapSceneWasLoaded;
    }
}
