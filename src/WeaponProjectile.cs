using UnityEngine;

//this is a specialisation of the Weapon class. It is used to represent weapons
//that launch projectiles, both for units and for tower buildings.

public class WeaponProjectile : Weapon
{
	private ProjectileModel projModel;

	public WeaponProjectile(
		Unit owner,
		int nShoots,
		int maxShoots,
		ProjectileModel projectileModel,
		int damage,
		int criticalHitProb,
		float criticalHitDamageMult,
		bool showDamageFloatingNumberOnInpact)
		: base((int)projectileModel.WeaponTID,
				nShoots,
				maxShoots,
				owner,
				damage,
				criticalHitProb,
				criticalHitDamageMult,
				showDamageFloatingNumberOnInpact)
	{
		//setup the vars
		projModel = projectileModel;
	}

	//This construction is used for Tower bullets
	public WeaponProjectile(
		Building owner,
		ProjectileModel projectileModel,
		int damage,
		float rateOfFire,
		bool showDamageFloatingNumberOnInpact)
		: base((int)projectileModel.WeaponTID,
				int.MaxValue, //startNumShoots
				int.MaxValue, //maxShoots
				owner,
				damage,
				0, //criticalHitProb
				0, //criticalHitMult
				showDamageFloatingNumberOnInpact,
				rateOfFire)
	{
		projModel = projectileModel;
	}

	//shoots a projectile in a certain direction
	public override void shootAt(Vector2 pos)
	{
		if (numShootsRemaining() > 0 && isReadyForNextShot())
		{
			// Ammo and cooldown are spent before the projectile is created, even when the unit
			// branch adds bonus damage.
			numShootsLeft--;

			UpdateTimeWeaponIsNextAvailable();

			int baseDamage = damage;
			bool preferedHit;
			if (isUnit)
			{
				// Units get the preferred-target bonus but no critical roll, and always pass false
				// as critical to the projectile.
				preferedHit = tryPreferedTarget(ref baseDamage);

				//add a new projectile to the game world
				unitOwner.battleMap.addProjectile(projModel,
					unitOwner,
					baseDamage,
					0,
					pos,
					showDamageFloatingNumberOnInpact,
					false);

				unitOwner.battleMap.addEffectAndPlay(unitOwner.unitModel.AttackEffect, 0, 0);
			}
			else
			{
				//try critical hit on base specifics first
				bool criticalHit = tryCriticalHit(ref baseDamage);

				//add a new projectile to the game world
				buildingOwner.battleMap.addProjectile(projModel,
					buildingOwner,
					baseDamage,
					0,
					pos,
					showDamageFloatingNumberOnInpact,
					criticalHit);

				//play sfx and fx if any
				buildingOwner.battleMap.addEffectAndPlay(buildingOwner.buildingModel.AttackEffect, 0, 0);
			}
		}
	}

	public override float getDesirability(BattleMapGameEntity entity)
	{
		// Empty weapons score zero, so the AI never picks them.
		if (numShootsLeft == 0)
		{
			dLastDesirabilityScore = 0;
		}
		else
		{
			TID tid = entity.getCommonModel().getTID();

			// Scoring depends on the weapon type, not the target: 1 means usable, 0 means not.
			switch ((TID)getWeaponType())
			{
				case TID.TID_TYPE_CHAT_MSG_SYSTEM: // tid type is TID_CHAT_MSG_SYSTEM for dead player
					dLastDesirabilityScore = tid.isDeadCharacterTID() ? 1 : 0;
					break;
				case TID.TID_WEAPON_MAGIC_HEAL:
					// The heal weapon only scores allied units; reading unitOwner here assumes a
					// unit owner.
					dLastDesirabilityScore = tid.isUnitTid()
						? (entity.getTeamAction() == unitOwner.getTeamAction())
							? 1
							: 0
						: 0;
					break;
				default:
					// Default weapons skip dead targets and allies and score any living enemy,
					// unit or not, as 1.
					if (tid.isDeadCharacterTID())
					{
						dLastDesirabilityScore = 0;
					}
					else if ((entity.getTeamAction() == unitOwner.getTeamAction()))
					{
						dLastDesirabilityScore = 0;
					}
					else if (tid.isUnitTid())
					{
						dLastDesirabilityScore = 1;
					}
					else
					{
						dLastDesirabilityScore = 1;
					}
					break;
			}
        }
		return dLastDesirabilityScore;
	}

	public float getMaxProjectileSpeed()
	{
		return projModel.Speed;
	}
}
