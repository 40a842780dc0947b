/*
 * Fills the info and upgrade dialog from one ICommonModel. setCommonModel stores the model, and
 * updateData, which does nothing until a model is set, redraws the header, picture, stat lines and
 * description in that order. getFields chooses the stat lines by the model's concrete type, and
 * they go to the eight fixed GUIInfoDataField slots in order. The update steps are virtual and the
 * model, picture and description fields are protected, so a subclass can replace one part.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The info dialog of a building, trap, unit, spell or research ("InfoDataDialog"): header, big
/// picture (with the full-storage picture for resource buildings), the model's stat lines
/// (GUIInfoDataField, "Dialog/Content/RightTop/Field1".."Field8") and its description. With
/// _isUpgrade (the upgrade dialog) the lines also show what the next level adds. A GUIDialog: it
/// registers with the GUIManager, which opens it with the model to show (setCommonModel).
/// </summary>
public class GUIInfoDataDialog : GUIDialog
{
    /// <summary>
    /// Field1..Field8 must exist under Dialog/Content/RightTop; Awake throws on a missing one.
    /// </summary>
    private const int MAX_FIELDS = 8;

    protected ICommonModel _commonModel;
    protected TextMeshProUGUI _description;
    protected Image _image;
    protected bool _isUpgrade;

    private TextMeshProUGUI _headerText;
    private GUIInfoStorageImage _storageImage;
    private GUIInfoDataField[] _fields;

    protected override void Awake()
    {
        base.Awake();
        _headerText = transform.Find("Dialog/Header/Text/Text").GetComponent<TextMeshProUGUI>();
        _image = transform.Find("Dialog/Content/LeftTop/Image").GetComponent<Image>();
        _storageImage = transform.Find("Dialog/Content/LeftTop/StorageImage").GetComponent<GUIInfoStorageImage>();
        _description = transform.Find("Dialog/Content/Bot/Description").GetComponent<TextMeshProUGUI>();
        _fields = new GUIInfoDataField[MAX_FIELDS];
        for (int i = 0; i < MAX_FIELDS; i++)
        {
            // Slots are named from 1, so slot index 0 is Field1.
            _fields[i] = transform.Find("Dialog/Content/RightTop/Field" + (i + 1)).GetComponent<GUIInfoDataField>();
            _fields[i].init();
        }
    }

    public void setCommonModel(ICommonModel commonModel)
    {
        _commonModel = commonModel;
    }

    public override void updateData()
    {
        // Calling updateData before setCommonModel leaves the dialog as it was.
        if (_commonModel == null)
            return;
        updateHeaderText();
        updateLeftTop();
        updateRightTop();
        updateBot();
    }

    public virtual void updateHeaderText()
    {
        // Produces, for example, "<name> ( Level 3 )".
        _headerText.text = TextModel.findByNameAndReplaceLbs(_commonModel.getNameTID()) + " ( Level " + _commonModel.getLevel() + " )";
    }

    public virtual void updateLeftTop()
    {
        _image.sprite = _commonModel.getUIBigSprite();
        setImageSize();
        checkIfStorageImage();
    }

    /// <summary>Fills the stat lines in order and hides the unused ones.</summary>
    public virtual void updateRightTop()
    {
        List<EINFO_DATA_FIELD> types = getFields(_commonModel);
        // A BuildingModel's getNextLevel returns the row itself at the top level, so for buildings
        // this is true whenever _isUpgrade is set.
        bool upgrade = _isUpgrade && _commonModel.getNextLevel() != null;
        // A model with more than 8 lines shows only the first 8; slots at or past types.Count are
        // hidden.
        for (int i = 0; i < MAX_FIELDS; i++)
        {
            bool used = i < types.Count;
            _fields[i].gameObject.SetActive(used);
            if (used)
                _fields[i].updateData(types[i], _commonModel, upgrade);
        }
    }

    public virtual void updateBot()
    {
        _description.text = _commonModel.getDescription();
    }

    public override void hide()
    {
        base.hide();
    }

    /// <summary>Shows the picture at its own size.</summary>
    protected void setImageSize()
    {
        _image.SetNativeSize();
    }

    /// <summary>Resource buildings also show their collector or storage filled up; other models hide that picture.</summary>
    protected void checkIfStorageImage()
    {
        BuildingModel building = _commonModel as BuildingModel;
        // Only resource TIDs whose produced resource parses to something other than EResource.SIZE
        // show the storage picture; traps, units and spells always hide it.
        bool resource = building != null && PathFinderExtensions.isAnyResource(building.TID) && building.getResourceProduced() != EResource.SIZE;
        _storageImage.gameObject.SetActive(resource);
        if (resource)
        {
            // In the upgrade dialog the picture is for the next level: a level 3 row asks for
            // level 4.
            int level = _isUpgrade && building.getNextLevel() != null ? building.getLevel() + 1 : building.getLevel();
            _storageImage.updateImage(building.TID, building.getResourceProduced(), building.ResourcePerHour > 0, level);
        }
    }

    /// <summary>The stat lines a model shows, by what it is.</summary>
    private static List<EINFO_DATA_FIELD> getFields(ICommonModel model)
    {
        // The order here is the display order. A gold mine gives HP, GOLD_CAPACITY and
        // GOLD_PRODUCTION in Field1..Field3 and hides Field4..Field8.
        List<EINFO_DATA_FIELD> f = new List<EINFO_DATA_FIELD>();
        BuildingModel building = model as BuildingModel;
        if (building != null)
        {
            f.Add(EINFO_DATA_FIELD.HP);
            switch (building.TID)
            {
                case TID.TID_BUILDING_TOWN_HALL: f.Add(EINFO_DATA_FIELD.LIFES); break;
                case TID.TID_BUILDING_GOLD_MINE: f.Add(EINFO_DATA_FIELD.GOLD_CAPACITY); f.Add(EINFO_DATA_FIELD.GOLD_PRODUCTION); break;
                case TID.TID_BUILDING_FOOD_COLLECTOR: f.Add(EINFO_DATA_FIELD.FOOD_CAPACITY); f.Add(EINFO_DATA_FIELD.FOOD_PRODUCTION); break;
                case TID.TID_BUILDING_GOLD_STORAGE: f.Add(EINFO_DATA_FIELD.GOLD_STORAGE); break;
                case TID.TID_BUILDING_FOOD_STORAGE: f.Add(EINFO_DATA_FIELD.FOOD_STORAGE); break;
                case TID.TID_BUILDING_MANA_STORAGE: f.Add(EINFO_DATA_FIELD.MANA_STORAGE); break;
                case TID.TID_BUILDING_ARMY_CAMP: f.Add(EINFO_DATA_FIELD.HOUSING_SPACE); break;
                case TID.TID_BUILDING_BARRACK: f.Add(EINFO_DATA_FIELD.UNIT_PRODUCTION_LIMIT); break;
                case TID.TID_BUILDING_SPELL_HOUSE: f.Add(EINFO_DATA_FIELD.SPELL_SPACE); break;
            }
            // Walls count as defenses but get only the HP line.
            if (PathFinderExtensions.isAnyDefense(building.TID) && building.TID != TID.TID_BUILDING_WALL)
            {
                // A tower with Damage and AttackRange above 0 and no ice values ends with HP, DMG,
                // RANGE, DAMAGE_TYPE.
                if (building.Damage > 0)
                    f.Add(EINFO_DATA_FIELD.DMG);
                if (building.AttackRange > 0)
                    f.Add(EINFO_DATA_FIELD.RANGE);
                // DAMAGE_TYPE is added for every non-wall defense, even one with no damage or
                // range.
                f.Add(EINFO_DATA_FIELD.DAMAGE_TYPE);
                if (building.IceSpeedInc != 0)
                    f.Add(EINFO_DATA_FIELD.SPEED_REDUCTION);
                if (building.IceAttackSpeedInc != 0)
                    f.Add(EINFO_DATA_FIELD.ATTACK_SPEED_REDUCTION);
            }
            return f;
        }
        TrapModel trap = model as TrapModel;
        if (trap != null)
        {
            if (trap.getDamage() > 0)
                f.Add(EINFO_DATA_FIELD.DMG);
            f.Add(EINFO_DATA_FIELD.TRIGGER_RADIUS);
            f.Add(EINFO_DATA_FIELD.EFFECT_RADIUS);
            if (trap.HousingSpace > 0)
                f.Add(EINFO_DATA_FIELD.MAX_HOUSING_EFFECTED);
            if (trap.IceSpeedInc != 0)
                f.Add(EINFO_DATA_FIELD.SPEED_REDUCTION);
            if (trap.IceAttackSpeedInc != 0)
                f.Add(EINFO_DATA_FIELD.ATTACK_SPEED_REDUCTION);
            return f;
        }
        // Units always fill all 8 slots.
        if (model is UnitModel)
        {
            f.Add(EINFO_DATA_FIELD.HP);
            f.Add(EINFO_DATA_FIELD.DMG);
            f.Add(EINFO_DATA_FIELD.TRAINING_COST);
            f.Add(EINFO_DATA_FIELD.TRAINING_TIME);
            f.Add(EINFO_DATA_FIELD.SIZE);
            f.Add(EINFO_DATA_FIELD.RANGE);
            f.Add(EINFO_DATA_FIELD.MOVEMENT_SPEED);
            f.Add(EINFO_DATA_FIELD.FAVORITE_TARGET);
            return f;
        }
        SpellModel spell = model as SpellModel;
        if (spell != null)
        {
            f.Add(EINFO_DATA_FIELD.MANA_COST);
            if (spell.getMaxRange() > 0)
                f.Add(EINFO_DATA_FIELD.RADIUS);
            if (spell.getDuration() > 0)
                f.Add(EINFO_DATA_FIELD.DURATION);
            if (spell.BuffTime > 0)
                f.Add(EINFO_DATA_FIELD.BUFF_DURATION);
            // A negative UnitDamage marks a healing spell.
            if (spell.UnitDamage < 0)
                f.Add(EINFO_DATA_FIELD.HEAL_PER_SEC);
            if (spell.MaxUnits > 0)
                f.Add(EINFO_DATA_FIELD.NUMBER_UNITS);
            if (spell.DamageReducePC != 0)
                f.Add(EINFO_DATA_FIELD.DAMAGE_TAKEN_DECREASE);
            if (spell.MovSpeedIncPC != 0)
                f.Add(EINFO_DATA_FIELD.SPEED_INCREASE);
            if (spell.AttackSpeedIncPC != 0)
                f.Add(EINFO_DATA_FIELD.ATTACK_SPEED_INCREASE);
            return f;
        }
        // Research rows get one line. Any other model type returns an empty list, which hides all
        // eight slots.
        if (model is ResearchesMiscModel)
            f.Add(EINFO_DATA_FIELD.ARMY_MARCH_SPEED_INCREASE);
        return f;
    }
}
