/*
 * Area-of-effect weapon owned by a unit or a building, which builds one shared GameTrigger profile
 * from its area settings at construction. On each allowed shot, shootAt spends a shot and restarts
 * the fire-rate timer. It moves the area to the owner's cell unless the weapon is static, and
 * picks a visual effect. It then hands itself to the IAoEOnShoot strategy, which reads profile,
 * damage and owner to create the actual area. setShootBehaviour must be called before the first
 * shot.
 */
using UnityEngine;
using Cocos2D;

public class AoEWeapon : Weapon {

    //game trigger profile
    public GameTrigger.TriggerProfile profile;

    /// <summary>
    /// When true the area keeps the eLowerLeft given to init; when false shootAt moves it before
    /// every shot.
    /// </summary>
    private bool isStatic;

    /// <summary>
    /// Strategy invoked once per fired shot; implementations read profile, damage and owner from
    /// the weapon passed in.
    /// </summary>
    public interface IAoEOnShoot {
        void onShoot(AoEWeapon aoeWeapon);
    }

    /// <summary>
    /// Null until setShootBehaviour is called, and shootAt calls it without a check.
    /// </summary>
    IAoEOnShoot aoeShootEffect;

    /// <summary>
    /// Both constructors differ only in owner type; they pass int.MaxValue for the first two base
    /// arguments and delegate the area setup to init.
    /// </summary>
    public AoEWeapon( Unit owner, int nShoots, int maxShoots, int damage, int attackRange
                     ,int criticalHitProb, float criticalHitDamageMult  , bool showDamageFloatingNumberOnInpact
                     ,float rateOfFire, GameTriggerRegion.Shape shape, float angleD
                     ,bool isStatic, Point eLowerLeft, int eWidth, int eHeight
                     ,AffectToTeam affectToTeam, AffectToEntities affectToEntities )
            : base(ClassType.Type_AoE, int.MaxValue, int.MaxValue, owner, damage, criticalHitProb, criticalHitDamageMult,
                  showDamageFloatingNumberOnInpact,  rateOfFire)
    {


        init(nShoots, maxShoots, damage, attackRange, criticalHitProb,
                criticalHitDamageMult, showDamageFloatingNumberOnInpact, rateOfFire, shape, angleD,
                isStatic, eLowerLeft, eWidth, eHeight, affectToTeam, affectToEntities);
    }

    public AoEWeapon(Building owner, int nShoots, int maxShoots, int damage, int attackRange, int criticalHitProb, 
        float criticalHitDamageMult, bool showDamageFloatingNumberOnInpact,
        float rateOfFire, GameTriggerRegion.Shape shape, float angleD,
        bool isStatic, Point eLowerLeft, int eWidth, int eHeight,
        AffectToTeam affectToTeam, AffectToEntities affectToEntities)
        : base(ClassType.Type_AoE, int.MaxValue, int.MaxValue, owner, damage,
            criticalHitProb, criticalHitDamageMult, showDamageFloatingNumberOnInpact, rateOfFire)
    {


        init(nShoots, maxShoots, damage, attackRange, criticalHitProb,
            criticalHitDamageMult, showDamageFloatingNumberOnInpact, rateOfFire, shape, angleD,
            isStatic, eLowerLeft, eWidth, eHeight, affectToTeam, affectToEntities);
    }

    /// <summary>
    /// Fills the trigger profile with zero start delay, zero active duration and zero targets per
    /// second; tileRange is the attack range and the entity footprint is eWidth by eHeight.
    /// </summary>
    void init(int nShoots, int maxShoots, int damage, int attackRange, int criticalHitProb,
       float criticalHitDamageMult, bool showDamageFloatingNumberOnInpact,
       float rateOfFire, GameTriggerRegion.Shape shape, float angleD,
       bool isStatic, Point eLowerLeft, int eWidth, int eHeight,
       AffectToTeam affectToTeam, AffectToEntities affectToEntities){
        
        this.isStatic = isStatic;

        //setup the game application profile
        //We are going to inflict some damage to the attacker's team with all enemies
        //It could be a lot more complicated or it could be an event at a concrete position
        //and inflicting damage only to certain robots, etc
        profile = new GameTrigger.TriggerProfile();
        profile.affectTeam   = affectToTeam;
        profile.affectEntities = affectToEntities;
        profile.shared = true;
        profile.TID = TID.TID_TRIGGER_AOE;
        profile.targetPerSec = 0;
        profile.startDelay = 0;
        profile.durationActive = 0;

        profile.tileRange = attackRange;
        profile.entityWidth = eWidth;
        profile.entityHeight = eHeight;

        profile.shape = shape;
        profile.angleD = angleD;
        // Only a static area takes eLowerLeft here; a moving one gets its lower-left cell in
        // shootAt.
        if (this.isStatic) {
            profile.entityLowerLeft = eLowerLeft;
        }
    }

    public void setShootBehaviour( IAoEOnShoot shootB ){
        aoeShootEffect = shootB;
    }

    public override void shootAt(Vector2 pos)
    {

        // A shot needs both a remaining shot and a ready fire-rate timer; otherwise the call does
        // nothing at all.
        if (this.numShootsRemaining() > 0 && this.isReadyForNextShot())
        {

            this.numShootsLeft--;
            UpdateTimeWeaponIsNextAvailable();

            if (!this.isStatic)
            { 
                // Reads unitOwner's current cell, so a non-static weapon relies on having a unit
                // owner.
                profile.entityLowerLeft = unitOwner.cell;
            }

            string effectName = null;
            if (this.isUnit)
            {
                effectName = "AOE Projectile";
            }
            else
            {
                // Buildings use their model's AttackEffect, falling back to "Pump Tower Hit" when
                // that is null or empty.
                effectName = string.IsNullOrEmpty( buildingOwner.buildingModel.AttackEffect) ? "Pump Tower Hit" : buildingOwner.buildingModel.AttackEffect;
            }

            float angleD = 0;
            Vector2 origin = isUnit ? this.unitOwner.getCenter() : this.buildingOwner.getCenter();

            // For cones, profile.dir is the unit vector from the owner's center toward pos, and
            // its angle in degrees goes to the effect; pos straight above origin gives Atan2(1,0)
            // = π/2, about 90 degrees.
            if (this.profile.shape == GameTriggerRegion.Shape.Cone)
            {
                profile.dir = (pos - origin).normalized;
                float angle = Mathf.Atan2(profile.dir.y, profile.dir.x);

                angleD = angle * 57.295f;
                effectName = "Cone Tower Hit";
            }

            // Runs after the profile's position and direction are set for this shot, and before
            // the visual effect is started.
            aoeShootEffect.onShoot( this );

            // Trigger Effect
            Singleton<BattleMap>.Instance.addEffectAndPlay(effectName, 0.2f, origin.x , origin.y, profile.tileRange, angleD );
        }

    }
}
