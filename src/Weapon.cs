using UnityEngine;

//responsibilities:
//to maintain a weapon's operational state. How much ammo it has, when it can be discharged etc.

//This is the base class for all weapons. Each derived class implements
//shootAt(Vector2), which discharges the weapon towards a position.

public abstract class Weapon
{
	protected float dLastDesirabilityScore;
	public Building buildingOwner;
	public Unit unitOwner;
	public bool isUnit;

	// this is a type value of the weapon, for example a pistol
	protected int type;
	//the number of rounds the weapon has left before it needs reloading
	protected int numShootsLeft;
	//the maximum number of shoots the weapon can hold
	protected int maxShoots;
	//the battle time at which the weapon can be discharged again
	protected double timeNextShootAvaliable;
	//how quickly this weapon can be discharged
	protected float rateOfFire;

	//how much damage does this weapon cause?
	public int damage;
	protected int defaultDamage;
	protected int incDamageTimes;
	private int criticalHitProb;
	private float criticalHitMult;
	protected bool showDamageFloatingNumberOnInpact;

	/// <summary>
	/// Constructor for unit-owned weapons; sets unitOwner and isUnit, leaving buildingOwner null.
	/// </summary>
	public Weapon(int gunType,
					int numStartShoots,
					int maxShoots,
					Unit owner,
					int damage,
					int criticalHitProb,
					float criticalHitMult,
					bool showDamageFloatingNumberOnInpact,
					float rateOfFire = 0)
		: this(gunType,
				numStartShoots,
				maxShoots,
				damage,
				criticalHitProb,
				criticalHitMult,
				showDamageFloatingNumberOnInpact,
				rateOfFire)
	{
		unitOwner = owner;
		isUnit = true;
		
	}

	/// <summary>
	/// Constructor for building-owned weapons; unitOwner stays null, so code that reads unitOwner
	/// must check isUnit first.
	/// </summary>
	public Weapon(int gunType,
					int numStartShoots,
					int maxShoots,
					Building owner,
					int damage,
					int criticalHitProb,
					float criticalHitMult,
					bool showDamageFloatingNumberOnInpact,
					float rateOfFire = 0)
		: this(gunType,
				numStartShoots,
				maxShoots,
				damage,
				criticalHitProb,
				criticalHitMult,
				showDamageFloatingNumberOnInpact,
				rateOfFire)
	{
		buildingOwner = owner;
		isUnit = false;
	}

	/// <summary>
	/// Shared setup; damage and defaultDamage start equal so setDefaultDamage can undo later
	/// changes.
	/// </summary>
	private Weapon(int gunType,
					int numStartShoots,
					int maxShoots,
					int damage,
					int criticalHitProb,
					float criticalHitMult,
					bool showDamageFloatingNumberOnInpact,
					float rateOfFire = 0)
	{
		//setup default state for any weapon
		type = gunType;
		numShootsLeft = numStartShoots;
		this.maxShoots = maxShoots;

		this.damage = damage;
		defaultDamage = damage;
		this.criticalHitProb = criticalHitProb;
		this.criticalHitMult = criticalHitMult;

		this.rateOfFire = rateOfFire;
		// Zero lets the first shot fire at once, since any battle time is at or past it.
		timeNextShootAvaliable = 0.0;

		dLastDesirabilityScore = 0;
		this.showDamageFloatingNumberOnInpact = showDamageFloatingNumberOnInpact;
	}

	//each subclass may implement this differently
	public abstract void shootAt(Vector2 pos);

	public virtual void render()
	{
	}

	public virtual double getDesirability(double DistToTarget)
	{
		return 0;
	}

	public virtual float getDesirability(BattleMapGameEntity entity)
	{
		return 0;
	}

	//returns the desirability score of this weapon(only used by the AI)
	public double getLastDesirabilityScore()
	{
		return dLastDesirabilityScore;
	}

	//return the number of rounds remaining for this weapon
	public int getNumShootsRemaining()
	{
		return numShootsLeft;
	}

