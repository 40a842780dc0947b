/*
 * Spawns units at the center cell for DurationActive seconds. init optionally spawns a linked
 * UnitOnSpawn unit, then either spawns at once or queues Msg_SpawnUnit to itself with StartDelay;
 * in both cases it queues Msg_DestroyEntity with DurationActive. Each spawn round either spawns
 * MaxUnits together, or spawns one unit and queues the next round. Rounds stop once MaxUnits units
 * have spawned, once time runs out or, if the model says so, once the linked unit dies. Regular
 * units are sent Msg_TakeHitPoints with Int32.MaxValue after UnitDuration.
 */
using UnityEngine;

using System;
using GarnoVik;
using C5;

public class UnitSpawnerSpell : Spell
{
    /// <summary>
    /// Counts spawns; the linked unit's spawn is subtracted again so that only regular units count
    /// against MaxUnits.
    /// </summary>
    int unitSpawnCount;

    Unit unitOnSpawn;
    Int32 unitOnSpawnId;

    IPriorityQueueHandle<Telegram> scheduleNextSpawnTelegram;

    Double destroyTS;

    public UnitSpawnerSpell()
    {

    }

    public override bool init(BattleMap world, SpellModel spellModel, Point centerCell, BattleMapGameEntity entityTarget, GameTrigger gameTrigger, Effect effect)
    {
        base.init(world, spellModel, centerCell, entityTarget, gameTrigger, effect);

        // Absolute end time checked by every spawn round, matching the delay of the
        // Msg_DestroyEntity queued below.
        destroyTS = GlobalTimePlanner.Instance.nowSec() + spellModel.DurationActive;

        if (!string.IsNullOrEmpty(spellModel.UnitOnSpawn))
        {
            UnitModel unitModel = UnitModel.FindByName(spellModel.UnitOnSpawn, 1);
            unitOnSpawn = spawnUnit(unitModel, false);
            unitOnSpawnId = unitOnSpawn.getID();

            // spawnUnit incremented the count, so this returns it to its previous value.
            unitSpawnCount--;
        }

        if (spellModel.StartDelay > 0)
        {
            MessageDispatcher.Instance.DispatchMsg(spellModel.StartDelay, 0, this.id, MessageType.Msg_SpawnUnit,0, true);
        }
        else
        {
            spawnUnitsAndScheduleNext();
        }

        MessageDispatcher.Instance.DispatchMsg(spellModel.DurationActive, 0, this.id,
            MessageType.Msg_DestroyEntity, 0, true);

        return true;
    }

    private void spawnUnitsAndScheduleNext()
    {
        Boolean timeIsOver = GlobalTimePlanner.Instance.isComplete(destroyTS);

        // The linked unit also counts as gone when its object reports an ID other than the one
        // recorded at spawn.
        if (timeIsOver ||
            (spellModel.DestroyWhenSpawnUnitDies && (unitOnSpawn.isAlive() == false || unitOnSpawnId != unitOnSpawn.getID())))
        {
            this.battleMap.removeSpell(this);
            return;
        }

        UnitModel unitModel = UnitModel.FindByName(spellModel.Unit, spellModel.UnitLevel);

        // A rate of 0 means one batch of MaxUnits units with no count check. Otherwise, with
        // MaxUnits 3 and TriggerTargetPerSec 2, units come at 0, 2 and 4 seconds after the first
        // round; after the third the count is 3 and no more rounds are queued.
        if (spellModel.TriggerTargetPerSec == 0)
        {
            for (int i = 0; i < spellModel.MaxUnits; ++i)
            {
                spawnUnit(unitModel, true);
            }
        }
        else
        {
            spawnUnit(unitModel, true);
            if (unitSpawnCount < spellModel.MaxUnits)
            {
                MessageDispatcher.Instance.DispatchMsg(spellModel.TriggerTargetPerSec, 0, this.id, MessageType.Msg_SpawnUnit,0, true);
            }
        }
    }

    private Unit spawnUnit(UnitModel unitModel, Boolean useUnitDuration)
    {
        /* take an referenc of the unit */
        Int32 movingEntityId = AdminID.getNextValidID();
        Unit movingEntity = battleMap.preSpawnUnitForBattle(unitModel, movingEntityId);

        movingEntity.setCreatedFromSpell( true );
        movingEntity.spawn(centerCell);


        /* remove the unit when time is over */
        if (useUnitDuration)
        {
            // The payload is Int32.MaxValue hit points; only units spawned with useUnitDuration
            // get this, not the linked unit.
            MessageDispatcher.Instance.DispatchMsg(spellModel.UnitDuration, 0, movingEntityId,
                MessageType.Msg_TakeHitPoints, Int32.MaxValue, true);
        }

        unitSpawnCount++;

        return movingEntity;
    }

    public override bool handleMessage(Telegram msg)
    {
        switch(msg.msg)
        {
            case MessageType.Msg_SpawnUnit:
                {
                    spawnUnitsAndScheduleNext();
                }
                return true;
            case MessageType.Msg_DestroyEntity:
                // The linked unit is killed along with the spell only if it is still alive and
                // still has its recorded ID; base handling then removes the spell.
                if (spellModel.DestroyWhenSpawnUnitDies && unitOnSpawn.isAlive() && unitOnSpawnId == unitOnSpawn.getID())
                {
                    MessageDispatcher.Instance.DispatchMsg(0, 0, unitOnSpawn.getID(),
                        MessageType.Msg_TakeHitPoints, Int32.MaxValue, true);
                }

                base.handleMessage(msg);
                return true;
        }
        return base.handleMessage(msg);
    }
}
