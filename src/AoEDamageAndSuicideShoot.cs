/*
 * Runs the plain area-damage shot first, then dispatches Msg_TakeHitPoints of 99999999 to the
 * weapon's own owner, found by the unit's or building's ID.
 */
using UnityEngine;

public class AoEDamageAndSuicideShoot : AoEWeapon.IAoEOnShoot
{
    public AoEDamageAndSuicideShoot()
	{
    }

    public void onShoot(AoEWeapon aoeWeapon)
    {
        new AoEDamageShoot().onShoot(aoeWeapon);

        int id = 0;

        if (aoeWeapon.isUnit)
        {
            id = aoeWeapon.unitOwner.getID();
        }
        else
        {
            id = aoeWeapon.buildingOwner.getID();
        }


        Singleton<MessageDispatcher>.Instance.DispatchMsg(0, 0, id, MessageType.Msg_TakeHitPoints, 99999999, true, true);
    }
}
