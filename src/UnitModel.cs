/*
 * Describes one level of one unit type loaded through BaseModel and answers the ICommonModel,
 * ICommonEffectModel and IUnitTransform queries from those fields. Upgrade getters read the model
 * that getNextLevel returns, so a level's own cost, time and XP fields describe reaching that
 * level, and the top level reports 0. The attack, hit and die effect getters read the level-1
 * model of the same TID. OnLoadComplete adds five built-in units to the name cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

[System.Serializable]
public class UnitModel : BaseModel<UnitModel>, ICommonEffectModel, ICommonModel, IUnitTransform
{
  /// <summary>
  /// This is the wildcard value of PreferedTargetBuildingClassDamage; isPreferedTarget treats a
  /// unit carrying it as preferring every target.
  /// </summary>
  public const string PREFERED_TARGET_BUILDING = "Building";
      
  /// <summary>
  /// These are the values UnitType is compared against; only Attack and Defense make
  /// showInResearchLab true.
  /// </summary>
  public class UnitTypeStr
  {
    public const string Attack = "Attack";
    public const string Defense = "Defense";
    public const string Monster = "Monster";
    public const string Spell = "Spell";
  }

	public string Name;
	public TID TID;
	public string CharacterNameTID;
	public string InfoTID;
	public string SWF;
	public string UnitType;
	public int HousingSpace;
	public int BuildingUnlockLevel;
	public int ResearchLabLevel;
	public float Speed;
	
	public int Hitpoints;
	public int TrainingTime;
	public string TrainingResource;
	public int TrainingCost;

	/// <summary>
	/// Upgrade time in hours; getTotalUpgradeInSec multiplies the next level's value by 3600.
	/// </summary>
	public int UpgradeTimeH;
	public string UpgradeResource;
	public int UpgradeCost;
  public string UpgradeResource2;
	public int UpgradeCost2;
	public int UpgradeExp;

	//attack
	public int AggroRange;
  public int CorpseAggroRange;
  public int FriendAggroRange;
	public int AttackRange;
	public float AttackSpeed;
	public int Damage;
	public int DamageRadius;
	public bool SelfAsAoeCenter;
  public string MeleeCombatRange;

  public int PreferedTargetDamageMod;

	public string ExportNameBase;
	/// <summary>
	/// Serves as the GUI sprite key, because getExportNameBase returns this field rather than
	/// ExportNameBase.
	/// </summary>
	public string IconExportName;
	public string BigPicture;
  public string Projectile;

  public string Projectile2;
  public int Projectile2Damage;
  public int Projectile2MaxShots;
  public float Projectile2LoadAmmoSec;

  public string PreferedTargetBuildingClass;
  public string PreferedTargetBuildingClassDamage;

	public string DeployEffect;
  public string AttackEffect;
  public string HitEffect;
  public string PossessedEffect;

	public bool IsFlying;
	public bool AirTargets;
	public bool GroundTargets;
  public bool DeadTargets;

	public int AttackCount;

	public string DieEffect;
	public int Width;
	public int Height;
	public float Red;
	public float Green;
	public float Blue;
	public int MapRepresentation;
    
  //VILLAGER
  public bool CanDonate;
  public string DeadBody;
  public string ReviveUnit;
  public int ReviveUnitLevel;
  public int ReviveCount;

  //SCOUT
  public bool CanSeeThroughWall;

  //WIZZARD
  public float HealDuration;
  public float HealTriggerPerSec;
  public bool DetectsWhileAttack;
  public int HealDamageDoneInc;

  //BAY
  public float PossesDuration;

  //BOMB
  public bool AttackerOnlyTargetBuilding;

  //ORC WARDEN
  public bool SkippedByMineController;
  public bool ImMineController;

  public UnitModel()
  {

  }

  /// <summary>
  /// Registers Worker, Villager, Scout, Donkey and Flag Carrier as level-1 models, each stored as a
  /// one-element list under its Name, so a name lookup finds exactly that one level. All five get
  /// empty UnitType and MeleeCombatRange, so showInResearchLab is false for them; fields not set
  /// keep their defaults.
  /// </summary>
  public static void OnLoadComplete()
  {
    UnitModel worker = new UnitModel();
    worker.Name = "Worker";
    worker.Level = 1;
    worker.TID = TID.TID_WORKER;
    worker.ExportNameBase = "units_projectiles_carts";
    worker.UnitType = string.Empty;
    worker.Red = 1;
    worker.Width = 1;
    worker.Height = 1;
    worker.Green = 0;
    worker.Blue = 1;
    worker.Speed = 1.0f;
    worker.MeleeCombatRange = string.Empty;
    worker.MapRepresentation = 1;

    List<UnitModel> nameArray = new List<UnitModel>(1);
    nameArray.Add(worker);
    cacheSeqLevels["Name"].Add(worker.Name, nameArray);

    UnitModel villager = new UnitModel();
    villager.Name = "Villager";
    villager.UnitType = string.Empty;
    villager.Level = 1;
    villager.TID = TID.TID_VILLAGER;
    villager.MeleeCombatRange = string.Empty;
    villager.ExportNameBase = "units_projectiles_carts";

    List<UnitModel> nameArray2 = new List<UnitModel>(1);
    nameArray2.Add(villager);
    cacheSeqLevels["Name"].Add(villager.Name, nameArray2);

    UnitModel scout = new UnitModel();
    scout.Name = "Scout";
    scout.UnitType = string.Empty;
    scout.TID = TID.TID_SCOUTER;
    scout.ExportNameBase = "units_projectiles_carts";
    scout.MapRepresentation = 1;
    scout.Level = 1;
    scout.MeleeCombatRange = string.Empty;

    List<UnitModel> nameArray3 = new List<UnitModel>(1);
    nameArray3.Add(scout);
    cacheSeqLevels["Name"].Add(scout.Name, nameArray3);

    UnitModel donkey = new UnitModel();
    donkey.Name = "Donkey";
    donkey.UnitType = string.Empty;
    donkey.TID = TID.TID_DONKEY;
    donkey.ExportNameBase = "units_projectiles_carts";
    donkey.MapRepresentation = 1;
    donkey.Level = 1;
    donkey.MeleeCombatRange = string.Empty;

    List<UnitModel> nameArray4 = new List<UnitModel>(1);
    nameArray4.Add(donkey);
    cacheSeqLevels["Name"].Add(donkey.Name, nameArray4);


    UnitModel FLAG_CARRIER = new UnitModel();
    FLAG_CARRIER.Name = "Flag Carrier";
    FLAG_CARRIER.Level = 1;
    FLAG_CARRIER.TID = TID.TID_FLAG_CARRIER;
    FLAG_CARRIER.ExportNameBase = "units_projectiles_carts";
    FLAG_CARRIER.UnitType = string.Empty;
    FLAG_CARRIER.Red = 1;
    FLAG_CARRIER.Width = 1;
    FLAG_CARRIER.Height = 1;
    FLAG_CARRIER.Green = 0;
    FLAG_CARRIER.Blue = 1;
    FLAG_CARRIER.Speed = 1.0f;
    FLAG_CARRIER.MeleeCombatRange = string.Empty;
    FLAG_CARRIER.MapRepresentation = 1;

    List<UnitModel> nameArrayFlagCarrier = new List<UnitModel>(1);
    nameArrayFlagCarrier.Add(FLAG_CARRIER);
    cacheSeqLevels["Name"].Add(FLAG_CARRIER.Name, nameArrayFlagCarrier);

  }

  /// <summary>
  /// True when the damage class equals the PREFERED_TARGET_BUILDING wildcard or matches targetName
  /// exactly (case-sensitive). Example: "Building" matches any name, while "Wall" matches only
  /// "Wall". Equals is called on PreferedTargetBuildingClassDamage, so that field must be non-null.
  /// </summary>
  public bool isPreferedTarget(string targetName)
  {
    return this.PreferedTargetBuildingClassDamage.Equals(PREFERED_TARGET_BUILDING) || targetName.Equals(this.PreferedTargetBuildingClassDamage);
  }

  /// <summary>
  /// A null or empty UnitType, as on the built-in units, and the Monster and Spell types are all
  /// kept out of the research lab.
  /// </summary>
  public bool showInResearchLab()
  {
    return !string.IsNullOrEmpty(this.UnitType) && (this.UnitType.Equals(UnitTypeStr.Attack) || this.UnitType.Equals(UnitTypeStr.Defense));
  }

  public string getName()
  {
    return this.Name;
  }

  public TID getTID()
  {
    return this.TID;
  }

  public string getDescription()
  {
    return TextModel.findByNameAndReplaceLbs(InfoTID);
  }

  public int getLevel()
  {
    return this.Level;
  }
  
  /// <summary>
  /// Returns getResearchLevelReq, the research lab level the next level needs, or 0 at the top
  /// level.
  /// </summary>
  public int getTHLevel()
  {
    return getResearchLevelReq();
  }

  /// <summary>
  /// Parses the uppercased UpgradeResource text with ParseUtils.parseEnum; getResourceCost2 does
  /// the same with UpgradeResource2.
  /// </summary>
  public EResource getResourceCost()
  {
    return ParseUtils.parseEnum<EResource>(UpgradeResource.ToUpper(), string.Empty);
  }



  public EResource getResourceCost2()
  {
    return ParseUtils.parseEnum<EResource>(UpgradeResource2.ToUpper(), string.Empty);
  }

  /// <summary>
  /// Returns the raw text, unlike getResourceCost, which parses it.
  /// </summary>
  public string getResourceCostStr()
  {
    return this.UpgradeResource;
  }

  public EResource getResourceProduced()
  {
    throw new NotImplementedException();
  }

  public EResource getManaResource()
  {
    throw new NotImplementedException();
  }

  public string getBuildResource()
  {
    throw new NotImplementedException();
  }

  public string getBuildResource2()
  {
    throw new NotImplementedException();
  }

  public int getResourcePerHour()
  {
    throw new NotImplementedException();
  }

  public int getCost()
  {
    return this.UpgradeCost;
  }

  public int getCost2()
  {
    return this.UpgradeCost2;
  }
  
  /// <summary>
  /// A level equal to getLevelCount for this TID counts as the top level and returns 0 without
  /// looking further. Otherwise the cost is the next level's UpgradeCost through
  /// ICommonModel.getCost. Example: level 2 of a 5-level unit returns level 3's UpgradeCost, and
  /// level 5 returns 0.
  /// </summary>
  public int getUpgradeCost()
  {
    if (this.getLevel() == getLevelCount(getTID()))
    {
      return 0;
    }
    else
    {
      return ((ICommonModel)this.getNextLevel()).getCost();
    }    
  }
  
  /// <summary>
  /// Same top-level check, but returns the next level's UpgradeCost2.
  /// </summary>
  public int getUpgradeCost2()
  {
    if (this.getLevel() == getLevelCount(getTID()))
    {
      return 0;
    }
    else
    {
      return ((ICommonModel)this.getNextLevel()).getCost2();
    }    
  }

  public int getHitPoints()
  {
    return this.Hitpoints;
  }

  public int getHousingSpace()
  {
    return this.HousingSpace;
  }

  public string getExportNameBase()
  {
    return this.IconExportName;
  }

  public string getExportName()
  {
    throw new NotImplementedException();
  }

  public Point getBlockSize()
  {
    throw new NotImplementedException();
  }

  public Point getTotalSize()
  {
    throw new NotImplementedException();
  }

  /// <summary>
  /// Example: a next level with UpgradeTimeH 8 gives 8 * 3600 = 28800 seconds; the top level gives
  /// 0.
  /// </summary>
  public int getTotalUpgradeInSec()
  {
    if (this.getLevel() == getLevelCount(getTID()))
    {
      return 0;
    }
    else
    {
      return ((UnitModel)getNextLevel()).UpgradeTimeH * 3600;
    }    
  }

  /// <summary>
  /// Looks up the model at level - 1 for this TID and returns its getTotalUpgradeInSec, which is
  /// the time that model reports for moving up. Example: asking for level 3 consults the level-2
  /// model.
  /// </summary>
  public int getTotalUpgradeInSec(int level)
  {
    return getByTID(getTID(), level - 1).getTotalUpgradeInSec();
  }

  public int getTotalRemoveInSec()
  {
    throw new NotImplementedException();
  }

  /// <summary>
  /// XP granted for the upgrade is the next level's UpgradeExp, or 0 at the top level.
  /// </summary>
  public int getConstructionXP()
  {
    if (this.getLevel() == getLevelCount(getTID()))
    {
      return 0;
    }
    else
    {
      return ((UnitModel)getNextLevel()).UpgradeExp;
    }
  }

  public ICommonModel getNextLevel()
  {
    return getBMNextLevel(this.TID);
  }

  public ICommonModel getLastLevel()
  {
    return getBMLastLevel(this.TID);
  }

  public int getMinRange()
  {
    throw new NotImplementedException();
  }

  public int getMaxRange()
  {
    return this.AttackRange;
  }

  public bool isPassable()
  {
    throw new NotImplementedException();
  }

  public string getExportNameDestroyed()
  {
    throw new NotImplementedException();
  }

  /// <summary>
  /// Damage is an int field widened to float.
  /// </summary>
  public float getDamage()
  {
    return this.Damage;
  }

  public float getDuration()
  {
    throw new NotImplementedException();
  }

  /// <summary>
  /// The key is the IconExportName value returned by getExportNameBase.
  /// </summary>
  public Sprite getUISprite()
  {
    return SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(getExportNameBase());
  }

  public float getAttackSpeed()
  {
    return this.AttackSpeed;
  }

  public Sprite getUIBigSprite()
  {
    var sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteByName(BigPicture);
    return sprite;
  }

  /// <summary>
  /// Reads from the level-1 model of this TID, so every level shares level 1's AttackEffect;
  /// getHitEffect and getDieEffect below work the same way.
  /// </summary>
  public string getAttackEffect()
  {
    return getByTID(TID, 1).AttackEffect;
  }
  public string getHitEffect()
  {
    return getByTID(TID, 1).HitEffect;
  }

  public string getDieEffect()
  {
    return getByTID(TID, 1).DieEffect;
  }

  public string getPickUpEffect()
  {
    throw new NotImplementedException();
  }

  public string getPlacingEffect()
  {
    throw new NotImplementedException();
  }

  public string getAppearEffect()
  {
    throw new NotImplementedException();
  }

  public string getDestroyEffect()
  {
    throw new NotImplementedException();
  }

  public string getTravelingEffect()
  {
    throw new NotImplementedException();
  }

  public string getNameTID()
  {
    return CharacterNameTID;
  }

  public string getUnitName()
  {
    return Name;
  }

  public int getUnitLevel()
  {
    return Level;
  }

  public float getTransfDuration()
  {
    throw new NotImplementedException();
  }

  public int getMaxUnits()
  {
    throw new NotImplementedException();
  }

  /// <summary>
  /// Research lab level needed for the next level, or 0 at the top level; getTHLevel forwards here.
  /// </summary>
  public int getResearchLevelReq()
  {
    if (this.getLevel() == getLevelCount(getTID()))
    {
      return 0;
    }
    else
    {
      return ((UnitModel)getNextLevel()).ResearchLabLevel;
    }    
  }

  /// <summary>
  /// Fetches another level of the same TID through getByTID.
  /// </summary>
  public ICommonModel getCMLevel(int level)
  {
    return getByTID(this.TID, level);
  }

  /// <summary>
  /// Every unit reports this same research category TID, whatever its own TID is.
  /// </summary>
  public TID getTIDType()
  {
    return TID.TID_RESEARCH_TYPE_UNIT;
  }

}
