/*
 * Single-target impact that sends Msg_StartPosses from the shooter, with 0 as data, to a target
 * that is neither dead nor disabled; radius projectiles throw.
 */
using System;
using UnityEngine;

public class ImpactPosesBehaviour  : Projectile.IProjImpactBehaviour
{
    public ImpactPosesBehaviour()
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
                    // This cast throws for a non-unit shooter before the message is sent.
                    Unit caster = (Unit)projectile.shooter;
                    Singleton<MessageDispatcher>.Instance.DispatchMsg(0, projectile.shooter.getID(), projectile.entityTarget.getID(), MessageType.Msg_StartPosses, 0, true, true);
                }
            }
        }
        else
        {
            throw new System.NotImplementedException("revive for agro projectiles is not implemented");
        }
    }
}
