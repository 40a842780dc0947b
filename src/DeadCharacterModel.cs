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
    public string getNameTID() { return NameTID; }
    public string getDescription() { return string.Empty; }
    public int getLevel() { return Level; }
    public int getTHLevel() { return 0; }
    public ICommonModel getNextLevel() { return getBMNextLevel(TID); }
    public ICommonModel getLastLevel() { return getBMLastLevel(TID); }
    public ICommonModel getCMLevel(int level) { return getByTID(TID, level); }

    public EResource getResourceCost() { return EResource.SIZE; }
    public string getResourceCostStr() { return string.Empty; }
    public string getBuildResource() { return string.Empty; }
    public int getCost() { return 0; }
    public int getUpgradeCost() { return 0; }
    public int getTotalUpgradeInSec() { return 0; }
    public int getTotalUpgradeInSec(int level) { return 0; }
    public int getConstructionXP() { return 0; }

    public string getExportNameBase() { return ExportNameBase; }
    public string getExportName() { return ExportName; }
    public Sprite getUISprite() { return SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(ExportName, "FullAtlas/" + ExportNameBase); }
}
