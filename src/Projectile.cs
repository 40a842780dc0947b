using UnityEngine;
using Cocos2D;
using GarnoVik.MemStream;

/// <summary>
/// Entity for a shot in flight. It picks its path in init and runs its impact behaviour once, when
/// the path finishes.
/// </summary>
public class Projectile : BattleMapGameEntity, ITMemoryStream {

    //a projectile has its own model
    public ProjectileModel projModel;
    public BattleMapGameEntity shooter;
    public BattleMapGameEntity entityTarget;
    public int entityTargetId;
    public Vector2 targetPos;
    public BattleMap world;

    public Vector2 origin;

    //this is the sprite renderer for the projectile. 
    public SpriteRenderer spRenderer;

    //this stores various amounts by which a projectile can kill a bacot
    public int damageInflicted;

    //the damage radius
    public int damageRadius;

    //this is set to true when the projectile hits its target (or hits a wall)
    //and is used by the main loop to determine when to delete a projectile
    public bool bImpacted;

    //this is the cell the projectile has impacted in. It's only set when a 
    //projectile impacts from a long distance. This is so that the surrounding
    //area can be queried for possible bots that can then share in the damage 
    //(look at projectile animation)
    public Point impactCell;

    public bool showDamageFloatingNumberOnInpact;

    public bool criticalHit;

    public float ownerRateOfFire;

    public IProjImpactBehaviour impactBehaviour;

    protected Point prevCell;

    public ProjectileLocomotion locomotion;

    Regulator rotationRegulator = null;

    public Projectile() {}

