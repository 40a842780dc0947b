/*
 * Puts each entity the trigger reaches to sleep by sending it Msg_Sleep, with the spell model's
 * BuffTime as the payload; no other state is kept.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarnoVik;

using BattleMapGameEntityList = C5.LinkedList<GarnoVik.BattleMapGameEntity>;
using BattleMapGameEntityArrayList = C5.ArrayList<GarnoVik.BattleMapGameEntity>;

public class SleepSpell : Spell
{
    public SleepSpell()
    {

    }

    protected override void onTriggerHandler(BattleMapGameEntity mapGameEntity)
    {
        MessageDispatcher.Instance.DispatchMsg(0, 0, mapGameEntity.getID(), MessageType.Msg_Sleep, spellModel.BuffTime, true);
    }
}
