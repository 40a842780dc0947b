using System;
using System.Collections.Generic;
using GarnoVik.Game;
using UnityEngine;

/// <summary>
/// Runs the main player's production queues (Productions), one per building, on world time, every
/// frame and in every scene. A finished unit of a barrack joins the main player's army through its
/// AttackSys (it waits while the army camps have no room for it); a finished unit of a resource
/// production (the spell house's mana) adds 1 of that resource. Each finished unit raises
/// OnProduceAUnit; a queue that runs out is dropped and raises OnFinishAnyProduction.
/// </summary>
public class UnitProductionManager : Singleton<UnitProductionManager>
{
    public delegate void ProduceAUnit(int buildingID, TID tid, int level, int unitID);
    public delegate void FinishProduction(int buildingID, Productions.Production production);

    /// <summary>Raised for every unit made; unitID is -1 for a resource unit.</summary>
    public event ProduceAUnit OnProduceAUnit;
    /// <summary>
    /// Raised when a building's queue runs out, done or cancelled (the shape of
    /// GUIManager.handleFinishAnyProduction).
    /// </summary>
    public event FinishProduction OnFinishAnyProduction;

    private readonly List<Productions.Production> productions = new List<Productions.Production>();
    /// <summary>Queues whose finished unit is waiting for room; their next unit starts when it leaves.</summary>
    private readonly HashSet<Productions.Production> stalled = new HashSet<Productions.Production>();

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    private static double now()
    {
        return SingletonEntity<GlobalTimePlanner>.Instance.nowSec();
    }

    /// <summary>
    /// Queues one unit (its entity ID already given) in the building's unit production. The first
    /// unit of an empty queue is done at completeTime when that is above 0 (a saved queue), else one
    /// TrainingTime from now; timeLeft is not needed then, since completeTime says it all.
    /// </summary>
    public void addProduction(int buildingID, int buildingLevel, int unitID, TID tid, int level, int timeLeft, double completeTime, bool sendToServer)
    {
        Productions.UnitProduction prod = getProduction(buildingID) as Productions.UnitProduction;
        if (prod == null)
        {
            prod = new Productions.UnitProduction { buildingID = buildingID, buildingLevel = buildingLevel };
            productions.Add(prod);
        }
        bool first = prod.getUnitsLeft() == 0;
        prod.enqueue(unitID, tid, level);
        if (first)
        {
            if (completeTime > 0)
            {
                prod.completeTime = completeTime;
                prod.remainingSec = Math.Max(0, completeTime - now());
            }
            else
            {
                prod.startNextUnit(now());
            }
        }
        if (sendToServer)
        {
            Client.sendCmd(CMD.TrainUnit, this, buildingID.ToString(), unitID.ToString(), tid.ToStringAsInt(), level.ToString());
        }
    }

    /// <summary>
    /// Adds nUnits of resourceTID to the building's resource production. A new queue's first unit is
    /// done at completeTime (now + remainingSec when completeTime is 0 or less); every later unit
    /// takes the building model's ManaTrainingTime (remainingSec when the model has none).
    /// </summary>
    public void addResourceProduction(int buildingID, int buildingLevel, TID buildingTID, TID resourceTID, int nUnits, double completeTime, int remainingSec)
    {
        if (nUnits <= 0)
            return;
        Productions.ResourceProduction prod = getProduction(buildingID) as Productions.ResourceProduction;
        if (prod != null)
        {
            prod.nResourceUnits += nUnits;
            return;
        }
        BuildingModel model = BaseModel<BuildingModel>.getByTID(buildingTID, buildingLevel);
        prod = new Productions.ResourceProduction
        {
            buildingID = buildingID,
            buildingLevel = buildingLevel,
            buildingTID = buildingTID,
            resourceTID = resourceTID,
            nResourceUnits = nUnits,
            secPerUnit = model != null && model.ManaTrainingTime > 0 ? model.ManaTrainingTime : remainingSec
        };
        if (completeTime <= 0)
            completeTime = now() + remainingSec;
        prod.completeTime = completeTime;
        prod.remainingSec = Math.Max(0, completeTime - now());
        productions.Add(prod);
    }

    public bool isProductionOn(int buildingID)
    {
        return getProduction(buildingID) != null;
    }

    public Productions.Production getProduction(int buildingID)
    {
        return productions.Find(p => p.buildingID == buildingID);
    }

    public IList<Productions.Production> getAllProductions()
    {
        return new List<Productions.Production>(productions);
    }

    /// <summary>Stops (or resumes) the building's queue; the unit in progress keeps its time left.</summary>
    public void pauseProduction(int buildingID, bool pause)
    {
        Productions.Production prod = getProduction(buildingID);
        if (prod == null || prod.paused == pause)
            return;
        if (pause)
        {
            prod.remainingSec = Math.Max(0, prod.completeTime - now());
        }
        else
        {
            prod.completeTime = now() + prod.remainingSec;
        }
        prod.paused = pause;
    }

    /// <summary>
    /// Makes the unit in progress now, whatever its time left. A resource unit is not added to the
    /// player's resources here (the caller pays it out); a trained unit joins the army. The next
    /// unit, if any, starts now.
    /// </summary>
    public void finishOneUnitOfTheProductionInProgress(int buildingID)
    {
        Productions.Production prod = getProduction(buildingID);
        if (prod == null)
            return;
        stalled.Remove(prod);
        produce(prod, false);
        if (productions.Contains(prod))
            prod.startNextUnit(now());
    }

