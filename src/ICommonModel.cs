using UnityEngine;

/// <summary>
/// What the GUI, the builders and the research lab read from any levelled entry (building, trap,
/// unit, spell, research): one level's costs, times, stats and pictures, and its neighbouring levels.
/// The members with a body answer for an entry that has no such thing (a research has no hit points,
/// scenery no second cost, a spell's picture is one cell); an entry that has it answers itself.
/// </summary>
public interface ICommonModel
{
    string getName();
    TID getTID();
    /// <summary>TID_RESEARCH_TYPE_UNIT/SPELL/MISC for what the research lab researches, else TID_NONE.</summary>
    TID getTIDType() { return TID.TID_NONE; }
    string getNameTID();
    string getDescription();
    int getLevel();
    /// <summary>The town hall (or, for researches, the lab) level this entry needs.</summary>
    int getTHLevel();
    int getResearchLevelReq() { return 0; }
    ICommonModel getNextLevel();
    ICommonModel getLastLevel();
    ICommonModel getCMLevel(int level);

    EResource getResourceCost();
    EResource getResourceCost2() { return EResource.SIZE; }
    string getResourceCostStr();
    string getBuildResource();
    string getBuildResource2() { return string.Empty; }
    int getCost();
    int getCost2() { return 0; }
    int getUpgradeCost();
    int getUpgradeCost2() { return 0; }
    int getTotalUpgradeInSec();
    int getTotalUpgradeInSec(int level);
    int getConstructionXP();

    EResource getResourceProduced() { return EResource.SIZE; }
    int getResourcePerHour() { return 0; }
    int getHitPoints() { return 0; }
    int getHousingSpace() { return 0; }
    int getMaxRange() { return 0; }
    float getDamage() { return 0; }
    float getAttackSpeed() { return 0; }
    float getDuration() { return 0; }

    string getExportNameBase();
    string getExportName();
    string getExportNameDestroyed() { return getExportName(); }
    Point getTotalSize() { return new Point(1, 1); }
    Sprite getUISprite();
    Sprite getUIBigSprite() { return getUISprite(); }
}
