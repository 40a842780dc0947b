/*
 * Builds battle units from a pooled prefab. The constructor sets up a pool of up to 200 objects
 * with none preallocated. createUnit takes an object from the pool and initializes its Unit with a
 * combat-range behavior, search policies and one or two weapons chosen from the model. It then
 * offsets the sprite and sets up an HP bar. The Unit's recycled flag records whether this pooled
 * object already carries an HP bar from an earlier use.
 */
using UnityEngine;

public class UnitFactory
{

    public const int TEST_HERO_ID = 9999999;

    private const int POOL_MAX_SIZE = 200;
    private const int POOL_STARTS_OBJECTS = 0;

    private BattleMap world;
    private Sprite sprite;

    private GameObject unitRef;
    private ComplementFactory complementFactory;
    private GameObject refPrefab;

    public UnitFactory(BattleMap world, ComplementFactory complementFactory, Transform container)
    {
        this.world = world;
        this.complementFactory = complementFactory;
        refPrefab = Resources.Load<GameObject>("items/units/Unit");
        PoolSystem.initUnitPrefabPool(refPrefab,container,POOL_MAX_SIZE,POOL_STARTS_OBJECTS);
    }

    public Unit createUnit(UnitModel unitModel, Team team, int id)
    {
        GameObject unit = null;     

		unit = PoolSystem.unitPrefabPool.newObject ();
		                
        unit.name = unitModel.Name;
        Unit comp = unit.GetComponent<Unit>();
        // Read before init and before being set to true below, so a first-time object creates its
        // HP bar and a reused one looks up the existing child.
        bool wasRecycled = comp.recycled;

		comp = this.initUnitComponent (unit, team, unitModel, comp, id);
          
		Transform tf = unit.transform.FindChild ("Sprite");
		SpriteRenderer sr = tf.GetComponent<SpriteRenderer> ();

        Vector3 spriteLocalPos = getSpriteLocalPosition(unitModel.Width, unitModel.Height, sr.sprite, unitModel);
        tf.localPosition = spriteLocalPos;

		setHPBarProperties (wasRecycled, false, unit.transform, comp, team, spriteLocalPos);
        // Marks the pooled object so its next reuse skips HP-bar creation.
        comp.recycled = true;

        return comp;

    }

    /// <summary>
    /// A reused unit finds its child named HPBar; a new one gets a fresh bar from the complement
    /// factory. Either way the bar is positioned, shifted back by the sprite offset, and reset to
    /// track this unit.
    /// </summary>
    private void setHPBarProperties(bool wasUnitRecycled, bool newUnitIsHero, Transform unitT, Unit unit, Team team, Vector3 spriteLocalPos)
    {
        GameObject hpBarGO = null;
        if (wasUnitRecycled){
            Transform hpBar = unitT.Search<Transform>("HPBar");
            hpBarGO = hpBar.gameObject;
        }
        else{
            hpBarGO = complementFactory.createHPBar(newUnitIsHero);
        }

        complementFactory.setHPBarPosition(unitT, unit, hpBarGO, true, newUnitIsHero);  
        // Subtracts the sprite offset applied in createUnit from the bar's position.
        hpBarGO.transform.localPosition -= spriteLocalPos;
        HPBar hpB = hpBarGO.GetComponent<HPBar>();
        hpB.reset(unit);
    }

    /// <summary>
    /// Finds the Sprite child, offsets it with getSpriteLocalPosition, and returns that child.
    /// </summary>
    private Transform setTeamColor(GameObject unitStructure, UnitModel unitModel,  Team team)
    {
        Transform tf = unitStructure.transform.FindChild("Sprite");
        SpriteRenderer sr = tf.GetComponent<SpriteRenderer>();
        tf.localPosition = this.getSpriteLocalPosition(unitModel.Width, unitModel.Height, sr.sprite, unitModel);
        return tf;
    }

    /// <summary>
    /// For a cell width of 2, x = 1 × 0.275 − 0.1375 = 0.1375 and y = 0.16375, returning (0.1375,
    /// −0.16375, 0); a width of 1 gives x = 0 and y = 0.081875.
    /// </summary>
    public Vector3 getSpriteLocalPosition(int cellWidth, int cellHeight, Sprite sprite, UnitModel unitModel)
    {
        float x = (cellWidth / 2f) * 0.275f - (0.275f / 2);
        float y = ((cellWidth / 2f) * 0.16375f);
        return new Vector3(x, -y, 0);
    }