    /// <summary>Takes n units off the end of a resource production; a queue left empty is dropped.</summary>
    public void removePartOfTheResouceProduction(int buildingID, int n)
    {
        Productions.ResourceProduction prod = getProduction(buildingID) as Productions.ResourceProduction;
        if (prod == null)
            return;
        prod.nResourceUnits = Math.Max(0, prod.nResourceUnits - n);
        if (prod.nResourceUnits == 0)
            remove(prod);
    }

    /// <summary>
    /// Takes the last queued unit of the TID and level out of the building's unit production and
    /// returns its ID, or -1 when there is none. When it was the unit in progress, the next one starts
    /// now.
    /// </summary>
    public int removeUnitFromProduction(int buildingID, TID tid, int level)
    {
        Productions.UnitProduction prod = getProduction(buildingID) as Productions.UnitProduction;
        if (prod == null)
            return -1;
        bool wasInProgress;
        Productions.UnitProduction.QueuedUnit u = prod.removeLast(tid, level, out wasInProgress);
        if (u == null)
            return -1;
        if (prod.getUnitsLeft() == 0)
        {
            remove(prod);
        }
        else if (wasInProgress)
        {
            stalled.Remove(prod);
            prod.startNextUnit(now());
        }
        return u.id;
    }

    /// <summary>
    /// Drops every queue: a battle starts, and the village state brings them back when it loads. The
    /// main player's mana and queued mana at this moment go to its ManaSys first.
    /// </summary>
    public void reset()
    {
        Player player = Singleton<DataPersistent>.Instance.getMainPlayer();
        if (player != null && player.getAvaliableManaSys() != null && player.getResourceM() != null)
        {
            int queued = 0;
            foreach (Productions.Production prod in productions)
            {
                Productions.ResourceProduction rp = prod as Productions.ResourceProduction;
                if (rp != null && rp.resourceTID == TID.TID_MANA)
                {
                    queued += rp.nResourceUnits;
                    if (player.getAvaliableManaSys().getSpellHouseID() < 0)
                        player.getAvaliableManaSys().setSpellHouseIDAndLvl(rp.buildingID, rp.buildingLevel);
                }
            }
            ResourceManager rm = player.getResourceM();
            player.getAvaliableManaSys().saveStateBeforeBattle(rm.getCurrentValue(EResource.MANA), rm.getMaxValue(EResource.MANA), queued);
        }
        productions.Clear();
        stalled.Clear();
    }

    private void Update()
    {
        if (productions.Count == 0)
            return;
        double t = now();
        foreach (Productions.Production prod in productions.ToArray())
        {
            if (prod.paused)
                continue;
            while (productions.Contains(prod) && t >= prod.completeTime)
            {
                double doneAt = prod.completeTime;
                bool wasStalled = stalled.Contains(prod);
                if (!produce(prod, true))
                {
                    stalled.Add(prod);
                    break;
                }
                stalled.Remove(prod);
                if (productions.Contains(prod))
                {
                    // Time away (a saved queue) counts for the next units; time spent waiting for
                    // room does not.
                    prod.startNextUnit(wasStalled ? t : doneAt);
                }
            }
            if (productions.Contains(prod))
                prod.remainingSec = Math.Max(0, prod.completeTime - t);
        }
    }

    /// <summary>
    /// Makes the head unit of the queue. A unit made on time (timed) must have room in the army camps
    /// (else nothing is made and false comes back), and a resource unit made on time is added to the
    /// player's resources.
    /// </summary>
    private bool produce(Productions.Production prod, bool timed)
    {
        Player player = Singleton<DataPersistent>.Instance.getMainPlayer();
        TID tid;
        int level;
        int unitID = -1;
        if (prod.isUnitProdution())
        {
            Productions.UnitProduction up = (Productions.UnitProduction)prod;
            Productions.UnitProduction.QueuedUnit head = up.getUnitInProgress();
            if (timed && player != null && !hasRoomFor(player, head.tid, head.level))
                return false;
            up.dequeue();
            tid = head.tid;
            level = head.level;
            unitID = head.id;
            if (player != null && player.getAttackSys() != null)
            {
                AttackSys attackSys = player.getAttackSys();
                attackSys.instantiateUnit(unitID, tid, level);
                attackSys.updatePoblation();
            }
        }
        else
        {
            Productions.ResourceProduction rp = (Productions.ResourceProduction)prod;
            rp.nResourceUnits--;
            tid = rp.resourceTID;
            level = rp.buildingLevel;
            if (timed && player != null && player.getResourceM() != null)
            {
                player.getResourceM().modifyCurrentValue(toEResource(tid), 1);
            }
        }
        if (OnProduceAUnit != null)
            OnProduceAUnit(prod.buildingID, tid, level, unitID);
        if (prod.getUnitsLeft() == 0)
            remove(prod);
        return true;
    }

    private static bool hasRoomFor(Player player, TID tid, int level)
    {
        ResourceManager rm = player.getResourceM();
        if (rm == null)
            return true;
        int hs = BaseModel<UnitModel>.getByTID(tid, level).HousingSpace;
        return rm.getCurrentValue(EResource.POBLATION) + hs <= rm.getMaxValue(EResource.POBLATION);
    }

    private void remove(Productions.Production prod)
    {
        productions.Remove(prod);
        stalled.Remove(prod);
        if (OnFinishAnyProduction != null)
            OnFinishAnyProduction(prod.buildingID, prod);
    }

    /// <summary>The resource of a resource TID: TID_MANA is EResource.MANA.</summary>
    public static EResource toEResource(TID resourceTID)
    {
        return (EResource)Enum.Parse(typeof(EResource), resourceTID.ToString().Substring("TID_".Length), true);
    }
}
