using UnityEngine;

//this is a specialisation of the Weapon class. Discharging it kills its own owner.

public class WeaponSuicide : Weapon
{
	public WeaponSuicide(
		Unit owner,
		int nShoots,
		int maxShoots,
		int damage,
		int criticalHitProb,
		float criticalHitDamageMult,
		bool showDamageFloatingNumberOnInpact,
		float rateOfFire)
		: base((int)TID.TID_TYPE_USER_UNIT_CHARACTERS_GUARDSMAN,
				nShoots,
				maxShoots,
				owner,
				damage,
				criticalHitProb,
				criticalHitDamageMult,
				showDamageFloatingNumberOnInpact,
				rateOfFire)
	{
		
	}

	//kills the owner of this weapon
	public override void shootAt(Vector2 pos)
	{
		// Ammo is not spent and no cooldown is set, so every ready call sends the message again.
		if (numShootsRemaining() > 0 && isReadyForNextShot())
		{
			// The huge hit-point loss is sent to the owner's own ID, so the owner takes it.
			Singleton<MessageDispatcher>.Instance.DispatchMsg(
				0.0,
				0,
				unitOwner.getID(),
				MessageType.Msg_TakeHitPoints,
				99999999);
		}
	}
}