	/// <summary>
	/// Totals start from the model values, and critical probability is fixed at 0; the primary
	/// weapon passes maxShoots 0, so its shots are unlimited.
	/// </summary>
	private Unit initUnitComponent(GameObject gameObject,Team team, UnitModel unitModel, Unit unit, int id)
    {
		Weapon weapon = null;
		CombatRangeBehavior rangeBehavior = null;
        IUnitSearchTerminationPolices unitSearchTerminationlPolices = null;

        bool isDefender = team.action == TeamAction.defender;

        int HitpointsTotal = unitModel.Hitpoints;
        int damageTotal = unitModel.Damage;
        int criticalProbTotal = 0;

        float attackSpeedTotal = unitModel.AttackSpeed;

		weapon = createWeapon (unit, unitModel, isDefender, damageTotal, criticalProbTotal, attackSpeedTotal, unitModel.Projectile, 0);
      
		// MeleeCombatRange is compared lower-cased against "small", "big" and "archer"; any other
		// value leaves both the behavior and the policies null when they are passed to unit.init.
		if (unitModel.MeleeCombatRange.ToLower ().Equals ("small")) {
			rangeBehavior = new SmallMeleeCombatRange (world, unitModel.Name, unitModel.AggroRange, unitModel.AttackRange);
            unitSearchTerminationlPolices = new MeleeUnitSearchTerminationPolices(unit);
		}

		if (unitModel.MeleeCombatRange.ToLower ().Equals ("big")) {
			rangeBehavior = new BigMeleeCombatRange (world,unitModel.Name, unitModel.AggroRange, unitModel.AttackRange);
            unitSearchTerminationlPolices = new MeleeUnitSearchTerminationPolices(unit);
		}

		if (unitModel.MeleeCombatRange.ToLower ().Equals ("archer")) {
			rangeBehavior = new ArcherCombatRange (world,unitModel.Name, unitModel.AggroRange, unitModel.AttackRange, 0);
            unitSearchTerminationlPolices = new RangeUnitSearchTerminationPolices(unit, unitModel.AttackRange);
        }

        unit.init( world, team, unitModel, rangeBehavior, unitSearchTerminationlPolices, weapon, HitpointsTotal, id);

        // A non-empty Projectile2 adds a second weapon after unit.init, with its own damage and
        // shot limit but the same attack speed.
        if (!string.IsNullOrEmpty(unitModel.Projectile2))
        {
            Weapon weapon2 = createWeapon(unit, unitModel, isDefender, unitModel.Projectile2Damage, criticalProbTotal, attackSpeedTotal, unitModel.Projectile2, unitModel.Projectile2MaxShots);
            unit.getWeaponSys().addWeapon(weapon2);
        }

        return unit;
    }



	/// <summary>
	/// maxShoots above 0 becomes both count arguments (3 gives 3 and 3); 0 or less becomes
	/// int.MaxValue. Without a projectile, AttackCount 1 picks WeaponSuicide, then ImMineController
	/// picks WeaponEffect, otherwise WeaponSword.
	/// </summary>
	private Weapon createWeapon(Unit unit, UnitModel unitModel, bool isDefender, int damageTotal, int criticalProbTotal, float attackSpeedTotal, string projectileName, int maxShoots)
	{
		Weapon weapon = null;
		if (string.IsNullOrEmpty (projectileName)) { //Creation of a Grunt
		

			if (unitModel.AttackCount == 1)
			{
				weapon = new WeaponSuicide ( unit,(maxShoots>0?maxShoots:int.MaxValue), (maxShoots>0?maxShoots:int.MaxValue), damageTotal, criticalProbTotal, (0), false, 0);
			}else if (unitModel.ImMineController){

                weapon = new WeaponEffect(unit);
            }else{
                weapon = new WeaponSword (unit, (maxShoots>0?maxShoots:int.MaxValue), (maxShoots > 0 ? maxShoots : int.MaxValue), damageTotal, criticalProbTotal, (0), false, 0);
            }

		} else //Creation of an archer
		{
			// The projectile model is looked up by name at level 1.
			weapon = new WeaponProjectile (unit, (maxShoots>0?maxShoots:int.MaxValue), (maxShoots>0?maxShoots:int.MaxValue), BaseModel<ProjectileModel>.FindByName (projectileName, 1), damageTotal, criticalProbTotal, 0, false);
		}
	    
		return weapon;
	}

    /// <summary>
    /// A reused object finds the child named AttackRange, so that name must match the one given at
    /// creation. A new one instantiates the Range prefab at the unit's center and parents it under
    /// the unit.
    /// </summary>
    private void addAttackRange(GameObject unitStructure, Unit unit, UnitModel unitModel, bool recycled)
    {
        RangeController rangeContr = null;
        if (recycled) {
            rangeContr = unitStructure.transform.Search<RangeController>("AttackRange");        

        }else {          
            GameObject attRef = Resources.Load("items/complements/attackrange/Range") as GameObject;
            GameObject obj = Object.Instantiate(attRef) as GameObject;
            obj.name = "AttackRange";
            CSTransform.setPosition(obj.transform, unit.getCenter());
            obj.transform.parent = unitStructure.transform;

            rangeContr = obj.GetComponent<RangeController>();
        }

        rangeContr.init(unitModel.Width, unitModel.Height, unitModel.AttackRange, 0);
        unit.setAttackRangeRef(rangeContr);
        // Attack range is drawn light red at 10% alpha, while aggro range below is white at 10%
        // alpha.
        rangeContr.setColor(new Color(1, 0.5f, 0.5f, 0.1f));

    }

    /// <summary>
    /// Mirrors addAttackRange for the child named AggroRange, sized by AggroRange instead of
    /// AttackRange.
    /// </summary>
    private void addAggroRange(GameObject unitStructure, Unit unit, UnitModel unitModel, bool recycled)
    {
        RangeController rangeContr = null;

        if (recycled) {
            rangeContr = unitStructure.transform.Search<RangeController>("AggroRange");

        }
        else {
            GameObject attRef = Resources.Load("items/complements/attackrange/Range") as GameObject;
            GameObject obj = Object.Instantiate(attRef) as GameObject;
            obj.name = "AggroRange";
            CSTransform.setPosition(obj.transform, unit.getCenter());
            obj.transform.parent = unitStructure.transform;

            rangeContr = obj.GetComponent<RangeController>();
        }

        rangeContr.init(unitModel.Width, unitModel.Height, unitModel.AggroRange, 0);
        unit.setAggroRangeRef(rangeContr);
        rangeContr.setColor(new Color(1, 1, 1, 0.1f));
    }

    private void adjustGraphicsByUnit(TID tid, GameObject unit)
    {
    }

    public void clear()
    {
    }
}
