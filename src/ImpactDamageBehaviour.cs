/*
 * Damage impact strategy. A projectile with damageRadius 0 sends its damage straight to its
 * recorded target. One with a radius builds an AOE through AOE.createProjectileAOE carrying the
 * same damage.
 */
using UnityEngine;

public class ImpactDamageBehaviour  : Projectile.IProjImpactBehaviour
{
    public ImpactDamageBehaviour()
    {
    }

    public void impact(Projectile projectile)
    {
        int dmg = projectile.damageInflicted;
        if (projectile.damageRadius == 0)
        {
            // The ID check skips a target object that now carries a different ID from the one
            // recorded at firing.
            if (projectile.entityTarget != null && projectile.entityTarget.getID() == projectile.entityTargetId)
            {
                if (!projectile.entityTarget.isSpawning() && !projectile.entityTarget.isDead() && !projectile.entityTarget.isDisabled())
                {
                    Singleton<MessageDispatcher>.Instance.DispatchMsg(0, projectile.shooter.getID(), projectile.entityTarget.getID(), MessageType.Msg_TakeHitPoints, dmg, true, true);
                    if (projectile.criticalHit)
                    {
                        // Only critical hits raise a floating number here, through the shooter's
                        // current weapon.
                        projectile.shooter.getWeaponSys().getCurrentWeapon().sendDamageFloatingNumberMSG(projectile.criticalHit, dmg);
                    }	
                }
                
            }
        }
        else
        {
            AOE.createProjectileAOE(projectile, MessageType.Msg_TakeHitPoints, dmg);
        }
    }
}
