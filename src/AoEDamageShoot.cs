/*
 * Default area shot: creates one AOE around the weapon's unit or building owner, sending
 * Msg_TakeHitPoints with the weapon's damage through its trigger profile.
 */
using UnityEngine;

public class AoEDamageShoot: AoEWeapon.IAoEOnShoot
{
	public AoEDamageShoot()
	{
        
    }

    public void onShoot(AoEWeapon aoeWeapon)
    {

        if (aoeWeapon.isUnit)
        {
            new AOE(aoeWeapon.unitOwner, aoeWeapon.profile, MessageType.Msg_TakeHitPoints, aoeWeapon.damage);
        }
        else
        {
            new AOE(aoeWeapon.buildingOwner, aoeWeapon.profile, MessageType.Msg_TakeHitPoints, aoeWeapon.damage);
        }
    }
}