	//decrease the remaining number of rounds by one
	public void decrementNumRounds()
	{
		// Never goes below zero; int.MaxValue counts as unlimited ammo.
		if (numShootsLeft > 0) { numShootsLeft--; }
	}

	//retrieve unique id of this weapon
	public int getWeaponType()
	{
		return type;
	}

	protected bool isReadyForNextShot()
	{
		// A rateOfFire of zero or less means no cooldown, so the weapon is always ready.
		return rateOfFire > 0 ? timeNextShootAvaliable - SingletonEntity<GlobalTimePlanner>.Instance.battleNowSec() <= 0 : true;
	}

	protected void UpdateTimeWeaponIsNextAvailable()
	{
		if (rateOfFire > 0)
		{
			// Example: a shot at battle time 10.0 with rateOfFire 0.5 blocks firing until 10.5.
			timeNextShootAvaliable = SingletonEntity<GlobalTimePlanner>.Instance.battleNowSec() + rateOfFire;
		}
	}

	public virtual bool AimAt(Vector2 target)
	{
		return true;
	}

	public virtual void incrementShootsShooted(int num)
	{
		numShootsLeft += num;
		// Result stays in 0..maxShoots, so a negative num can take rounds away but never below
		// zero.
		numShootsLeft = Mathf.Clamp(numShootsLeft, 0, maxShoots);
	}

	public int numShootsRemaining()
	{
		return numShootsLeft;
	}

	protected virtual void initializeFuzzyModule()
	{
	}

	public float getRateOfFire()
	{
		return rateOfFire;
	}

	public bool tryCriticalHit(ref int damage)
	{
		bool criticalHit = false;

		// Zero probability skips the roll, which keeps building weapons from ever landing critical
		// hits.
		if (criticalHitProb > 0)
		{
			criticalHit = CriticalHitHelper.tryCriticalHit(criticalHitProb, criticalHitMult, ref damage);
		}
		
		return criticalHit;
	}

	protected bool tryPreferedTarget(ref int damage)
	{
		int targetMultiplier = 0;
		// A Unity object's bool conversion is false when unitOwner is null or destroyed, and the
		// building branch is taken then.
		bool preferedHit = unitOwner
			? unitOwner.getTargetSys().isPreferedTarget(ref targetMultiplier)
			: buildingOwner.getTargetSys().isPreferedTarget(ref targetMultiplier);
		
		// The multiplier replaces nothing when there is no match; example: damage 20 with
		// multiplier 3 gives 60.
		if (preferedHit)
			damage = damage * targetMultiplier;

		return preferedHit;
	}

	public void sendDamageFloatingNumberMSG(bool criticalHit, int damageAsValue)
	{
		if (showDamageFloatingNumberOnInpact)
		{
			BattleMapGameEntity target = (unitOwner ? unitOwner.getTargetSys().getTarget() : buildingOwner.getTargetSys().getTarget());

			// Skipped with no target, so damage on a lost target shows no number.
			if (target != null)
			{
				FloatingElementInfo info = new FloatingElementInfo();
				info.criticalHit = criticalHit;
				info.text = damageAsValue.ToString();
				// The number lasts one firing interval; a rateOfFire of zero gives an infinite
				// lifetime in float division.
				info.lifeTime = 1 / rateOfFire;

				Singleton<MessageDispatcher>.Instance.DispatchMsg(
					0.0,
					unitOwner ? unitOwner.getID() : buildingOwner.getID(),
					unitOwner ? unitOwner.getTargetSys().getTarget().getID() : buildingOwner.getTargetSys().getTarget().getID(),
					MessageType.Msg_ShowDamageFloatingNumber,
					info);
			}
		}
	}

	public void setDamage(int newDamage)
	{
		damage = newDamage;
	}

	public int getDefaultDamage()
	{
		return defaultDamage;
	}

	public int getDamage()
	{
		return damage;
	}

	public void setDefaultDamage()
	{
		damage = defaultDamage;
		incDamageTimes = 0;
	}
}
