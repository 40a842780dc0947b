using UnityEngine;

/// <summary>
/// One level of one research that is neither a unit nor a spell, e.g. march speed
/// (data/ResearchesMiscModel.csv). As for units, a row's Upgrade* values are those of researching that
/// level; ShowCaseInfo is the value the info dialog shows for the level (a percentage).
/// </summary>
public class ResearchesMiscModel : BaseModel<ResearchesMiscModel>, ICommonModel
{
    public string Name;
    public TID TID;
    public string NameTID;
    public string InfoTID;
    public string IconExportName;
    public string BigPicture;
    public int ResearchLabLevel;
    public int ShowCaseInfo;

    public int UpgradeTimeH;
    public string UpgradeResource;
    public int UpgradeCost;
    public string UpgradeResource2;
    public int UpgradeCost2;
    public int UpgradeExp;

    public string getName() { return Name; }
    public TID getTID() { return TID; }
    public TID getTIDType() { return TID.TID_RESEARCH_TYPE_MISC; }
    public string getNameTID() { return NameTID; }
    public string getDescription() { return TextModel.findByNameAndReplaceLbs(InfoTID); }
    public int getLevel() { return Level; }
    public int getTHLevel() { return getResearchLevelReq(); }
    /// <summary>The lab level the next level needs, 0 at the last level.</summary>
    public int getResearchLevelReq() { ResearchesMiscModel next = getBMNextLevel(TID); return next == null ? 0 : next.ResearchLabLevel; }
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
    public int getUpgradeCost() { ResearchesMiscModel next = getBMNextLevel(TID); return next == null ? 0 : next.UpgradeCost; }
    public int getUpgradeCost2() { ResearchesMiscModel next = getBMNextLevel(TID); return next == null ? 0 : next.UpgradeCost2; }
    /// <summary>The time to research the next level, 0 at the last level.</summary>
    public int getTotalUpgradeInSec() { ResearchesMiscModel next = getBMNextLevel(TID); return next == null ? 0 : next.UpgradeTimeH * 3600; }
    public int getTotalUpgradeInSec(int level) { return getByTID(TID, level).UpgradeTimeH * 3600; }
    public int getConstructionXP() { ResearchesMiscModel next = getBMNextLevel(TID); return next == null ? 0 : next.UpgradeExp; }

    public string getExportNameBase() { return IconExportName; }
    public string getExportName() { return IconExportName; }
    public Sprite getUISprite() { return SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(IconExportName); }
    public Sprite getUIBigSprite() { return SpriteCache<GarnoVikSpriteCache>.Instance.spriteByName(BigPicture); }
}
