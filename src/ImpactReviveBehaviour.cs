/*
 * Single-target impact that sends Msg_ReviveTo with the shooter unit as data, only while the
 * target reports isAlive; radius projectiles throw.
 */
using System;
using UnityEngine;

public class ImpactReviveBehaviour  : Projectile.IProjImpactBehaviour
{
    public ImpactReviveBehaviour()
    {
    }

    public void impact(Projectile projectile)
    {
        if (projectile.damageRadius == 0)
        {
            if (projectile.entityTarget != null && projectile.entityTarget.getID() == projectile.entityTargetId)
            {
                if (projectile.entityTarget.isAlive())
                {
                    // The shooter must be a Unit, since it is cast and passed as the message
                    // payload.
                    Unit caster = (Unit)projectile.shooter;
                    Singleton<MessageDispatcher>.Instance.DispatchMsg(0, projectile.shooter.getID(), projectile.entityTarget.getID(), MessageType.Msg_ReviveTo, caster, true, true);
                }
            }
        }
        else
        {
            throw new System.NotImplementedException("revive for agro projectiles is not implemented");
        }
    }
}
