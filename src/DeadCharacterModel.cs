using UnityEngine;

/// <summary>
/// A corpse left on the battle map (data/DeadCharacterModel.csv): its sprite sheet and frame. It has
/// no costs or stats; it is an ICommonModel so that targeting can read its TID like any entity's.
/// </summary>
public class DeadCharacterModel : BaseModel<DeadCharacterModel>, ICommonModel
{
    public string Name;
    public TID TID;
    public string NameTID;
    public string ExportNameBase;
    public string ExportName;

    public string getName() { return Name; }
    public TID getTID() { return TID; }
    public TID getTIDType() { return TID.TID_NONE; }
    public string getNameTID() { return NameTID; }
    public string getDescription() { return string.Empty; }
    public int getLevel() { return Level; }
    public int getTHLevel() { return 0; }
    public int getResearchLevelReq() { return 0; }
    public ICommonModel getNextLevel() { return getBMNextLevel(TID); }
    public ICommonModel getLastLevel() { return getBMLastLevel(TID); }
    public ICommonModel getCMLevel(int level) { return getByTID(TID, level); }

    public EResource getResourceCost() { return EResource.SIZE; }
    public EResource getResourceCost2() { return EResource.SIZE; }
    public string getResourceCostStr() { return string.Empty; }
    public string getBuildResource() { return string.Empty; }
    public string getBuildResource2() { return string.Empty; }
    public int getCost() { return 0; }
    public int getCost2() { return 0; }
    public int getUpgradeCost() { return 0; }
    public int getUpgradeCost2() { return 0; }
    public int getTotalUpgradeInSec() { return 0; }
    public int getTotalUpgradeInSec(int level) { return 0; }
    public int getConstructionXP() { return 0; }

    public EResource getResourceProduced() { return EResource.SIZE; }
    public int getResourcePerHour() { return 0; }
    public int getHitPoints() { return 0; }
    public int getHousingSpace() { return 0; }
    public int getMaxRange() { return 0; }
    public float getDamage() { return 0; }
    public float getAttackSpeed() { return 0; }
    public float getDuration() { return 0; }

    public string getExportNameBase() { return ExportNameBase; }
    public string getExportName() { return ExportName; }
    public string getExportNameDestroyed() { return ExportName; }
    public Point getTotalSize() { return new Point(1, 1); }
    public Sprite getUISprite() { return SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(ExportName, "FullAtlas/" + ExportNameBase); }
    public Sprite getUIBigSprite() { return getUISprite(); }
}
