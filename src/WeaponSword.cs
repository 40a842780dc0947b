/*
 * Melee weapon for a unit that hits its current target directly with a damage message instead of
 * spawning a projectile.
 */
using UnityEngine;

public class WeaponSword : Weapon
{
	public WeaponSword(Unit owner,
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

	//hits the current target
	public override void shootAt(Vector2 pos)
	{
		if (numShootsRemaining() > 0 && isReadyForNextShot())
		{
			numShootsLeft--;

			UpdateTimeWeaponIsNextAvailable();

			// The critical roll runs first and the prefered-target multiplier then scales its
			// result, so if the critical turns 10 into 20 and the multiplier is 3, the hit deals
			// 60.
			int baseDamage = damage;
			bool criticalHit = tryCriticalHit(ref baseDamage);
			bool preferedHit = tryPreferedTarget(ref baseDamage);

			BattleMapGameEntity target = unitOwner.getTargetSys().getTarget();

			// With no target, the shot is still spent and the cooldown still starts, because both
			// were updated above.
			if (target != null)
			{
				Singleton<MessageDispatcher>.Instance.DispatchMsg(
					0.0,
					unitOwner.getID(),
					target.getID(),
					MessageType.Msg_TakeHitPoints,
					baseDamage);
			}

			sendDamageFloatingNumberMSG(criticalHit, baseDamage);

			unitOwner.battleMap.addEffectAndPlay(unitOwner.unitModel.AttackEffect, 0, 0);
			unitOwner.battleMap.addEffectAndPlay(unitOwner.unitModel.HitEffect, 0, 0);
		}
	}

	public override double getDesirability(double DistToTarget)
	{
		return (90);
	}

	protected override void initializeFuzzyModule()
	{

	}

	public override void render()
	{
		base.render();
	}
}
