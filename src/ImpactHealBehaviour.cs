/*
 * Single-target impact that sends Msg_StartMagicHeal, with the shooter's unit model as data, to a
 * target that is neither dead nor disabled; radius projectiles throw.
 */
using System;
using UnityEngine;

public class ImpactHealBehaviour  : Projectile.IProjImpactBehaviour
{
    public ImpactHealBehaviour()
    {
    }

    public void impact(Projectile projectile)
    {
        if (projectile.damageRadius == 0)
        {
            if (projectile.entityTarget != null && projectile.entityTarget.getID() == projectile.entityTargetId)
            {
                if (!projectile.entityTarget.isDead() && !projectile.entityTarget.isDisabled())
                {
                    // The cast requires the shooter to be a Unit.
                    Singleton<MessageDispatcher>.Instance.DispatchMsg(0, projectile.shooter.getID(), projectile.entityTarget.getID(), MessageType.Msg_StartMagicHeal, ((Unit)projectile.shooter).unitModel, true, true);
                }
            }
        }
        else
        {
            throw new System.NotImplementedException("revive for agro projectiles is not implemented");
        }
    }
}
