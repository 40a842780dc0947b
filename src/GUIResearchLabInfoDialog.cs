/*
 * Two research lab info popups share one layout: an image at the left, three stat bars on the
 * right and a description at the bottom. Both find their widgets in Awake and initialise the three
 * bars there. Each update call then fills the header, image, bars, bottom row and description in
 * that order. GUIResearchLabInfoDialog shows unit stats only. GUIResearchLabItemInfoDialog also
 * shows upgrade cost, time and experience for units and spells, and tints its button from the
 * researching and lab-level flags it stores at the start of each update call.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class GUIResearchLabInfoDialog : GUIBuildingDialog
{
    protected TMPro.TextMeshProUGUI  _description;
    protected UnityEngine.UI.Image _image;
    /// <summary>
    /// Fixed set of three counters, filled in order through _barIndex.
    /// </summary>
    protected GUIFieldBarForDialogs[] _bar;
    /// <summary>
    /// Next bar to fill; reset to 0 at the start of each right-top update and left at the count of
    /// bars filled.
    /// </summary>
    protected int _barIndex;
    /// <summary>
    /// Passed unchanged to every bar update.
    /// </summary>
    protected bool _isUpgrade;

    protected override void Awake()
    {
		base.Awake();
		_description = transform.Find("Dialog/Content/Bot/Description").GetComponent<TMPro.TextMeshProUGUI>();
        _image = transform.Find("Dialog/Content/LeftTop/Image").GetComponent<UnityEngine.UI.Image>();
        
        // Exactly three slots; the loops below use the literal 3 and must change together with
        // this size.
        _bar = new GUIFieldBarForDialogs[3];

        _bar[0] = transform.Find("Dialog/Content/RightTop/Counter1").GetComponent<GUIFieldBarForDialogs>();
        _bar[0].init();

        _bar[1] = transform.Find("Dialog/Content/RightTop/Counter2").GetComponent<GUIFieldBarForDialogs>();
        _bar[1].init();

        _bar[2] = transform.Find("Dialog/Content/RightTop/Counter3").GetComponent<GUIFieldBarForDialogs>();
        _bar[2].init();
    }

    public void updateUnitData(UnitModel infoUnit, int level)
    {
        // The header is optional; when present it shows the name and the passed level.
        if (_headerText != null)
        {
            _headerText.text = infoUnit.Name + " ( Level " + level + " )";
        }

        updateLeftTop(infoUnit);

        updateRightTop(infoUnit, level);

        updateBot(infoUnit);

        string infoText = TextModel.findByNameAndReplaceLbs(infoUnit.InfoTID);
        _description.text = infoText;
    }

    public virtual void updateLeftTop(UnitModel infoUnit)
    {
        // The icon comes from the shared gui_all sprite sheet, looked up by the unit's export
        // name.
        SpriteInfo spriteInfo = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo("gui_all");
        _image.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(infoUnit.IconExportName, spriteInfo.fileName);
    }

    public virtual void updateRightTop(UnitModel infoUnit,int level)
    {
        // Reactivate all lines
        for (int i = 0; i < 3; ++i)
            _bar[i].gameObject.SetActive(true);

        _barIndex = 0; 
        
        // The last entry of all levels for this TID serves as the bar maximum, so the list must
        // not be empty.
        List<UnitModel> unitList = BaseModel<UnitModel>.getAllLevelsByTID(infoUnit.TID);

        UnitModel unitMax = unitList[unitList.Count - 1];
        // The comparison value is the model fetched for the passed level, separately from
        // infoUnit.
        UnitModel unitNext = BaseModel<UnitModel>.getByTID(infoUnit.TID, level);

        // Hitpoints
        string icon = "gui/Dialogs/Icons/Hp";
        int value = infoUnit.Hitpoints;
        int next = unitNext.Hitpoints;
        int max = unitMax.Hitpoints;
        string unitName = "Hitpoints:";
        _bar[_barIndex++].updateData(unitName, icon, value, max, next, _isUpgrade, " ");

        // Atack
 
        icon = "gui/Dialogs/Icons/atk";
        // The bar value is attack speed times damage, rounded, shown as DPS, e.g. 1.5 × 20 = 30;
        // next and max use the same product, so all three are on the same scale.
        value = Mathf.RoundToInt(infoUnit.AttackSpeed * infoUnit.Damage);
        next = Mathf.RoundToInt(unitNext.AttackSpeed * unitNext.Damage);
        max = Mathf.RoundToInt(unitMax.AttackSpeed * unitMax.Damage);
        unitName = "Damage:";
        _bar[_barIndex++].updateData(unitName, icon, value, max, next, _isUpgrade, " DPS");

        // Cost to train
        icon = "gui/resources/" + infoUnit.TrainingResource.ToLower();
        value = infoUnit.TrainingCost;
        // Training cost has no comparison value, so next is 0.
        next = 0;
        max = unitMax.TrainingCost;
        unitName = "Cost:";
        _bar[_barIndex++].updateData(unitName, icon, value, max, next, _isUpgrade, " ");
        
        // With all three bars filled _barIndex is 3 and nothing is hidden; bars are hidden only
        // when fewer stats were filled.
        if (_barIndex < 3)
        {
            for (int i = _barIndex; i < 3;++i)
                _bar[i].gameObject.SetActive(false);
        }

    }

    public void updateRightTopByBuilding(UnitModel infoUnit)
    {
    }

    public virtual void updateBot(UnitModel infoUnit)
    {
    }
}

/// <summary>
/// Upgrade popup for units and spells: the same three-bar layout as GUIResearchLabInfoDialog plus a
/// bottom row with cost, time, experience and a button whose tint depends on the stored flags.
/// </summary>
public class GUIResearchLabItemInfoDialog : GUIBuildingDialog
{
    protected TMPro.TextMeshProUGUI _description;
    protected UnityEngine.UI.Image _image;
    protected GUIFieldBarForDialogs[] _bar;
    protected int _barIndex;
    protected bool _isUpgrade;

    protected TMPro.TextMeshProUGUI _cost;
    protected UnityEngine.UI.Image _button;
    protected UnityEngine.UI.Image _resourceImage;
    protected TMPro.TextMeshProUGUI _time;
    protected TMPro.TextMeshProUGUI _exp;

    /// <summary>
    /// Set at the start of each update call and read by updateBot to tint the button.
    /// </summary>
    protected bool _researching;
    protected bool _enoughLabLevel;
    
    protected override void Awake()
    {
		base.Awake();
		_time = transform.Find("Dialog/Content/Bot/TimeText").GetComponent<TMPro.TextMeshProUGUI>();
		_cost = transform.Find("Dialog/Content/Bot/Button/Text").GetComponent<TMPro.TextMeshProUGUI>();
        _resourceImage = transform.Find("Dialog/Content/Bot/Button/Image").GetComponent<UnityEngine.UI.Image>();
        _exp = transform.Find("Dialog/Content/Bot/UpgradeExp/ExpAmount").GetComponent<TMPro.TextMeshProUGUI>();
        _button = transform.Find("Dialog/Content/Bot/Button").GetComponent<UnityEngine.UI.Image>();
		_description = transform.Find("Dialog/Content/Bot/Description").GetComponent<TMPro.TextMeshProUGUI>();
        _image = transform.Find("Dialog/Content/LeftTop/Image").GetComponent<UnityEngine.UI.Image>();
        
        _bar = new GUIFieldBarForDialogs[3];

        _bar[0] = transform.Find("Dialog/Content/RightTop/Counter1").GetComponent<GUIFieldBarForDialogs>();
        _bar[0].init();

        _bar[1] = transform.Find("Dialog/Content/RightTop/Counter2").GetComponent<GUIFieldBarForDialogs>();
        _bar[1].init();

        _bar[2] = transform.Find("Dialog/Content/RightTop/Counter3").GetComponent<GUIFieldBarForDialogs>();
        _bar[2].init();
    }

    public void updateUnitData(UnitModel infoUnit,int level, bool researching, bool enoughLabLevel)
    {
        // Stored before the sub-updates, because updateUnitBot calls updateBot, which reads both
        // flags.
        _researching = researching;
        _enoughLabLevel = enoughLabLevel;

        if (_headerText != null)
        {
            _headerText.text = infoUnit.Name + " ( Level " + level + " )";
        }

        updateUnitLeftTop(infoUnit);

        updateUnitRightTop(infoUnit,level);

        updateUnitBot(infoUnit);

        string infoText = TextModel.findByNameAndReplaceLbs(infoUnit.InfoTID);
        _description.text = infoText;
    }

    public virtual void updateUnitLeftTop(UnitModel infoUnit)
    {
        SpriteInfo spriteInfo = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo("gui_all");
        _image.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(infoUnit.IconExportName, spriteInfo.fileName);
    }

    public virtual void updateUnitRightTop(UnitModel infoUnit,int level)
    {
        // Reactivate all lines
        for (int i = 0; i < 3; ++i)
            _bar[i].gameObject.SetActive(true);

        _barIndex = 0; 
        
        List<UnitModel> unitList = BaseModel<UnitModel>.getAllLevelsByTID(infoUnit.TID);

        UnitModel unitMax = unitList[unitList.Count - 1];
        // Same stat logic as GUIResearchLabInfoDialog.updateRightTop; changes to one should be
        // mirrored in the other.
        UnitModel unitNext = BaseModel<UnitModel>.getByTID(infoUnit.TID, level);

        // Hitpoints
        string icon = "gui/Dialogs/Icons/Hp";
        int value = infoUnit.Hitpoints;
        int next = unitNext.Hitpoints;
        int max = unitMax.Hitpoints;
        string unitName = "Hitpoints:";
        _bar[_barIndex++].updateData(unitName, icon, value, max, next, _isUpgrade, " ");

        // Atack
 
        icon = "gui/Dialogs/Icons/atk";
        // The damage bar uses attack speed times damage rounded to whole DPS, e.g. 0.8 × 25 = 20.
        value = Mathf.RoundToInt(infoUnit.AttackSpeed * infoUnit.Damage);
        next = Mathf.RoundToInt(unitNext.AttackSpeed * unitNext.Damage);
        max = Mathf.RoundToInt(unitMax.AttackSpeed * unitMax.Damage);
        unitName = "Damage:";
        _bar[_barIndex++].updateData(unitName, icon, value, max, next, _isUpgrade, " DPS");

        // Cost to train
        icon = "gui/resources/" + infoUnit.TrainingResource.ToLower();
        value = infoUnit.TrainingCost;
        next = 0;
        max = unitMax.TrainingCost;
        unitName = "Cost:";
        // Cost bar icon path is built from the lower-cased training resource name under
        // gui/resources.
        _bar[_barIndex++].updateData(unitName, icon, value, max, next, _isUpgrade, " ");
        
        if (_barIndex < 3)
        {
            for (int i = _barIndex; i < 3;++i)
                _bar[i].gameObject.SetActive(false);
        }

    }

    public void updateRightTopByBuilding(UnitModel infoUnit)
    {
    }

    public virtual void updateUnitBot(UnitModel infoUnit)
    {
        // The resource name is upper-cased and parsed as an EResource member name; Enum.Parse
        // throws when no member matches.
        EResource resource = (EResource)System.Enum.Parse(typeof(EResource), infoUnit.UpgradeResource.ToUpper());
        // Upgrade time is given in hours; updateBot converts it to seconds.
        int time = infoUnit.UpgradeTimeH;
        int cost = infoUnit.UpgradeCost;
        int exp = infoUnit.UpgradeExp;

        updateBot(resource, cost, time, exp);
    }






    public void updateSpellData(SpellModel infoSpell, int level, bool researching, bool enoughLabLevel)
    {
        _researching = researching;
        _enoughLabLevel = enoughLabLevel;

        if (_headerText != null)
        {
            // The spell header follows the same optional-header rule as the unit path.
            _headerText.text = infoSpell.Name + " ( Level " + level + " )";
        }

        updateSpellLeftTop(infoSpell);

        updateSpellRightTop(infoSpell, level);

        updateSpellBot(infoSpell);

        string infoText = TextModel.findByNameAndReplaceLbs(infoSpell.InfoTID);
        _description.text = infoText;
    }

    public virtual void updateSpellLeftTop(SpellModel infoSpell)
    {
        // Spells take their icon through getGUISprite rather than the gui_all sheet lookup used
        // for units.
        Sprite sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(infoSpell.IconExportName);
        _image.sprite = sprite;
    }

    public virtual void updateSpellRightTop(SpellModel infoSpell, int level)
    {
        // Reactivate all lines
        for (int i = 0; i < 3; ++i)
            _bar[i].gameObject.SetActive(true);

        _barIndex = 0;

        // _barIndex is still 0 here, so all three bars just re-enabled are hidden again and the
        // spell popup shows no stat bars.
        if (_barIndex < 3)
        {
            for (int i = _barIndex; i < 3; ++i)
                _bar[i].gameObject.SetActive(false);
        }

    }

    public void updateSpellRightTopByBuilding(SpellModel infoSpell)
    {
    }

    public virtual void updateSpellBot(SpellModel infoSpell)
    {
        EResource resource = (EResource)System.Enum.Parse(typeof(EResource), infoSpell.UpgradeResource.ToUpper());
        int time = infoSpell.UpgradeTimeH;
        int cost = infoSpell.UpgradeCost;
        int exp = infoSpell.UpgradeExp;

        updateBot(resource, cost, time, exp);
    }

    public void updateBot(EResource resource, int cost, int time, int exp)
    {
        // Loads the icon by the lower-cased enum name under gui/resources, the same folder the
        // training-cost bar uses.
        Sprite resourceImage = Resources.Load<Sprite>("gui/resources/" + resource.ToString().ToLower());

        _resourceImage.sprite = resourceImage;
        _cost.text = cost.ToString();
        _exp.text = exp.ToString();
        // Red marks an upgrade cost the player cannot currently pay.
        if (!Singleton<Requirements>.Instance.haveEnoughResource(resource, cost))
            _cost.color = Color.red;
        else
            _cost.color = Color.white;

        // Hours become seconds before formatting, e.g. 2 h becomes 7200 s.
        _time.text = TimeUtils.getTimeString((double)(time * 3600), false, 2);

        // The button is greyed while a research runs or the lab level is too low; this only
        // changes its colour.
        if (_researching || !_enoughLabLevel)
            _button.color = Color.gray;
        else
            _button.color = Color.white;
    }

    public void clickInUpgrade()
    {
    }
}
