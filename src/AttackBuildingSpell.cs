using System;
using System.Collections.Generic;
using GarnoVik;

/// <summary>
/// A spell cast on a building: each attacker unit its trigger reaches is ordered, once, to attack that
/// building (the spell's target), until the building falls. triggerAgain lets a unit be ordered anew.
/// </summary>
public class AttackBuildingSpell : Spell
{
    private readonly HashSet<Int32> ordered = new HashSet<Int32>();

    protected override void onTriggerHandler(BattleMapGameEntity mapGameEntity)
    {
        if (ordered.Add(mapGameEntity.getID()))
        {
            MessageDispatcher.Instance.DispatchMsg(0, 0, mapGameEntity.getID(), MessageType.Msg_AffectedByABTrigger, this, true);
        }
    }

    public override Boolean isValidSpellForEntity(BattleMapGameEntity entity)
    {
        return base.isValidSpellForEntity(entity) && ordered.Contains(entity.getID()) && target.isAlive();
    }

    public override void triggerAgain(Int32 entityID)
    {
        ordered.Remove(entityID);
    }
}
