using UnityEngine;

/// <summary>
/// One level of one spell (data/SpellModel.csv). As for units, a row's Upgrade* values are those of
/// researching that level, so getUpgradeCost and getTotalUpgradeInSec read the next row. A spell is
/// castable once the spell house reaches SpellHouseLevel. Unit/UnitLevel is the unit a spawning or
/// transforming spell makes, for UnitDuration seconds.
/// </summary>
public class SpellModel : BaseModel<SpellModel>, ICommonModel, IUnitTransform
{
    public string Name;
    public TID TID;
    public string NameTID;
    public string InfoTID;
    public string IconExportName;
    public string BigPicture;
    public int SpellHouseLevel;
    public int ResearchLabLevel;
    public bool ShowInResearchLab;
    public int ManaCost;

    public int UpgradeTimeH;
    public string UpgradeResource;
    public int UpgradeCost;
    public string UpgradeResource2;
    public int UpgradeCost2;
    public int UpgradeExp;

    // the trigger the spell places
    public AffectToTeam AffectTeam;
    public AffectToEntities AffectEntities;
    public bool Shared;
    public float TriggerTargetPerSec;
    public float StartDelay;
    public float DurationActive;
    public int Radius;
    public int MinRadius;
    public string PreDeployEffect;
    public float DebugVisualEffectTime;

    // buffs
    public float BuffTime;
    public int DamageIncPC;
    public int DamageReducePC;
    public int MovSpeedIncPC;
    public int AttackSpeedIncPC;
    public int ReviveHPPC;
    public float ReviveSec;

    // units made or changed
    public int MaxUnits;
    public string Unit;
    public int UnitLevel;
    public int UnitDamage;
    public float UnitDuration;
    public string UnitOnSpawn;
    public bool DestroyWhenSpawnUnitDies;

    public string getName() { return Name; }
    public TID getTID() { return TID; }
    public TID getTIDType() { return TID.TID_RESEARCH_TYPE_SPELL; }
    public string getNameTID() { return NameTID; }
    public string getDescription() { return TextModel.findByNameAndReplaceLbs(InfoTID); }
    public int getLevel() { return Level; }
    public int getTHLevel() { return getResearchLevelReq(); }
    /// <summary>The lab level the next level needs, 0 at the last level.</summary>
    public int getResearchLevelReq() { SpellModel next = getBMNextLevel(TID); return next == null ? 0 : next.ResearchLabLevel; }
    public ICommonModel getNextLevel() { return getBMNextLevel(TID); }
    public ICommonModel getLastLevel() { return getBMLastLevel(TID); }
    public ICommonModel getCMLevel(int level) { return getByTID(TID, level); }

    public EResource getResourceCost() { return ParseUtils.parseResource(UpgradeResource); }
    public EResource getResourceCost2() { return ParseUtils.parseResource(UpgradeResource2); }
    public string getResourceCostStr() { return UpgradeResource; }
    public string getBuildResource() { return UpgradeResource; }
    public string getBuildResource2() { return UpgradeResource2; }
    public int getCost() { return UpgradeCost; }
    public int getCost2() { return UpgradeCost2; }
    public int getUpgradeCost() { SpellModel next = getBMNextLevel(TID); return next == null ? 0 : next.UpgradeCost; }
    public int getUpgradeCost2() { SpellModel next = getBMNextLevel(TID); return next == null ? 0 : next.UpgradeCost2; }
    /// <summary>The time to research the next level, 0 at the last level.</summary>
    public int getTotalUpgradeInSec() { SpellModel next = getBMNextLevel(TID); return next == null ? 0 : next.UpgradeTimeH * 3600; }
    public int getTotalUpgradeInSec(int level) { return getByTID(TID, level).UpgradeTimeH * 3600; }
    public int getConstructionXP() { SpellModel next = getBMNextLevel(TID); return next == null ? 0 : next.UpgradeExp; }

    public int getMaxRange() { return Radius; }
    public float getDamage() { return UnitDamage; }
    public float getDuration() { return DurationActive; }

    public string getExportNameBase() { return IconExportName; }
    public string getExportName() { return IconExportName; }
    public Sprite getUISprite() { return SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(IconExportName); }
    public Sprite getUIBigSprite() { return SpriteCache<GarnoVikSpriteCache>.Instance.spriteByName(BigPicture); }

    public string getUnitName() { return Unit; }
    public int getUnitLevel() { return UnitLevel; }
    public float getTransfDuration() { return UnitDuration; }
}
