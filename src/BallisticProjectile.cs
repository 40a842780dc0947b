/*
 * Projectile that expects the base init to have chosen BallisticLocomotion, and reads its Bézier
 * start angle to set the sprite's initial rotation. On impact it also plays the shooter's hit
 * effect. Its replay state is the target position followed by the current position.
 */
using UnityEngine;

public class BallisticProjectile : Projectile {

    public BallisticProjectile() {}

    protected override void Awake()
    {
        base.Awake();
    }

    public override bool init( BattleMap world,
        BattleMapGameEntity shooter,
        Vector2 target,
        int damage,
        int damageRadius,
        ProjectileModel projectileInfo,
        bool showDamageFloatingNumberOnInpact,
        bool criticalHit,
        IProjImpactBehaviour impBehaviour)
    {
        base.init(  world, 
                    shooter,
                    target, 
                    damage, 
                    damageRadius, 
                    projectileInfo, 
                    showDamageFloatingNumberOnInpact, 
                    criticalHit, 
                    impBehaviour );

        // The cast holds only for a model with IsBallistic set, since base.init picks the
        // locomotion from that flag.
        CSTransform.setRotationZ(this.transform, 
            ((BallisticLocomotion)this.locomotion).bezConfig.startAngleD);
        return true;
    }


    protected override void setImpacted(bool impacted)
    {
        base.setImpacted(impacted);
      
        // Runs after base.setImpacted, so the projectile is already dead and its impact behaviour
        // applied when the hit effect plays.
        battleMap.addEffectAndPlay(shooter.getCommonEffectModel().getHitEffect(), 0, 0, 0, 0, 0);
    }

    public override void SaveState(GarnoVik.MemStream.TMemoryStream memStream)
    {
        // Written as targetPos x, y then position x, y; AssertState checks the same four values in
        // the same order.
        memStream.WriteFloat( this.targetPos.x );
        memStream.WriteFloat( this.targetPos.y );
        memStream.WriteFloat( this.position.x );
        memStream.WriteFloat( this.position.y );
    }

    public override void RestoreState(GarnoVik.MemStream.TMemoryStream memStream)
    {
        throw new System.NotImplementedException();
    }

    public override void AssertState(GarnoVik.MemStream.TMemoryStream memStream)
    {
        memStream.LogAssertValue(this.targetPos.x, "BallisticProjectile::targetPos.x", GarnoVik.Replay.MediaReplay.sb);
        memStream.LogAssertValue(this.targetPos.y, "BallisticProjectile::targetPos.y", GarnoVik.Replay.MediaReplay.sb);
        memStream.LogAssertValue(this.position.x, "BallisticProjectile::position.x", GarnoVik.Replay.MediaReplay.sb);
        memStream.LogAssertValue(this.position.y, "BallisticProjectile::position.y", GarnoVik.Replay.MediaReplay.sb);
    }
}
