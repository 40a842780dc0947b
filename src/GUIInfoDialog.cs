/*
 * Fills a building info dialog from a map entity: a header with the localized name and level, a
 * sprite on the left, up to three stat bars on the right and a description at the bottom. Awake
 * must run first, because it finds the child widgets by fixed hierarchy paths and initializes the
 * three bars. updateData then calls updateLeftTop, updateRightTop and updateBot in that order, and
 * subclasses can override each of them. The _isUpgrade flag switches the bars between live values
 * and level-to-level comparisons and hides the description, while _barIndex counts the bars filled
 * for the current building so the rest can be hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUIInfoDialog : GUIBuildingDialog
{
    protected TextMeshProUGUI _description;

    protected Image _image;

    /// <summary>
    /// Holds exactly three bars, created in Awake, which updateRightTop fills in order through
    /// _barIndex.
    /// </summary>
    protected GUIFieldBarForDialogs[] _bar;

    /// <summary>
    /// Next free slot in _bar while updateRightTop runs; once it finishes, this is also the number
    /// of bars in use.
    /// </summary>
    protected int _barIndex;

    /// <summary>
    /// When true, the bars compare this level with the next and last levels and the description is
    /// hidden; when false, the bars show live amounts.
    /// </summary>
    protected bool _isUpgrade;

    protected override void Awake()
    {
        base.Awake();

        // Every Find path must exist in the prefab; a missing child makes Find return null and the
        // GetComponent call then throws.
        _description = transform.Find("Dialog/Content/Bot/Description").GetComponent<TextMeshProUGUI>();
        _image = transform.Find("Dialog/Content/LeftTop/Image").GetComponent<Image>();
        _bar = new GUIFieldBarForDialogs[3];

        _bar[0] = transform.Find("Dialog/Content/RightTop/Counter1").GetComponent<GUIFieldBarForDialogs>();
        // Each bar is initialized once here, before any updateData call can fill it.
        _bar[0].init();
        _bar[1] = transform.Find("Dialog/Content/RightTop/Counter2").GetComponent<GUIFieldBarForDialogs>();
        _bar[1].init();
        _bar[2] = transform.Find("Dialog/Content/RightTop/Counter3").GetComponent<GUIFieldBarForDialogs>();
        _bar[2].init();
    }

    public override void updateData(BattleMapGameEntity entity)
    {
        // The base call runs first, because the header and description below read _bmEntity rather
        // than the entity argument.
        base.updateData(entity);

        if (_headerText != null)
        {
            String header = TextModel.findByNameAndReplaceLbs(_bmEntity.getCommonModel().getNameTID());
            // A localized name X at level 3 becomes "X ( Level 3 )".
            _headerText.text = header + " ( Level " + _bmEntity.getCommonModel().getLevel() + " )";
        }


        updateLeftTop(entity);

        updateRightTop(entity);

        updateBot(entity);

        // The description is shown only outside upgrade mode, where it takes the bottom area.
        if (!_isUpgrade)
        {
            _description.enabled = true;
            _description.text = _bmEntity.getCommonModel().getDescription();
        }
        else
        {
            _description.enabled = false;
        }
    }

    public virtual void updateLeftTop(BattleMapGameEntity entity) 
    {

        // Finds the sprite sheet by the base export name, then the frame by the full export name
        // inside that sheet's file, so both names must belong to the same sheet.
        var sprInfo = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo(
                       entity.getCommonModel().getExportNameBase());
        var sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(
            entity.getCommonModel().getExportName(), sprInfo.fileName);
        _image.sprite = sprite;
    }

    public virtual void updateRightTop(BattleMapGameEntity entity)
    {
        // Re-enables all three bars first, so a bar hidden for an earlier building with fewer
        // stats shows again; the loop at the end hides any bar that stays unused.
        for (var i = 0; i < 3; i++)
        {
            _bar[i].gameObject.SetActive(true);
        }

        // The counter restarts at 0 on every call, so each building fills the bars from slot 0.
        _barIndex = 0;

        String icon;
        int current, next, last;

        ICommonModel commonModel = entity.getCommonModel();
        // The next and last level models are read before any TID check, because the hitpoint bar
        // below uses them.
        ICommonModel nextLevelCommonModel = commonModel.getNextLevel();
        ICommonModel lastLevelCommonModel = commonModel.getLastLevel();

        // Every building except the army camp gets a hitpoint bar in slot 0; for the army camp,
        // its troop bar takes that slot.
        if (entity.getCommonModel().getTID() != TID.TID_BUILDING_ARMY_CAMP)
        {
            icon = "gui/Dialogs/Icons/Hp";
            if (_isUpgrade)
            {
                current = commonModel.getHitPoints();
                next = nextLevelCommonModel.getHitPoints();
                last = lastLevelCommonModel.getHitPoints();
            }
            else
            {
                current = commonModel.getHitPoints();
                next = nextLevelCommonModel.getHitPoints(); ;
                last = commonModel.getHitPoints();
            }

            var resourceString = "Hitpoints:";
            // The argument order is current, last, then next, and every updateData call in this
            // method keeps it.
            _bar[_barIndex++].updateData(resourceString, icon, current, last, next, _isUpgrade, string.Empty);
        }

        // Each case casts _bmEntity to the concrete class for its TID, so _bmEntity must be the
        // building this TID came from, or the cast throws.
        switch (entity.getCommonModel().getTID())
        {
            case TID.TID_BUILDING_TOWN_HALL:
            case TID.TID_BUILDING_FOOD_STORAGE:
            case TID.TID_BUILDING_GOLD_STORAGE:
            case TID.TID_BUILDING_MANA_STORAGE:
            case TID.TID_BUILDING_STONE_STORAGE:
                // Storage-type buildings, the town hall included, show one Storage bar: stored
                // amount against capacity, or in upgrade mode the current capacity against the
                // next and last levels' capacity.
                BuildingResource br = (BuildingResource)_bmEntity;

                var buildingModel = br.buildingModel;
                var nextLevel = buildingModel.getBMNextLevel();
                var lastLevel = buildingModel.getBMLastLevel();

                // The icon path is the lower-cased resource name followed by StorageCapacity under
                // gui/Dialogs/Icons/.
                var currentString = br.getResource().ToString().ToLower();
                icon = "gui/Dialogs/Icons/" + currentString + "StorageCapacity";
                if (!_isUpgrade)
                {
                    current = br.getCollector().getAmount();

                    // Outside upgrade mode there is no next level to compare, so next is 0 and
                    // last carries the collector's capacity.
                    next = 0;
                    last = br.getCollector().getMaxCapacity();
                }
                else
                {
                    current = br.getCollector().getMaxCapacity();

                    // Only one storage field is set per level, so the first non-zero one wins:
                    // gold, then food, then mana, then stone.
                    next = nextLevel.MaxStoredGold;
                    if (next == 0)
                    {
                        next = nextLevel.MaxStoredFood;
                    }
                    if (next == 0)
                    {
                        next = nextLevel.MaxMana;
                    }
                    if (next == 0)
                    {
                        next = nextLevel.MaxStoredStone;
                    }

                    // last uses the same gold, food, mana, then stone fallback on the last level;
                    // a level with MaxStoredGold 0 and MaxStoredFood 5000 yields 5000.
                    last = lastLevel.MaxStoredGold;
                    if (last == 0)
                    {
                        last = lastLevel.MaxStoredFood;
                    }
                    if (last == 0)
                    {
                        last = lastLevel.MaxMana;
                    }
                    if (last == 0)
                    {
                        last = lastLevel.MaxStoredStone;
                    }
                }

                currentString = "Storage:";

                _bar[_barIndex++].updateData(currentString, icon, current, last, next, _isUpgrade, string.Empty);
                break;
            // Collectors fill two bars, capacity and hourly production, so together with the
            // hitpoint bar all three slots are used.
            case TID.TID_BUILDING_FOOD_COLLECTOR:
            case TID.TID_BUILDING_GOLD_MINE:
                BuildingResource gM = (BuildingResource)_bmEntity;

                buildingModel = gM.buildingModel;
                nextLevel = buildingModel.getBMNextLevel();
                lastLevel = buildingModel.getBMLastLevel();
                currentString = entity.getCommonModel().getResourceProduced().ToString().ToLower();
                icon = "gui/Dialogs/Icons/" + currentString + "StorageCapacity";
                if (!_isUpgrade)
                {
                    current = gM.getCollector().getAmount();
                    next = 0;
                    last = gM.getCollector().getMaxCapacity();
                }
                else
                {
                    current = gM.getCollector().getMaxCapacity();
                    next = nextLevel.ResourceMax;
                    last = lastLevel.ResourceMax;
                }

                currentString = "Capacity:";
                _bar[_barIndex++].updateData(currentString, icon, current, last, next, _isUpgrade, string.Empty);

                currentString = entity.getCommonModel().getResourceProduced().ToString().ToLower();
                icon = "gui/Dialogs/Icons/" + currentString + "Production";

                // Production shows the current per-hour rate in both modes; only next and last
                // come from other levels.
                current = entity.getCommonModel().getResourcePerHour();

                next = nextLevel.ResourcePerHour;
                last = lastLevel.ResourcePerHour;

                currentString = "Production:";
                _bar[_barIndex++].updateData(currentString, icon, current, last, next, _isUpgrade, "Per Hour");
                break;
            case TID.TID_BUILDING_BARRACK:
                // POBLATION lower-cased gives the icon path gui/Dialogs/Icons/poblationProduction.
                currentString = EResource.POBLATION.ToString().ToLower();
                icon = "gui/Dialogs/Icons/" + currentString + "Production";

                Barrack barrack = (Barrack)_bmEntity;
                var barrackModel = barrack.buildingModel;
                var barrackNextLevel = barrackModel.getBMNextLevel();
                var barrackLastLevel = barrackModel.getBMLastLevel();

                if (!_isUpgrade)
                {
                    // Current capacity counts only while UnitProductionManager reports production
                    // running for this building's ID; otherwise the bar shows 0.
                    current = 0;
                    if (Singleton<UnitProductionManager>.Instance.isProductionOn(_bmEntity.getID()))
                    {
                        current = barrack.getCapacity().getCapacity();
                    }
                    next = 0;
                    last = barrack.getCapacity().getMaxCapacity();
                    next = 0;
                    last = barrack.getCapacity().getMaxCapacity();
                }
                else
                {
                    current = barrack.getCapacity().getMaxCapacity();
                    next = barrackNextLevel.UnitProduction;
                    last = barrackLastLevel.UnitProduction;
                }

                var title = "Production:";
                _bar[_barIndex++].updateData(title, icon, current, last, next, _isUpgrade, string.Empty);
                break;
            case TID.TID_BUILDING_DEFENSE_ARMY:
                icon = "gui/Dialogs/Icons/troops";

                var defense = (DefenseArmy)_bmEntity;
                var defenseModel = defense.buildingModel;
                var defenseNextLevel = defenseModel.getBMNextLevel();
                var defenseLastLevel = defenseModel.getBMLastLevel();

                // The troop count comes from the current level model's housing space in both
                // modes, not from live occupancy.
                current = defenseModel.HousingSpace;

                next = defenseNextLevel.HousingSpace;
                last = defenseLastLevel.HousingSpace;

                var troopsTitle = "Troops:";
                _bar[_barIndex++].updateData(troopsTitle, icon, current, last, next, _isUpgrade, string.Empty);
                break;
            case TID.TID_BUILDING_ARMY_CAMP:
                currentString = entity.getCommonModel().getResourceProduced().ToString().ToLower();
                icon = "gui/Dialogs/Icons/" + currentString + "StorageCapacity";

                // Outside upgrade mode the bar shows the player's total population against the
                // player's maximum, not this camp's own space, and next simply equals current.
                if (!_isUpgrade)
                {
                    current = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(EResource.POBLATION);
                    next = current;
                    last = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getMaxValue(EResource.POBLATION);
                }
                else
                {
                    ArmyCamp armyCamp = (ArmyCamp)_bmEntity;
                    var armyCampModel = armyCamp.buildingModel;
                    var armyCampNextLevel = armyCampModel.getBMNextLevel();
                    var armyCampLastLevel = armyCampModel.getBMLastLevel();
                    
                    current = armyCampModel.HousingSpace;
                    next = armyCampNextLevel.HousingSpace;
                    last = armyCampLastLevel.HousingSpace;
                }

                currentString = "Troops:";
                _bar[_barIndex++].updateData(currentString,icon, current, last, next, _isUpgrade, string.Empty);
                break;
            case TID.TID_BUILDING_ARCHER_TOWER:
            case TID.TID_BUILDING_WAVE_TOWER:
                Building building = (Building)_bmEntity;
                var buildingAModel = building.buildingModel;

                var bNextLevel = buildingAModel.getBMNextLevel();
                var bLastLevel = buildingAModel.getBMLastLevel();
                
                icon = "gui/Dialogs/ItemsInventory/atk";
                // Damage per second is Damage divided by AttackSpeed, rounded to an int; Damage 40
                // with AttackSpeed 2 gives 20 DPS, and the same formula runs for the next and last
                // levels.
                current = Mathf.RoundToInt(buildingAModel.Damage / buildingAModel.AttackSpeed);
                next = Mathf.RoundToInt(bNextLevel.Damage / bNextLevel.AttackSpeed);
                last = Mathf.RoundToInt(bLastLevel.Damage / bLastLevel.AttackSpeed);

                var offense = "Damage:";
                _bar[_barIndex++].updateData(offense, icon, current, last, next, _isUpgrade, " DPS");
                break;
        }

        // Hides the slots that no case filled: a storage uses two, so bar 2 is hidden; an army
        // camp uses one, so bars 1 and 2 are hidden; a building with no matching case keeps only
        // its hitpoint bar.
        if (_barIndex < 3)
        {
            for (var i = _barIndex; i < 3; i++)
            {
                _bar[i].gameObject.SetActive(false);
            }
        }
    }

    public void updateRightTopByBuilding(BattleMapGameEntity entity)
    {
        
    }

    /// <summary>
    /// Empty here, so the bottom area shows only the description unless a subclass overrides this.
    /// </summary>
    public virtual void updateBot(BattleMapGameEntity entity)
    {
       
    }
}
