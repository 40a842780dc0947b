/*
 * Displays one labelled stat row for a game model: an icon, a localized label, a value and an
 * optional upgrade difference. init must run first, because it caches the child text and image
 * components by path. updateData uses the EINFO_DATA_FIELD value to choose which property to read
 * from the model, casting to UnitModel, SpellModel, BuildingModel, TrapModel or
 * ResearchesMiscModel as the field needs. When upgrading, it also reads the same property from the
 * next level. It formats the current value with an optional suffix and builds a signed difference
 * string, then passes both to setData. setData resolves the icon through
 * getNameImageFromEIndoDataField and the label through a TID_WORD_ text key.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GUIInfoDataField : MonoBehaviour
{
    /// <summary>
    /// Child components cached by init; updateData and setData use them, so init must run before
    /// either one.
    /// </summary>
    private TextMeshProUGUI _fieldText;
    private TextMeshProUGUI _fieldAmount;
    private TextMeshProUGUI _fieldUpgradeAmount;

    private Image _fieldImage;

	/// <summary>
	/// Looks up the label, the amount, the upgrade amount (nested under the amount) and the icon
	/// children by fixed paths.
	/// </summary>
	public void init()
    {
        _fieldText = transform.Find("FieldText").GetComponent<TextMeshProUGUI>();  
        _fieldAmount = transform.Find("FieldAmount").GetComponent<TextMeshProUGUI>();   
        _fieldUpgradeAmount = transform.Find("FieldAmount/FieldUpgradeAmount").GetComponent<TextMeshProUGUI>();   

        _fieldImage = transform.Find("FieldImage").GetComponent<Image>();
    }
    /// <summary>
    /// Reads the value for one field type and, when isUpgrading is true, the next level's value as
    /// well. fieldAmount is the text that is shown, while fieldAmountF and fieldUpgradeAmountF are
    /// the numbers the difference is computed from. Cases that only set text, such as
    /// FAVORITE_TARGET and DAMAGE_TYPE, leave both numbers at 0, so they produce no difference.
    /// </summary>
    public void updateData(EINFO_DATA_FIELD type, ICommonModel model, bool isUpgrading = false)
    {
        string fieldAmount = string.Empty;
        float fieldAmountF = 0;
        string fieldUpgradeAmount = string.Empty;
        float fieldUpgradeAmountF = 0;
        // Unit mark, such as "%" or "s", added to both the current value and the difference.
        string charSuffix = string.Empty;

        switch (type)
        {
            case EINFO_DATA_FIELD.HP:

                fieldAmountF = model.getHitPoints();
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = model.getNextLevel().getHitPoints();
                }
                // The resurrection spell's hit point value is shown as a percentage.
                if (model.getTID() == TID.TID_SPELL_RESURRECTION)
                    charSuffix = "%";

                break;
            case EINFO_DATA_FIELD.DMG:

                // Damage is multiplied by attack speed, so 20 damage at 1.5 shows 30; the next
                // level uses the same product.
                fieldAmountF = model.getDamage() * model.getAttackSpeed();
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = model.getNextLevel().getDamage() * model.getNextLevel().getAttackSpeed();
                }
                // Only the poison tower's damage carries a percent sign.
                if (model.getTID() == TID.TID_BUILDING_POISON_TOWER)
                    charSuffix = "%";

                break;
            // A unit shows its own Damage. A spell shows the Damage of the unit model found by its
            // Unit name and UnitLevel. Any other model leaves the amount empty.
            case EINFO_DATA_FIELD.DIE_DMG:
                {
                    UnitModel um = model as UnitModel;
                    if (um != null)
                    {
                        fieldAmountF = um.Damage;
                        fieldAmount = fieldAmountF.ToString();
                        if (isUpgrading)
                        {
                            fieldUpgradeAmountF = (model.getNextLevel() as UnitModel).Damage;
                        }
                    }
                    else
                    {
                        SpellModel sm = model as SpellModel;
                        if (sm != null)
                        {
                            fieldAmountF = BaseModel<UnitModel>.FindByName(sm.Unit, sm.UnitLevel).Damage;
                            fieldAmount = fieldAmountF.ToString();
                            if (isUpgrading)
                            {
                                // The next level's unit is found the same way, from the next spell
                                // level's Unit and UnitLevel.
                                fieldUpgradeAmountF = BaseModel<UnitModel>.FindByName((sm.getNextLevel() as SpellModel).Unit, (sm.getNextLevel() as SpellModel).UnitLevel).Damage;

                            }
                        }
                    }
                }
                break;
            case EINFO_DATA_FIELD.TRAINING_COST:

                // This case and the other UnitModel-only cases cast with as and read the property
                // directly, so the model passed in must be a UnitModel.
                fieldAmountF = (model as UnitModel).TrainingCost;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as UnitModel).TrainingCost;
                }

                break;
            case EINFO_DATA_FIELD.SIZE:

                fieldAmountF = model.getHousingSpace();
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = model.getNextLevel().getHousingSpace();
                }

                break;
            case EINFO_DATA_FIELD.RANGE:

                fieldAmountF = model.getMaxRange();
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = model.getNextLevel().getMaxRange();
                }

                break;
            case EINFO_DATA_FIELD.FAVORITE_TARGET:
                // Shown as text only, with "any" when the building class converts to an empty
                // string; no number is set, so no difference appears.
                string target = (model as UnitModel).PreferedTargetBuildingClass.ToString();
                fieldAmount = string.IsNullOrEmpty(target) ? "any": target;

                break;
            case EINFO_DATA_FIELD.TRAINING_TIME:

                fieldAmountF = (model as UnitModel).TrainingTime;
                // The time is formatted as a time string for display, while the difference still
                // uses the raw values.
                fieldAmount = TimeUtils.getTimeString((double)fieldAmountF, false);
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as UnitModel).TrainingTime;
                }

                break;
            case EINFO_DATA_FIELD.MOVEMENT_SPEED:

                fieldAmountF = (model as UnitModel).Speed;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as UnitModel).Speed;
                }

                break;

            case EINFO_DATA_FIELD.RADIUS:

                // Reads the same getMaxRange as RANGE; only the icon and the label key differ.
                fieldAmountF = model.getMaxRange();
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = model.getNextLevel().getMaxRange();
                }

                break;
            case EINFO_DATA_FIELD.MANA_COST:

                // Reads SpellModel.ManaCost directly, so the model passed in must be a spell.
                fieldAmountF = (model as SpellModel).ManaCost;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as SpellModel).ManaCost;
                }

                break;
            // A spell's UnitDamage is negated for display, so -25 shows as 25; a unit shows
            // Projectile2Damage instead.
            case EINFO_DATA_FIELD.HEAL_PER_SEC:
                SpellModel sm2 = model as SpellModel;
                if (sm2 != null)
                {
                    fieldAmountF = sm2.UnitDamage * -1;
                    fieldAmount = fieldAmountF.ToString();
                    if (isUpgrading)
                    {
                        fieldUpgradeAmountF = (model.getNextLevel() as SpellModel).UnitDamage * -1;
                    }
                }
                else
                {
                    UnitModel um = model as UnitModel;
                    if (um != null)
                    {
                        fieldAmountF = um.Projectile2Damage;
                        fieldAmount = fieldAmountF.ToString();
                        if (isUpgrading)
                        {
                            // The unit's next level comes from getBMNextLevel with its TID rather
                            // than from getNextLevel.
                            fieldUpgradeAmountF = (um.getBMNextLevel(um.TID) as UnitModel).Projectile2Damage;
                        }
                    }
                }
                break;
            case EINFO_DATA_FIELD.DURATION:

                // Duration gets an "s" suffix, so 8 shows "8s" and a next level of 10 adds "+2s".
                fieldAmountF = model.getDuration();
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = model.getNextLevel().getDuration();
                }

                charSuffix = "s";

                break;
            // Shows a spell's buff time or a unit's heal duration; the "s" suffix is set only when
            // one of the two casts matches.
            case EINFO_DATA_FIELD.BUFF_DURATION:
                SpellModel sm3 = model as SpellModel;

                if (sm3 != null)
                {
                    fieldAmountF = sm3.BuffTime;
                    fieldAmount = fieldAmountF.ToString();
                    if (isUpgrading)
                    {
                        fieldUpgradeAmountF = (model.getNextLevel() as SpellModel).BuffTime;
                    }
                    charSuffix = "s";
                }
                else
                {
                    UnitModel um = model as UnitModel;
                    if (um != null)
                    {
                        fieldAmountF = um.HealDuration;
                        fieldAmount = fieldAmountF.ToString();
                        if (isUpgrading)
                        {
                            fieldUpgradeAmountF = (model.getNextLevel() as UnitModel).HealDuration;
                        }

                        charSuffix = "s";
                    }
                }

                break;

            case EINFO_DATA_FIELD.NUMBER_UNITS:

                fieldAmountF = (model as SpellModel).MaxUnits;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as SpellModel).MaxUnits;
                }

                break;

            case EINFO_DATA_FIELD.DAMAGE_INCREASE:

                // For a spell this reads DamageReducePC, the same property DAMAGE_TAKEN_DECREASE
                // uses; for a unit it reads HealDamageDoneInc.
                SpellModel sm4 = model as SpellModel;
                if (sm4 != null)
                {
                    fieldAmountF = sm4.DamageReducePC;
                    charSuffix = "%";
                    fieldAmount = fieldAmountF.ToString();
                    if (isUpgrading)
                    {
                        fieldUpgradeAmountF = (model.getNextLevel() as SpellModel).DamageReducePC;
                    }
                }
                else
                {
                    UnitModel um = model as UnitModel;
                    if (um != null)
                    {
                        fieldAmountF = um.HealDamageDoneInc;
                        charSuffix = "%";
                        fieldAmount = fieldAmountF.ToString();
                        if (isUpgrading)
                        {
                            fieldUpgradeAmountF = (model.getNextLevel() as UnitModel).HealDamageDoneInc;
                        }
                    }
                }
                break;

            case EINFO_DATA_FIELD.DAMAGE_TAKEN_DECREASE:

                fieldAmountF = (model as SpellModel).DamageReducePC;
                charSuffix = "%";
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as SpellModel).DamageReducePC;
                }

                break;
            case EINFO_DATA_FIELD.SPEED_INCREASE:

                fieldAmountF = (model as SpellModel).MovSpeedIncPC;
                charSuffix = "%";
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as SpellModel).MovSpeedIncPC;
                }

                break;
            case EINFO_DATA_FIELD.ATTACK_SPEED_INCREASE:

                fieldAmountF = (model as SpellModel).AttackSpeedIncPC;
                charSuffix = "%";
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as SpellModel).AttackSpeedIncPC;
                }

                break;
            case EINFO_DATA_FIELD.MANA_STORAGE:

                // The building cases from here to SPELL_SPACE cast to BuildingModel and read one
                // property from the current level and from the next.
                fieldAmountF = (model as BuildingModel).MaxMana;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as BuildingModel).MaxMana;
                }

                break;

            case EINFO_DATA_FIELD.GOLD_CAPACITY:

                // GOLD_CAPACITY and FOOD_CAPACITY read the same ResourceMax, and both production
                // fields read ResourcePerHour; each pair differs only in its icon and label.
                fieldAmountF = (model as BuildingModel).ResourceMax;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as BuildingModel).ResourceMax;
                }

                break;
            case EINFO_DATA_FIELD.GOLD_PRODUCTION:

                fieldAmountF = (model as BuildingModel).ResourcePerHour;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as BuildingModel).ResourcePerHour;
                }

                break;
            case EINFO_DATA_FIELD.GOLD_STORAGE:

                fieldAmountF = (model as BuildingModel).MaxStoredGold;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as BuildingModel).MaxStoredGold;
                }

                break;

            case EINFO_DATA_FIELD.FOOD_CAPACITY:

                fieldAmountF = (model as BuildingModel).ResourceMax;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as BuildingModel).ResourceMax;
                }
                break;
            case EINFO_DATA_FIELD.FOOD_PRODUCTION:

                fieldAmountF = (model as BuildingModel).ResourcePerHour;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as BuildingModel).ResourcePerHour;
                }

                break;
            case EINFO_DATA_FIELD.FOOD_STORAGE:

                fieldAmountF = (model as BuildingModel).MaxStoredFood;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as BuildingModel).MaxStoredFood;
                }
                break;
            case EINFO_DATA_FIELD.UNIT_PRODUCTION_LIMIT:

                // The unit production limit, the housing space and the spell space are read in the
                // same way.
                fieldAmountF = (model as BuildingModel).UnitProduction;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as BuildingModel).UnitProduction;
                }

                break;
            case EINFO_DATA_FIELD.HOUSING_SPACE:

                fieldAmountF = (model as BuildingModel).HousingSpace;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as BuildingModel).HousingSpace;
                }

                break;

            case EINFO_DATA_FIELD.SPELL_SPACE:

                fieldAmountF = (model as BuildingModel).NumSpells;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as BuildingModel).NumSpells;
                }

                break;
            case EINFO_DATA_FIELD.DAMAGE_TYPE:

                // Picks the area text ID when DamageRadius is above 0 and the single-target one
                // otherwise, then replaces the ID's name with its localized text. No number is
                // set, so no difference appears.
                fieldAmount = ((TID)((model as BuildingModel).DamageRadius > 0 ? TID.TID_BUILDING_INFO_DAMAGE_TYPE_AREA:TID.TID_BUILDING_INFO_DAMAGE_TYPE_SINGLE)).ToString();
                fieldAmount = TextModel.findByNameAndReplaceLbs(fieldAmount);

                break;

            case EINFO_DATA_FIELD.MAX_HOUSING_EFFECTED:

                fieldAmountF = (model as TrapModel).HousingSpace;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as TrapModel).HousingSpace;
                }

                break;
            case EINFO_DATA_FIELD.TRIGGER_RADIUS:         
            
                // The trap radius cases read TriggerRadius and DamageRadius from TrapModel for the
                // current level and the next.
                fieldAmountF = (model as TrapModel).TriggerRadius;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as TrapModel).TriggerRadius;
                }

                break;
            case EINFO_DATA_FIELD.EFFECT_RADIUS:              
            
                fieldAmountF = (model as TrapModel).DamageRadius;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as TrapModel).DamageRadius;
                }

                break;
            case EINFO_DATA_FIELD.SPEED_REDUCTION:                    

                // All case sections share one scope, so building is also visible in the next case,
                // which assigns it again instead of declaring it.
                BuildingModel building = model as BuildingModel;
                if (building != null)
                {
                    // The raw value may be negative, so both the shown amount and the gain below
                    // use absolute values.
                    fieldAmountF = Mathf.Abs(building.IceSpeedInc);
                    charSuffix = "%";
                    fieldAmount = Mathf.Abs(fieldAmountF).ToString();
                    if (isUpgrading)
                    {
                        fieldUpgradeAmountF = Mathf.Abs((model.getNextLevel() as BuildingModel).IceSpeedInc);
                    }
                }
                else
                {
                    // A trap is used only when the model is not a BuildingModel; if neither cast
                    // matches, the amount stays empty.
                    TrapModel trap = model as TrapModel;
                    if (trap != null)
                    {
                        fieldAmountF = Mathf.Abs(trap.IceSpeedInc);
                        charSuffix = "%";
                        fieldAmount = Mathf.Abs(fieldAmountF).ToString();
                        if (isUpgrading)
                        {
                            fieldUpgradeAmountF = Mathf.Abs((model.getNextLevel() as TrapModel).IceSpeedInc);
                        }
                    }
                }

                break;
            case EINFO_DATA_FIELD.ATTACK_SPEED_REDUCTION:

                building = model as BuildingModel;
                if (building != null)
                {
                    // Same absolute-value handling as SPEED_REDUCTION, applied to
                    // IceAttackSpeedInc.
                    fieldAmountF = Mathf.Abs(building.IceAttackSpeedInc);
                    charSuffix = "%";
                    fieldAmount = Mathf.Abs(fieldAmountF).ToString();
                    if (isUpgrading)
                    {
                        fieldUpgradeAmountF = Mathf.Abs((model.getNextLevel() as BuildingModel).IceAttackSpeedInc);
                    }
                }
                else
                {
                    TrapModel trap = model as TrapModel;
                    if (trap != null)
                    {
                        fieldAmountF = Mathf.Abs(trap.IceAttackSpeedInc);
                        charSuffix = "%";
                        fieldAmount = Mathf.Abs(fieldAmountF).ToString();
                        if (isUpgrading)
                        {
                            fieldUpgradeAmountF = Mathf.Abs((model.getNextLevel() as TrapModel).IceAttackSpeedInc);
                        }
                    }
                }

                break;
            // Leaves every text blank; setData also hides the icon and the label for this type.
            case EINFO_DATA_FIELD.EMPTY_SPACE:

			    //just for empty field
			    fieldAmount = string.Empty;
                fieldUpgradeAmount = string.Empty;

                break;
            // Both march speed fields share one body and show ShowCaseInfo as a percentage.
            case EINFO_DATA_FIELD.ARMY_MARCH_SPEED_INCREASE:
            case EINFO_DATA_FIELD.DONATION_MARCH_SPEED_INCREASE:

                fieldAmountF = (model as ResearchesMiscModel).ShowCaseInfo;
                charSuffix = "%";
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as ResearchesMiscModel).ShowCaseInfo;
                }

                break;
            case EINFO_DATA_FIELD.EXPLODER_HP:

                // Reads getHitPoints as HP does, but without the resurrection percent rule.
                fieldAmountF = model.getHitPoints();
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = model.getNextLevel().getHitPoints();
                }

                break;

            case EINFO_DATA_FIELD.EXPLODERS:
                // Reads MaxUnits the same way NUMBER_UNITS does.
                fieldAmountF = (model as SpellModel).MaxUnits;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as SpellModel).MaxUnits;
                }
                break;
            case EINFO_DATA_FIELD.LIFES:

                // Reads lives from the first town hall on the battle map, so one must exist. The
                // value is shown over the global MAX_TOWN_HALL_LIVES, such as "2/3".
                fieldAmountF = Singleton<BattleMap>.Instance.getAllBuidingsByType<TownHall>(TID.TID_BUILDING_TOWN_HALL)[0].getCurrentLifes();
                fieldAmount = fieldAmountF + "/" + BaseModel<GlobalsModel>.FindByName("MAX_TOWN_HALL_LIVES").NumberValue;
                if (isUpgrading)
                {
                    // The upgrade value equals the current one, so the difference is 0 and no
                    // difference is shown.
                    fieldUpgradeAmountF = fieldAmountF;
                }

                break;
            case EINFO_DATA_FIELD.SKELETON_LEVEL:

                // ReviveUnitLevel is shown as a plain number; with 2 now and 3 next, the
                // difference reads "+1".
                fieldAmountF = (model as UnitModel).ReviveUnitLevel;
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = (model.getNextLevel() as UnitModel).ReviveUnitLevel;
                }

                break;

            case EINFO_DATA_FIELD.UNIQUE_DMG:
                 
                // Same product of damage and attack speed as DMG.
                fieldAmountF = model.getDamage() * model.getAttackSpeed();
                fieldAmount = fieldAmountF.ToString();
                if (isUpgrading)
                {
                    fieldUpgradeAmountF = model.getNextLevel().getDamage() * model.getNextLevel().getAttackSpeed();
                }

                break;
        }

        // The suffix is added after the number is formatted; LIFES text such as "2/3" gets none,
        // because its suffix stays empty.
        if (!string.IsNullOrEmpty(charSuffix))
            fieldAmount += charSuffix;

        // No difference is built when the next level's value is 0 or equals the current one.
        if (fieldUpgradeAmountF != 0)
        {
            float distance = fieldUpgradeAmountF - fieldAmountF;
            if (distance != 0)
            {
                // The "#." format rounds to a whole number. A positive difference gets a leading
                // plus and a negative one keeps its own minus, so 100 to 120 gives "+20" and 100
                // to 80 gives "-20", each followed by the suffix if there is one.
                fieldUpgradeAmount = (distance>0?"+":string.Empty) + (fieldUpgradeAmountF - fieldAmountF).ToString("#.");

                if (!string.IsNullOrEmpty(charSuffix))
                    fieldUpgradeAmount += charSuffix;
            }
        }

        // The difference is passed only while upgrading; otherwise setData gets an empty string.
        setData(type, fieldAmount, isUpgrading? fieldUpgradeAmount : string.Empty);
            
    }
    /// <summary>
    /// Applies the icon, the localized label, the amount and the difference to the children cached
    /// by init.
    /// </summary>
    private void setData(EINFO_DATA_FIELD type, string fieldAmount, string fieldUpgradeAmount)
    {
        Sprite spriteL = null;
        string spriteNameImage = getNameImageFromEIndoDataField(type);

        // EMPTY_SPACE skips the sprite lookup and leaves the sprite null.
        if (type != EINFO_DATA_FIELD.EMPTY_SPACE)
        {
            spriteL = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(spriteNameImage);
        }
        // When no sprite is found, the error is only logged; the row is still filled, with no
        // sprite assigned.
        if ((spriteL == null) && (type != EINFO_DATA_FIELD.EMPTY_SPACE))
            Debug.LogError("Image field Not Found: Type:" + type + "  path:" + spriteNameImage);
            
            
        // The sprite is assigned even when it is null, which clears the previous icon when the
        // same row is updated again.
        _fieldImage.sprite = spriteL;
        if (type != EINFO_DATA_FIELD.EMPTY_SPACE)
        {
            _fieldImage.enabled = true;
            // The label key is built from the enum name, so HP looks up TID_WORD_HP; renaming an
            // enum value changes its key.
            _fieldText.text = TextModel.findByNameAndReplaceLbs("TID_WORD_" + type);
        }
        else
        {
            // Empty rows hide the icon and blank the label, but still show whatever amount was
            // passed.
            _fieldImage.enabled = false;
            _fieldText.text = string.Empty;
        }

        _fieldAmount.text = fieldAmount;
        // The difference child is cleared when the text is empty or exactly "0".
        bool hasUpgradeField = !string.IsNullOrEmpty(fieldUpgradeAmount) && fieldUpgradeAmount.CompareTo("0") != 0;
        if (hasUpgradeField)
        {
            _fieldUpgradeAmount.text = fieldUpgradeAmount;
        }
        else
        {
            _fieldUpgradeAmount.text = string.Empty;
        }
    }

    /// <summary>
    /// Maps each field type to a GUI sprite name for setData. Several types share an icon, such as
    /// the clock for both durations and for training time.
    /// </summary>
    public static string getNameImageFromEIndoDataField(EINFO_DATA_FIELD infoData)
    {
        switch (infoData)
        {
            // HP, EXPLODER_HP and LIFES share the heart icon.
            case EINFO_DATA_FIELD.HP:
                return "gui_heart_icon";

            case EINFO_DATA_FIELD.DMG:
                return "gui_sword_icon";
            
            case EINFO_DATA_FIELD.DIE_DMG:
                return "gui_sword_icon";

            case EINFO_DATA_FIELD.TRAINING_COST:
                return "gui_food_icon";

            case EINFO_DATA_FIELD.SIZE:
                return "gui_small_unit_icon";

            case EINFO_DATA_FIELD.RANGE:
                return "gui_projectile_icon";

            case EINFO_DATA_FIELD.FAVORITE_TARGET:
                return "gui_target_icon";

            case EINFO_DATA_FIELD.TRAINING_TIME:
                return "gui_clock_icon";

            case EINFO_DATA_FIELD.MOVEMENT_SPEED:
                return "gui_unit_running_icon";

            case EINFO_DATA_FIELD.RADIUS:
                return "gui_radius_icon";

            case EINFO_DATA_FIELD.MANA_COST:
                return "gui_mana_bottle_icon";

            case EINFO_DATA_FIELD.HEAL_PER_SEC:
                return "gui_red_cross_icon";

            case EINFO_DATA_FIELD.BUFF_DURATION:
                return "gui_clock_icon";

            case EINFO_DATA_FIELD.DURATION:
                return "gui_clock_icon";

            case EINFO_DATA_FIELD.NUMBER_UNITS:
                return "gui_small_unit_icon";

            case EINFO_DATA_FIELD.DAMAGE_TAKEN_DECREASE:
                return "gui_sword_icon";

            case EINFO_DATA_FIELD.DAMAGE_INCREASE:
                return "gui_sword_icon";

            case EINFO_DATA_FIELD.ATTACK_SPEED_INCREASE:
                return "gui_sword_icon";

            case EINFO_DATA_FIELD.SPEED_INCREASE:
                return "gui_unit_running_icon";

            case EINFO_DATA_FIELD.MANA_STORAGE:
                return "gui_mana_bottle_stored_icon";

            case EINFO_DATA_FIELD.GOLD_CAPACITY:
                return "gui_gold_capacity_icon";

            case EINFO_DATA_FIELD.GOLD_PRODUCTION:
                return "gui_gold_production_icon";

            case EINFO_DATA_FIELD.GOLD_STORAGE:
                return "gui_gold_storage_icon";

            case EINFO_DATA_FIELD.FOOD_CAPACITY:
                return "gui_food_capacity_icon";

            case EINFO_DATA_FIELD.FOOD_PRODUCTION:
                return "gui_food_production_icon";

            case EINFO_DATA_FIELD.FOOD_STORAGE:
                return "gui_food_storage_icon";

            case EINFO_DATA_FIELD.STONE_STORAGE:
                return "gui_stone_capacity_icon";

            case EINFO_DATA_FIELD.UNIT_PRODUCTION_LIMIT:
                return "gui_small_unit_icon";

            case EINFO_DATA_FIELD.HOUSING_SPACE:
                return "gui_small_unit_icon";

            case EINFO_DATA_FIELD.SPELL_SPACE:
                return "gui_spell_book_icon";

            case EINFO_DATA_FIELD.DAMAGE_TYPE:
                return "gui_sword_icon";

            case EINFO_DATA_FIELD.MAX_HOUSING_EFFECTED:
                return "gui_small_unit_icon";

            case EINFO_DATA_FIELD.TRIGGER_RADIUS:
                return "gui_radius_icon";

            case EINFO_DATA_FIELD.EFFECT_RADIUS:
                return "gui_radius_icon";

            case EINFO_DATA_FIELD.ATTACK_SPEED_REDUCTION:
                return "gui_sword_icon";

            case EINFO_DATA_FIELD.SPEED_REDUCTION:
                return "gui_unit_running_icon";

            case EINFO_DATA_FIELD.ARMY_MARCH_SPEED_INCREASE:
                return "gui_unit_running_icon";

            case EINFO_DATA_FIELD.DONATION_MARCH_SPEED_INCREASE:
                return "gui_unit_running_icon";

            case EINFO_DATA_FIELD.EXPLODER_HP:
                return "gui_heart_icon";

            case EINFO_DATA_FIELD.EXPLODERS:
                return "gui_small_unit_icon";

            case EINFO_DATA_FIELD.LIFES:
                return "gui_heart_icon";

            case EINFO_DATA_FIELD.SKELETON_LEVEL:
                return "gui_small_unit_icon";

            case EINFO_DATA_FIELD.UNIQUE_DMG:
                return "gui_sword_icon";

		    // Types with no case here, including EMPTY_SPACE, get an empty name.
		    default:
                return string.Empty;
        }
    }
}
