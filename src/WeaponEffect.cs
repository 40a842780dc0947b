using UnityEngine;

//this is a specialisation of the Weapon class. Instead of damaging its target
//it starts possessing it and plays the owner's attack effect.

public class WeaponEffect : Weapon
{
	/// <summary>
	/// Unlimited uses and zero damage; rateOfFire is zero, so the cooldown check always passes.
	/// </summary>
	public WeaponEffect(
		Unit owner)
		: base((int)TID.TID_TYPE_USER_UNIT_CHARACTERS,	
		int.MaxValue, //startNumShoots
		int.MaxValue, //maxShoots
		owner, //owner
		0, //damage
		0, //criticalHitProb
		0, //criticalHitMult
		false) //showDamageFloatingNumberOnInpact)
	{
		
	}

	//starts possessing the current target
	public override void shootAt(Vector2 pos)
	{
		if( numShootsRemaining() > 0 && isReadyForNextShot())
		{
			numShootsLeft--;

			UpdateTimeWeaponIsNextAvailable();

			// The target is read without a null check, so a target must be set before firing.
			BattleMapGameEntity entity = unitOwner.getTargetSys().getTarget();

			Singleton<MessageDispatcher>.Instance.DispatchMsg(
				0.0,
				unitOwner.getID(),
				entity.getID(),
				MessageType.Msg_StartPosses,
				unitOwner.unitModel.PossesDuration);
			
			//play the attack effect
			unitOwner.battleMap.addEffectAndPlay(unitOwner.unitModel.AttackEffect,0,0);
		}
	}
}
