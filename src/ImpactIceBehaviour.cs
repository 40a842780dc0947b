/*
 * Impact strategy for building-fired ice shots. It first applies the ordinary damage impact. It
 * then starts a rage profile built from the building model's IceTime, IceSpeedInc and
 * IceAttackSpeedInc. That profile goes to the same target, or over an AOE when the projectile has
 * a radius.
 */
using UnityEngine;

public class ImpactIceBehaviour  : Projectile.IProjImpactBehaviour
{
    public ImpactIceBehaviour()
    {
    }

    public void impact(Projectile projectile)
    {
        new ImpactDamageBehaviour().impact( projectile );

        // The shooter must be a Building; any other shooter makes this cast throw after the damage
        // has already been sent.
        Building building = (Building)projectile.shooter;

        RageSpell.RageProfile prof = new RageSpell.RageProfile(
                    building.buildingModel.IceTime,
                    0,
                    0,
                    building.buildingModel.IceSpeedInc,
                    building.buildingModel.IceAttackSpeedInc);

        Debug.Log("dev check recycle id. Look the code from impactDamageBehavior");
        if (projectile.damageRadius == 0)
        {
            // The ID check skips a target object that has since been reused by another entity, as in the damage path.
            if (projectile.entityTarget != null && projectile.entityTarget.getID() == projectile.entityTargetId)
            {
                // This message is sent without the dead, spawning or disabled checks that gate the
                // damage message.
                Singleton<MessageDispatcher>.Instance.DispatchMsg(0,
                                                         projectile.shooter.getID(),
                                                         projectile.entityTarget.getID(),
                                                         MessageType.Msg_StartRage,
                                                         prof, true, true);
            }
        }
        else
        {
            AOE.createProjectileAOE(projectile, MessageType.Msg_StartRage, prof);
        }
    }
}
