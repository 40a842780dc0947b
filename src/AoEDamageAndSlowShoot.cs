/*
 * Shot effect for building-owned area weapons. It creates two AOEs with the weapon's trigger
 * profile. The first sends the weapon's damage as hit points. The second starts a rage profile
 * built from the building model's IceTime, IceSpeedInc and IceAttackSpeedInc.
 */
using System;
using UnityEngine;

public class AoEDamageAndSlowShoot : AoEWeapon.IAoEOnShoot
{
	public AoEDamageAndSlowShoot()
	{
    }

    public void onShoot(AoEWeapon aoeWeapon)
    {
        if (aoeWeapon.isUnit)
        {
            // Unit owners are rejected because the rage values are read only from buildingOwner's
            // model.
            throw new System.NotImplementedException("AoDamageAndSlowEffect Not implemented for units");
        }

       RageSpell.RageProfile prof = new RageSpell.RageProfile(
                aoeWeapon.buildingOwner.buildingModel.IceTime,
                0,
                0,
                aoeWeapon.buildingOwner.buildingModel.IceSpeedInc,
                aoeWeapon.buildingOwner.buildingModel.IceAttackSpeedInc);

        new AOE(aoeWeapon.buildingOwner, aoeWeapon.profile, MessageType.Msg_TakeHitPoints,  aoeWeapon.damage);
        new AOE(aoeWeapon.buildingOwner, aoeWeapon.profile, MessageType.Msg_StartRage, prof);
    }
}
