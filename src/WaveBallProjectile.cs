/*
 * Projectile that damages opponent units it passes, not only its target. Each time it enters a new
 * cell, it tests every opponent unit against its bounding radius and damages each unit at most
 * once. init snaps the target to its cell, scales the sprite to the radius and starts a traveling
 * effect lasting the flight. destroy removes that effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaveBallProjectile : Projectile
{
	Effect effect;

	/// <summary>
	/// IDs of units already hit by this shot; only keys are read, and init clears it so a
	/// re-initialised projectile starts with no hits.
	/// </summary>
	IDictionary<int, byte> collided  = new Dictionary<int, byte>();

    public WaveBallProjectile() {}

	public override bool init( BattleMap world,
		BattleMapGameEntity shooter,
		Vector2 target,
		int damage,
		int damageRadius,
		ProjectileModel projectileInfo,
        bool showDamageFloatingNumberOnInpact,
        bool criticalHit,
		IProjImpactBehaviour impB)
    {

		// Snapping through grid space makes the flight end at the world position of the target's
		// cell.
		Point cell = GridExtensions.worldSpaceToGridSpace(target, Constants.BATTLE_MAP_GRID_SPACE);
		target = GridExtensions.gridSpaceToWorldSpace(cell, Constants.BATTLE_MAP_GRID_SPACE);
		
		base.init( world, shooter, target, damage, damageRadius, projectileInfo, showDamageFloatingNumberOnInpact
                  ,criticalHit,impB );
		
        collided.Clear();
        
        CSTransform.setScale( this.transform, boundingRadius * 2, boundingRadius * 2);
        //turns
        
        
		if (!this.projModel.UseRotate)
		{
			Vector2 transl = target - this.origin;
			CSTransform.setRotationZ(myTransform, transl);
		}
		
		this.effect = this.battleMap.addEffectAndPlay( projModel.TravelingEffect, locomotion.duration , 0,0,0,0);
        return true;
    }

    public override void finalize()
	{
		base.finalize ();
	}

	public override void destroy()
	{
		battleMap.getEffectManager().removeEffect( effect, 0 );
	}

    protected override void cellChanged()
    {
        base.cellChanged();
        this.testForImpact();
    }

    void testForImpact()
    {
        IList<Unit> units = shooter.getTeam().getOpponent().getUnits();

        for (int i = 0; i < units.Count; ++i ){

            Unit unit = units[i];
            // Units that are spawning, dead, asleep, reviving, jumping or disabled are skipped
            // here, so they can still be hit from a later cell.
            if (unit.isSpawning() || unit.isDead() || unit.isSleeping() || unit.isReviving() || unit.isJumping() || unit.isDisabled())
            {
                continue;
            }

            int id = unit.getID();
            if (collided.ContainsKey(id))
            {
                continue;
            }

            // Squared distances are compared, e.g. with radius 0.5 a unit whose center is 0.5 away
            // gives 0.25 ≤ 0.25 and is hit.
            if (Vector2Utils.distanceSq(unit.getCenter(), this.position) <= boundingRadius * boundingRadius)
            {
                collided.Add(id, 0);

                Singleton<MessageDispatcher>.Instance.DispatchMsg(0, shooter.getID(), id, MessageType.Msg_TakeHitPoints, damageInflicted, true, true);
            }
        }
    }
}
