using System;
using UnityEngine;

/// <summary>
/// One level of one trap (data/TrapModel.csv). Costs, build time and XP are those of building or
/// upgrading to that level. A transforming trap (the chicken trap) turns up to HousingSpace of housing
/// into the unit Unit/UnitLevel for Duration seconds.
/// </summary>
public class TrapModel : BaseModel<TrapModel>, ICommonModel, ICommonEffectModel, IUnitTransform
{
    public string Name;
    public TID TID;
    public string NameTID;
    public string InfoTID;
    public int TownHallLevel;
    public int Width;
    public int Height;
    public string ExportNameBase;
    public string ExportName;

    public string BuildResource;
    public int BuildCost;
    public int BuildTimeSec;
    public int ConstructionXP;

    public int TriggerRadius;
    public float HitDelay;
    public int Damage;
    public int DamageRadius;
    public float Duration;
    public int IceSpeedInc;
    public int IceAttackSpeedInc;
    public int HousingSpace;
    public string Unit;
    public int UnitLevel;
    public string Effect;
    public string DamageEffect;

    public string getName() { return Name; }
    public TID getTID() { return TID; }
    public string getNameTID() { return NameTID; }
    public string getDescription() { return TextModel.findByNameAndReplaceLbs(InfoTID); }
    public int getLevel() { return Level; }
    public int getTHLevel() { return TownHallLevel; }
    public ICommonModel getNextLevel() { return getBMNextLevel(TID) ?? this; }
    public ICommonModel getLastLevel() { return getBMLastLevel(TID); }
    public ICommonModel getCMLevel(int level) { return getByTID(TID, level); }

    public EResource getResourceCost() { return (EResource)Enum.Parse(typeof(EResource), BuildResource, true); }
    public string getResourceCostStr() { return BuildResource; }
    public string getBuildResource() { return BuildResource; }
    public int getCost() { return BuildCost; }
    /// <summary>The cost of the next level, 0 at the last level.</summary>
    public int getUpgradeCost() { TrapModel next = getBMNextLevel(TID); return next == null ? 0 : next.BuildCost; }
    /// <summary>The time to build this level.</summary>
    public int getTotalUpgradeInSec() { return BuildTimeSec; }
    public int getTotalUpgradeInSec(int level) { return getByTID(TID, level).BuildTimeSec; }
    public int getConstructionXP() { return ConstructionXP; }

    public int getHousingSpace() { return HousingSpace; }
    public int getMaxRange() { return TriggerRadius; }
    public float getDamage() { return Damage; }
    public float getDuration() { return Duration; }

    public string getExportNameBase() { return ExportNameBase; }
    public string getExportName() { return ExportName; }
    public Point getTotalSize() { return new Point(Width, Height); }
    public Sprite getUISprite() { return SpriteCache<GarnoVikSpriteCache>.Instance.getBuildingSprite(ExportName); }

    public string getHitEffect() { return DamageEffect; }

    public string getUnitName() { return Unit; }
    public int getUnitLevel() { return UnitLevel; }
    public float getTransfDuration() { return Duration; }
}
