/*
 * Tracks each entity the trigger reaches through a per-ID state map. The first trigger sends
 * Msg_AffectedByMoveToAreaTrigger and marks the entity triggered. A later trigger that finds the
 * entity touching a small circle of MinRadius around the center cell sends
 * Msg_TriggerEffectCompleted and marks it completed. Completed entities are ignored after that,
 * while triggerAgain forgets unfinished ones so their next trigger starts over.
 */
using C5;
using GarnoVik;
using UnityEngine;
using System.Collections.Generic;
using System;

public class MoveToAreaSpell : Spell
{
    private const byte STATE_UNIT_NOT_TRIGGERED = 0;
    private const byte STATE_UNIT_TRIGGERED = 1;
    private const byte STATE_UNIT_COMPLETED = 2;

    /// <summary>
    /// Maps an entity ID to one of the STATE_UNIT_* values; a missing key means the entity has not
    /// been triggered yet, or was reset by triggerAgain.
    /// </summary>
    private Dictionary<Int32, Byte> targeted;
    private GameTriggerRegionTileCircle smallRegionOfInfluence;

    public MoveToAreaSpell()
    {
    }

    public override bool init(BattleMap world, SpellModel spellModel, Point centerCell, BattleMapGameEntity entityTarget, GameTrigger gameTrigger, Effect effect)
    {
        base.init(world, spellModel, centerCell, entityTarget, gameTrigger, effect);

        // Completion test region around the same center cell, sized by the model's MinRadius,
        // which getRadius also reports.
        this.smallRegionOfInfluence = new GameTriggerRegionTileCircle(centerCell, 1, 1, spellModel.MinRadius);

        targeted = new Dictionary<Int32, byte>();

        return true;
    }

    protected override void onTriggerHandler(BattleMapGameEntity mapGameEntity)
    {
        Int32 id = mapGameEntity.getID();
        Byte stateTarget;

        Boolean targetedContainsMapGameEntity = targeted.TryGetValue(id, out stateTarget);

        if (targetedContainsMapGameEntity == false)
        {
            setAffectedByMoveToAreaTrigger(id);

            targeted[id] = STATE_UNIT_TRIGGERED;
        }
        else if (targetedContainsMapGameEntity == true && stateTarget == STATE_UNIT_TRIGGERED)
        {
            if (smallRegionOfInfluence.isTouching(
                mapGameEntity.cell, mapGameEntity.cellsCollW, mapGameEntity.cellsCollH))
            {
                setCompletedMoveToAreaTrigger(id);

                targeted[id] = STATE_UNIT_COMPLETED;
            }
        }
    }

    private void setAffectedByMoveToAreaTrigger(Int32 entityID)
    {
        MessageDispatcher.Instance.DispatchMsg(0, 0,
            entityID, MessageType.Msg_AffectedByMoveToAreaTrigger, this, true);
    }

    private void setCompletedMoveToAreaTrigger(Int32 entityID)
    {
        MessageDispatcher.Instance.DispatchMsg(0, 0,
            entityID, MessageType.Msg_TriggerEffectCompleted, this, true);
    }

    public Int32 getRadius()
    {
        return this.spellModel.MinRadius;
    }

    public override Boolean isValidSpellForEntity(BattleMapGameEntity entity)
    {
        if (base.isValidSpellForEntity(entity))
        {
            Byte stateTarget;

            Boolean targetedContainsMapGameEntity = targeted.TryGetValue(entity.getID(), out stateTarget);

            // An entity with no entry is invalid here even when the base check passes, so only
            // entities already triggered and not yet completed qualify.
            if (targetedContainsMapGameEntity == true &&
                stateTarget      != STATE_UNIT_COMPLETED)
            {
                return true;
            }
        }

        return false;
    }

    public override void triggerAgain(Int32 entityID)
    {
        Byte stateTarget;

        Boolean targetedContainsMapGameEntity = targeted.TryGetValue(entityID, out stateTarget);

        // Removing the entry sends the next trigger through the first branch of onTriggerHandler,
        // which dispatches the affected message again; completed entries are kept so completion
        // stays final.
        if (targetedContainsMapGameEntity == true &&
            stateTarget      != STATE_UNIT_COMPLETED)
        {
            targeted.Remove(entityID);
        }
    }
}
