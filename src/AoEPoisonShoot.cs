/*
 * Building-only area shot that sends Msg_GetPoison through the weapon's trigger profile, with the
 * owner's building model as data; unit owners throw.
 */
using System;
using UnityEngine;

public class AoEPoisonShoot : AoEWeapon.IAoEOnShoot
{
	public AoEPoisonShoot()
	{
    }

    public void onShoot(AoEWeapon aoeWeapon)
    {
        if (aoeWeapon.isUnit)
        {
            throw new System.NotImplementedException();
        }

        new AOE(aoeWeapon.buildingOwner, aoeWeapon.profile, MessageType.Msg_GetPoison, aoeWeapon.buildingOwner.buildingModel);
    }
}
