/*
 * Gives every entity the trigger reaches a rage buff: a RageProfile filled from the spell model's
 * BuffTime and percentage fields is sent to that entity with Msg_StartRage.
 */
using System;
using UnityEngine;
using GarnoVik;

public class RageSpell : Spell
{
    public RageSpell()
    {

    }
    protected override void onTriggerHandler(BattleMapGameEntity mapGameEntity)
    {
        RageProfile rageProfile = new RageProfile(
            spellModel.BuffTime, spellModel.DamageIncPC, spellModel.DamageReducePC,
            spellModel.MovSpeedIncPC, spellModel.AttackSpeedIncPC);
 
        MessageDispatcher.Instance.DispatchMsg(0, 0, mapGameEntity.getID(),
                                               MessageType.Msg_StartRage, rageProfile, true);
    }
    

    /// <summary>
    /// Value carrier for the buff; a new one is built on each trigger, and as a struct it is copied
    /// on assignment.
    /// </summary>
    public struct RageProfile
    {
        public Single time;
        public Int32 damageDoneInc;
        public Int32 damageRecivedReduced;
        public Int32 speed;
        public Int32 attackSpeed;

        public RageProfile(Single time, Int32 damageDoneInc, Int32 damageRecivedRed,
                           Int32 speed, Int32 attackSpeed)
        {
            this.time = time;
            this.damageDoneInc = damageDoneInc;
            this.damageRecivedReduced = damageRecivedRed;
            this.speed = speed;
            this.attackSpeed = attackSpeed;
        }
    }
}
