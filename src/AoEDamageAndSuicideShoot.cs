using UnityEngine;

public class AoEDamageAndSuicideShoot : AoEWeapon.IAoEOnShoot
{
    public AoEDamageAndSuicideShoot()
	{
    }

    public void onShoot(AoEWeapon aoeWeapon)
    {
        int id = 0;

        if (aoeWeapon.isUnit)
        {
            id = aoeWeapon.unitOwner.getID();
            new AOE(aoeWeapon.unitOwner, aoeWeapon.profile, MessageType.Msg_TakeHitPoints, aoeWeapon.damage);
        }
        else
        {
            id = aoeWeapon.buildingOwner.getID();
            new AOE(aoeWeapon.buildingOwner, aoeWeapon.profile, MessageType.Msg_TakeHitPoints, aoeWeapon.damage);
        }


        // Sender 0 with a huge damage value makes the owner kill itself.
        Singleton<MessageDispatcher>.Instance.DispatchMsg(0, 0, id, MessageType.Msg_TakeHitPoints, 99999999, true, true);
    }
}
