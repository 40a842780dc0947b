using UnityEngine;

/// <summary>
/// What the GUI, the builders and the research lab read from any levelled entry (building, trap,
/// unit, spell, research): one level's costs, times, stats and pictures, and its neighbouring levels.
/// </summary>
public interface ICommonModel
{
    string getName();
    TID getTID();
    /// <summary>TID_RESEARCH_TYPE_UNIT/SPELL/MISC for what the research lab researches, else TID_NONE.</summary>
    TID getTIDType();
    string getNameTID();
    string getDescription();
    int getLevel();
    /// <summary>The town hall (or, for researches, the lab) level this entry needs.</summary>
    int getTHLevel();
    int getResearchLevelReq();
    ICommonModel getNextLevel();
    ICommonModel getLastLevel();
    ICommonModel getCMLevel(int level);

    EResource getResourceCost();
    EResource getResourceCost2();
    string getResourceCostStr();
    string getBuildResource();
    string getBuildResource2();
    int getCost();
    int getCost2();
    int getUpgradeCost();
    int getUpgradeCost2();
    int getTotalUpgradeInSec();
    int getTotalUpgradeInSec(int level);
    int getConstructionXP();

    EResource getResourceProduced();
    int getResourcePerHour();
    int getHitPoints();
    int getHousingSpace();
    int getMaxRange();
    float getDamage();
    float getAttackSpeed();
    float getDuration();

    string getExportNameBase();
    string getExportName();
    string getExportNameDestroyed();
    Point getTotalSize();
    Sprite getUISprite();
    Sprite getUIBigSprite();
}