    protected override void Awake()
    {
        base.Awake();
        this.spRenderer = GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Needs the shooter to have a target and a current weapon; either one being null throws.
    /// </summary>
    public virtual bool init( BattleMap world,
                              BattleMapGameEntity shooter,
                              Vector2 targetPos,
                              int damage,
                              int damageRadius,
                              ProjectileModel projectileInfo,
        bool showDamageFloatingNumberOnInpact,
        bool criticalHit,
        IProjImpactBehaviour impBehaviour)
    {


        // Gives a fresh ID on each init, so a recycled projectile never keeps an old ID.
        init(AdminID.getNextValidID(), world);
        this.world = world;

        this.targetPos = targetPos;

        //robots's can be killed by more than one projectile type
        this.bImpacted = false;

        this.damageInflicted = damage;

        //set the radious value (0 for normal projectiles> 0 for agro ones)
        this.damageRadius = damageRadius;
        this.boundingRadius = projectileInfo.Radius;

        //store a point to the shooter
        this.shooter = shooter;

		//set the shooter's target into the projectile to be able to create the progressive projectiles
		this.entityTarget = shooter.getTargetSys().getTarget();
		// The ID is kept so impact can tell whether the target object was reused by another
		// entity.
		this.entityTargetId = this.entityTarget.getID();
      
        this.showDamageFloatingNumberOnInpact = showDamageFloatingNumberOnInpact;

        this.criticalHit = criticalHit;

        ownerRateOfFire = shooter.getWeaponSys().getCurrentWeapon().getRateOfFire();

        //a pointer to a projectile model type
        this.projModel = projectileInfo;
        
        this.impactBehaviour = impBehaviour;
     

        //make adjustments to the start position so that the projectile starts at the 
        //weapon sprite's 'muzzle' Not used at the moment but still necessary
        this.origin = shooter.getCenter();

        // The locomotion is built before the offset below, so the path starts from
        // shooter.getCenter(), not from the offset position.
        if (projModel.IsBallistic) {
            this.locomotion = new BallisticLocomotion(this);
        }else { 
            this.locomotion = new LinealLocomotion(this);
        }

        Vector2 disp = targetPos - shooter.getCenter();
        int startDir = disp.x < 0 ? -1 : 1;

        // The offset is mirrored toward the target's side, e.g. StartOffset 10 with the target on
        // the left gives x-10, plus StartHeight on y.
        this.origin += new Vector2( ((float)projModel.StartOffset) * (float)(startDir), projModel.StartHeight);
        setPos(this.origin);


        this.updateCellFromPos(Constants.BATTLE_MAP_GRID_SPACE);
        // Set to the starting cell so the first cellChanged happens only on a real move.
        this.prevCell = this.cell;

        if (this.damageRadius > 0)
        {
             this.impactCell = GridExtensions.worldSpaceToGridSpace(targetPos, Constants.BATTLE_MAP_GRID_SPACE);
        }


        this.useTopLayer( projModel.UseTopLayer);

        BattleMapGameEntity.onProjectileSpawn( this );


        if (this.projModel.UseRotate)
        {
            if (this.rotationRegulator == null)
            {
                // The regulator is reused across inits and reset instead of reallocated.
                this.rotationRegulator = new Regulator(12.0f, true);
            }
            else
            {
                this.rotationRegulator.reset();
            }
        }
        else
        {
            this.rotationRegulator = null;
        }

        this.setAlive();

        return true;
    }



    protected virtual void cellChanged()
    {
        this.updateSortingOrder();
        this.prevCell = this.cell;
    }

    /// <summary>
    /// Impact happens on the update after the path finishes, so the last position is drawn once.
    /// </summary>
    public override void update(float dt){


        bool was_done = this.locomotion.isDone();

        if (was_done) {
            // The isDead guard keeps impact from running again on later updates.
            if (!isDead())
            {
                this.setImpacted(true);
            }
        }
        else
        {
            Vector2 prevPos = this.position;
            this.locomotion.update(dt);

            //update the cell the projectile is in

            if (this.prevCell.x != this.cell.x || this.prevCell.y != this.cell.y)
            {
                this.cellChanged();
            }

            if (this.projModel.UseRotate == true && rotationRegulator.isReady() == true)
            {
                // Rotation runs only when both x and y changed, so purely horizontal or vertical
                // moves never turn the sprite.
                if (prevPos.x != position.x && prevPos.y != position.y)
                {
                    updateRotation(prevPos, position);
                }
            }
        }
    }

    private void updateRotation(Vector2 from, Vector2 to)
    {
        Vector2 dir = to - from;
        float angle = Mathf.Atan2(dir.y, dir.x);
        // Converts radians to degrees, then wraps the result into 0..360.
        float angle2 = angle * 57.295f;

        if (angle2 < 0)
        {
            angle2 += 360;
        }

        CSTransform.setRotationZ( this.transform, angle2);
    }

    public override void render()
    {
        base.render();
    }

    public override Vector2 getCenter()
    {
        return position;
    }

    public bool hasImpacted()
    {
        return bImpacted;
    }


    /// <summary>
    /// Marks dead before the behaviour runs; the impacted argument is not used here.
    /// </summary>
    protected virtual void setImpacted(bool impacted)
    {
        this.setDead();

        if (impactBehaviour != null)
        {
            this.impactBehaviour.impact(this);
        }

        BattleMapGameEntity.onProjectileDied(this);
    }

    protected void updateSortingOrder()
    {
        // The +1000 keeps projectiles drawn above tiles of the same cell order.
        this.spRenderer.sortingOrder = TileUtils.calculateLayerSortingOrder(this.cell, 160) + 1000;
    }

    protected void useTopLayer( bool useTopLayer)
    {
        this.spRenderer.sortingLayerName = "Default";

        if (!useTopLayer)
        {
            //move the projectiles to the ground layer
            this.spRenderer.sortingLayerName = "BuildingGround";
        }
        
    }

    /// <summary>
    /// Builds a circular area of radius damageRadius around impactCell, treated as a 2x2 entity.
    /// Attackers' shots hit units only; defenders' shots hit units and buildings.
    /// </summary>
    public GameTrigger.TriggerProfile createImpactTriggerProfile()
    {
        GameTrigger.TriggerProfile profile = new GameTrigger.TriggerProfile();

        if (this.shooter.getTeamAction() == TeamAction.attack)
        {
            profile.affectTeam = AffectToTeam.Attacker;
            profile.affectEntities = AffectToEntities.Unit;
        } else
        {
            profile.affectTeam = AffectToTeam.Defender;
            profile.affectEntities = AffectToEntities.UnitAndBuilding;
        }

        profile.shared = true;
        profile.TID = TID.TID_TRIGGER_AOE;
        profile.targetPerSec = 0;
        profile.startDelay = 0;
        profile.durationActive = 0;
        profile.entityLowerLeft = impactCell;
        profile.entityWidth = 2;
        profile.entityHeight = 2;
        profile.tileRange = damageRadius;
        profile.shape = GameTriggerRegion.Shape.Circular;

        return profile;
    }

	public override ICommonEffectModel getCommonEffectModel()
	{
		return projModel;
	}

    public interface IProjImpactBehaviour {
        void impact(Projectile projectile);
    }

    public virtual void SaveState(TMemoryStream memStream)
    {

    }

    public virtual void RestoreState(TMemoryStream memStream)
    {

    }

    public virtual void AssertState(TMemoryStream memStream)
    {

    }
}
