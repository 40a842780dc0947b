using UnityEngine;

/// <summary>
/// A piece of scenery on the battle map: trees, stones, water, forests (data/EnvironmentModel.csv).
/// Width/Height is its footprint and EnvWidth/EnvHeight its picture's size, in battle-map cells (4 to
/// a tile). Removable scenery costs RemoveCost of RemoveResource, takes RemoveTimeSec, gives RemoveXP
/// and needs town hall level TownHallLevel; its ICommonModel cost and time are those of removing it.
/// </summary>
public class EnvironmentModel : BaseModel<EnvironmentModel>, ICommonModel
{
    public string Name;
    public TID TID;
    public string NameTID;
    public string InfoTID;
    public int Width;
    public int Height;
    public int EnvWidth;
    public int EnvHeight;
    public string ExportNameBase;
    public string ExportName;
    public string VolcanoExportName;
    public bool DynamicSprite;
    public float Red;
    public float Green;
    public float Blue;
    public float Alpha;
    public bool Passable;
    public bool DynamicBlocking;
    public bool Interactuable;
    public bool HasGround;

    public int TownHallLevel;
    public string RemoveResource;
    public int RemoveCost;
    public int RemoveTimeSec;
    public int RemoveXP;

    /// <summary>Big trees and stones (TIDs with "_BIG"), counted by the clear-the-village achievement.</summary>
    public bool isBig() { return TID.ToString().Contains("_BIG"); }
    public bool isSmall() { return TID.ToString().Contains("_SMALL"); }

    public string getName() { return Name; }
    public TID getTID() { return TID; }
    public string getNameTID() { return NameTID; }
    public string getDescription() { return TextModel.findByNameAndReplaceLbs(InfoTID); }
    public int getLevel() { return Level; }
    public int getTHLevel() { return TownHallLevel; }
    public ICommonModel getNextLevel() { return getBMNextLevel(TID); }
    public ICommonModel getLastLevel() { return getBMLastLevel(TID); }
    public ICommonModel getCMLevel(int level) { return getByTID(TID, level); }

    public EResource getResourceCost() { return ParseUtils.parseResource(RemoveResource); }
    public string getResourceCostStr() { return RemoveResource; }
    public string getBuildResource() { return RemoveResource; }
    public int getCost() { return RemoveCost; }
    public int getUpgradeCost() { return 0; }
    public int getTotalUpgradeInSec() { return RemoveTimeSec; }
    public int getTotalUpgradeInSec(int level) { return RemoveTimeSec; }
    public int getConstructionXP() { return RemoveXP; }

    public string getExportNameBase() { return ExportNameBase; }
    public string getExportName() { return ExportName; }
    public Point getTotalSize() { return new Point(EnvWidth, EnvHeight); }
    public Sprite getUISprite() { return SpriteCache<GarnoVikSpriteCache>.Instance.getBuildingSprite(ExportName); }
}
