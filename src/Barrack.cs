using System;
using GarnoVik.Game;

/// <summary>
/// The barrack: trains attack units in the main player's production queue for this building
/// (UnitProductionManager). Its capacity is the housing space it may have in training at once
/// (BuildingModel.UnitProduction). Training stops while it upgrades.
/// </summary>
public class Barrack : Building
{
    private CapacityResource capacity;
    private bool village;

    public override bool init(BattleMap world, BuildingModel buildingModel, Team team, Point cell, int level, int id)
    {
        bool ok = base.init(world, buildingModel, team, cell, level, id);
        capacity = new CapacityResource(buildingModel.UnitProduction);
        village = Singleton<SceneManager>.Instance.isVillage();
        if (village)
        {
            getController().getListeners().addStartUpgradeListener(startUpgrade);
            getController().getListeners().addFinishUpgradeListener(finishUpgrade);
        }
        return ok;
    }

    private void startUpgrade()
    {
        Singleton<UnitProductionManager>.Instance.pauseProduction(getID(), true);
    }

    private void finishUpgrade(bool finishOk)
    {
        Singleton<UnitProductionManager>.Instance.pauseProduction(getID(), false);
    }

    /// <summary>The capacity, its value being the housing space in training now.</summary>
    public CapacityResource getCapacity()
    {
        capacity.setMaxCapacity(buildingModel.UnitProduction);
        capacity.clear();
        capacity.add(getProduction() == null ? 0 : getProduction().getUnitProfiles().getHousingSpace());
        return capacity;
    }

    public Productions.UnitProduction getProduction()
    {
        return Singleton<UnitProductionManager>.Instance.getProduction(getID()) as Productions.UnitProduction;
    }

    /// <summary>The unit at the main player's research level.</summary>
    public static UnitModel researchedModel(TID tid)
    {
        int level = Singleton<DataPersistent>.Instance.getMainPlayer().getReserachInfo().getLevel(tid);
        return BaseModel<UnitModel>.getByTID(tid, level);
    }

    public bool isUnlocked(UnitModel model)
    {
        return model.BuildingUnlockLevel <= buildingModel.Level;
    }

    /// <summary>
    /// Why the unit cannot be trained now, or TID_NONE when it can: it must be unlocked at this level,
    /// fit in the capacity, and the player must have its training cost.
    /// </summary>
    public TID whyCannotTrain(UnitModel model)
    {
        if (!isUnlocked(model))
            return TID.TID_BARRACK_DIALOG_BARRACK_LEVEL_REQUIRED;
        if (!getCapacity().canAdd(model.HousingSpace))
            return TID.TID_TEXT_BARRACK_CAPACITY_FULL;
        ResourceManager rm = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM();
        if (rm.getCurrentValue(trainingResource(model)) < model.TrainingCost)
            return TID.TID_BUY_MISSING_RESOURCE;
        return TID.TID_NONE;
    }

    /// <summary>
    /// Queues one unit of the TID (at its researched level), paying its training cost. False when it
    /// cannot be trained now.
    /// </summary>
    public bool trainUnit(TID tid)
    {
        UnitModel model = researchedModel(tid);
        if (whyCannotTrain(model) != TID.TID_NONE)
            return false;
        Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(trainingResource(model), -model.TrainingCost);
        int id = AdminID.getNextValidID();
        Singleton<UnitProductionManager>.Instance.addProduction(getID(), buildingModel.Level, id, model.TID, model.Level, -1, -1, true);
        return true;
    }

    /// <summary>Takes the last queued unit of the TID out of training and gives its cost back.</summary>
    public bool cancelUnit(TID tid)
    {
        Productions.UnitProduction prod = getProduction();
        if (prod == null)
            return false;
        UnitProfiles.UnitP kind = prod.getUnitPrototypes().Find(p => p.tid == tid);
        if (kind == null)
            return false;
        UnitModel model = BaseModel<UnitModel>.getByTID(kind.tid, kind.level);
        int unitID = Singleton<UnitProductionManager>.Instance.removeUnitFromProduction(getID(), kind.tid, kind.level);
        if (unitID < 0)
            return false;
        Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(trainingResource(model), model.TrainingCost);
        Client.sendCmd(CMD.CancelUnitProduction, this, getID().ToString(), unitID.ToString());
        return true;
    }

    /// <summary>Seconds until every queued unit is trained.</summary>
    public double getRemainingSec()
    {
        Productions.UnitProduction prod = getProduction();
        if (prod == null)
            return 0;
        double sec = prod.remainingSec;
        bool first = true;
        foreach (UnitProfiles.UnitP p in prod.getUnitPrototypes())
        {
            int n = first ? p.count - 1 : p.count;
            first = false;
            sec += n * BaseModel<UnitModel>.getByTID(p.tid, p.level).TrainingTime;
        }
        return sec;
    }

    /// <summary>The gems for the units that finishNow trains.</summary>
    public int getGemsToFinishNow()
    {
        double sec;
        unitsWithRoom(out sec);
        return Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().gemsForTime((float)sec);
    }

    /// <summary>
    /// How many queued units, from the head on, the army camps have room for now, and the seconds
    /// they take to train.
    /// </summary>
    private int unitsWithRoom(out double sec)
    {
        sec = 0;
        Productions.UnitProduction prod = getProduction();
        if (prod == null)
            return 0;
        ResourceManager rm = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM();
        int room = rm.getMaxValue(EResource.POBLATION) - rm.getCurrentValue(EResource.POBLATION), n = 0;
        foreach (Productions.UnitProduction.QueuedUnit u in prod.getQueue())
        {
            UnitModel model = BaseModel<UnitModel>.getByTID(u.tid, u.level);
            if ((room -= model.HousingSpace) < 0)
                break;
            sec += n++ == 0 ? prod.remainingSec : model.TrainingTime;
        }
        return n;
    }

    /// <summary>
    /// Trains at once the queued units that the army camps have room for (the gems are the caller's
    /// to take); the rest stay queued.
    /// </summary>
    public void finishNow()
    {
        for (int n = unitsWithRoom(out _); n > 0; n--)
        {
            Singleton<UnitProductionManager>.Instance.finishOneUnitOfTheProductionInProgress(getID());
        }
        Client.sendCmd(CMD.FinishNowTrainUnit, this, getID().ToString());
    }

    private static EResource trainingResource(UnitModel model)
    {
        return (EResource)Enum.Parse(typeof(EResource), model.TrainingResource.ToUpper());
    }

    public override void destroy()
    {
        base.destroy();
        if (village)
        {
            getController().getListeners().removeStartUpgradeListener(startUpgrade);
            getController().getListeners().removeFinishUpgradeListener(finishUpgrade);
        }
    }
}
