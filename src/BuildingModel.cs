/*
 * Holds one building level's data row as public fields and exposes it through ICommonModel
 * getters, which the info dialog reads. Other levels are found through the base model by TID and
 * level. The upgrade cost and cost2 are read from the next row, while build time is this row's
 * own. Resource names are kept as strings and parsed to EResource on each call.
 */
using UnityEngine;

/// <summary>
/// One level of one building (data/BuildingModel.csv). A row's costs, build time and XP are those of
/// building or upgrading to that level; TownHallLevel is the town hall level that level needs.
/// </summary>
public class BuildingModel : BaseModel<BuildingModel>, ICommonModel, ICommonEffectModel
{
    public string Name;
    public TID TID;
    public string NameTID;
    public string InfoTID;
    /// <summary>"Building", "Resource", "Defense" or "Wall" (see TIDExtensions.buildingClassToTID).</summary>
    public string BuildingClass;
    public int TownHallLevel;

    // footprint and blocking size inside it, in battle-map cells (4 to a tile)
    public int Width;
    public int Height;
    public int BuildingW;
    public int BuildingH;

    public string ExportNameBase;
    public string ExportName;
    public string ExportNameDestroyed;
    public string HalfDestroyedImg;

    public string BuildResource;
    public int BuildCost;
    public string BuildResource2;
    public int BuildCost2;
    public int BuildTimeSec;
    public int ConstructionXP;
    public int RepairCost;
    public int RepairTimeSec;
    public int Hitpoints;

    // resources
    public string ProducesResource;
    /// <summary>
    /// The info dialog passes whether this is above 0 to its storage picture.
    /// </summary>
    public int ResourcePerHour;
    public int ResourceMax;
    public int MaxStoredGold;
    public int MaxStoredFood;
    public int MaxStoredStone;
    public int MaxMana;
    public string ManaResource;
    public int ManaTrainingCost;
    public int ManaTrainingTime;

    // army
    public int HousingSpace;
    public int UnitProduction;
    public int NumSpells;

    // defense
    public int AttackRange;
    public int MinAttackRange;
    public float AttackSpeed;
    public int Damage;
    public int DamageRadius;
    public bool AirTargets;
    public bool DeadTargets;
    public bool DamageOnDestroy;
    public string Projectile;
    public string AttackEffect;
    public string HitEffect;
    public string DestroyEffect;
    /// <summary>
    /// Nonzero IceSpeedInc and IceAttackSpeedInc add the speed-reduction lines in the info dialog.
    /// </summary>
    public float IceTime;
    public int IceSpeedInc;
    public int IceAttackSpeedInc;

    public int getRepairTotalTime() { return RepairTimeSec; }

    public string getName() { return Name; }
    public TID getTID() { return TID; }
    public string getNameTID() { return NameTID; }
    /// <summary>
    /// Looks up the text for InfoTID on every call through TextModel.findByNameAndReplaceLbs.
    /// </summary>
    public string getDescription() { return TextModel.findByNameAndReplaceLbs(InfoTID); }
    /// <summary>
    /// Level is inherited, not one of the row fields above.
    /// </summary>
    public int getLevel() { return Level; }
    public int getTHLevel() { return TownHallLevel; }
    /// <summary>
    /// At the last level there is no next row, so this returns the row itself and never null.
    /// </summary>
    public ICommonModel getNextLevel() { return getBMNextLevel(TID) ?? this; }
    public ICommonModel getLastLevel() { return getBMLastLevel(TID); }
    public ICommonModel getCMLevel(int level) { return getByTID(TID, level); }

    /// <summary>
    /// Parsed on every call through ParseUtils; the raw string is still available from
    /// getResourceCostStr and getBuildResource.
    /// </summary>
    public EResource getResourceCost() { return ParseUtils.parseResource(BuildResource); }
    public EResource getResourceCost2() { return ParseUtils.parseResource(BuildResource2); }
    public string getResourceCostStr() { return BuildResource; }
    public string getBuildResource() { return BuildResource; }
    public string getBuildResource2() { return BuildResource2; }
    public int getCost() { return BuildCost; }
    public int getCost2() { return BuildCost2; }
    /// <summary>The cost of the next level, 0 at the last level.</summary>
    public int getUpgradeCost() { BuildingModel next = getBMNextLevel(TID); return next == null ? 0 : next.BuildCost; }
    /// <summary>
    /// Reads the next row's BuildCost2: if level 3 has cost2 800, level 2 returns 800. The last
    /// level returns 0.
    /// </summary>
    public int getUpgradeCost2() { BuildingModel next = getBMNextLevel(TID); return next == null ? 0 : next.BuildCost2; }
    /// <summary>The time to build this level.</summary>
    public int getTotalUpgradeInSec() { return BuildTimeSec; }
    /// <summary>
    /// Unlike the overload above, reads the row for the given level of this building, not this row.
    /// </summary>
    public int getTotalUpgradeInSec(int level) { return getByTID(TID, level).BuildTimeSec; }
    public int getConstructionXP() { return ConstructionXP; }

    public EResource getResourceProduced() { return ParseUtils.parseResource(ProducesResource); }
    public int getResourcePerHour() { return ResourcePerHour; }
    public int getHitPoints() { return Hitpoints; }
    public int getHousingSpace() { return HousingSpace; }
    public int getMaxRange() { return AttackRange; }
    /// <summary>
    /// Damage is stored as an int and widened to float for the interface.
    /// </summary>
    public float getDamage() { return Damage; }
    public float getAttackSpeed() { return AttackSpeed; }

    public string getExportNameBase() { return ExportNameBase; }
    public string getExportName() { return ExportName; }
    public string getExportNameDestroyed() { return ExportNameDestroyed; }
    public Point getTotalSize() { return new Point(Width, Height); }
    /// <summary>
    /// Looks the sprite up by ExportName, not ExportNameBase.
    /// </summary>
    public Sprite getUISprite() { return SpriteCache<GarnoVikSpriteCache>.Instance.getBuildingSprite(ExportName); }

    public string getHitEffect() { return HitEffect; }
}
