/*
 * Drives one entry in the research lab list by binding its child widgets to a research model and
 * redrawing them from the player's current research level. The public init must run first: it
 * finds the widgets, stores the model and sets the icon and object name. updateData then re-reads
 * the level and swaps in the model for that level when it differs. It gathers costs and limits and
 * hands them to updateGUI, which picks one of three layouts: fully researched, lab level too low,
 * or costs shown. A click forwards the current model to the owning dialog.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIResearchLabDialogElemnt : MonoBehaviour
{

    GUIResearchLabDialog _researchDialog;
    /// <summary>
    /// Model for the item at the level last seen; updateData replaces it when the player's research
    /// level changes, so it can differ from the one given to init.
    /// </summary>
    ICommonModel _model;
    
    UnityEngine.UI.Image _background;
    UnityEngine.UI.Image _graphic;
    TMPro.TextMeshProUGUI _levelReq;
    GameObject _maxLevel;

    UnityEngine.UI.Image _resourceImage;
    TMPro.TextMeshProUGUI _cost;

    UnityEngine.UI.Image _resourceImage2;
    TMPro.TextMeshProUGUI _cost2;

    TMPro.TextMeshProUGUI _level;

    UnityEngine.UI.Image _downImage;
    
    /// <summary>
    /// Looks up child widgets by fixed hierarchy paths; a renamed or missing child makes Find
    /// return null and the chained GetComponent throw.
    /// </summary>
    void init(GUIResearchLabDialog parent)
    {
        _researchDialog = parent;
        _background = GetComponent<UnityEngine.UI.Image>();
        _graphic = transform.Find("Graphic").GetComponent<UnityEngine.UI.Image>();
        _levelReq = transform.Find("LevelReq").GetComponent<TMPro.TextMeshProUGUI>();
        _cost = transform.Find("Cost/Cost/Text").GetComponent<TMPro.TextMeshProUGUI>();
        _resourceImage = transform.Find("Cost/Cost/Symbol").GetComponent<UnityEngine.UI.Image>();
        _cost2 = transform.Find("Cost/Cost2/Text").GetComponent<TMPro.TextMeshProUGUI>();
        _resourceImage2 = transform.Find("Cost/Cost2/Symbol").GetComponent<UnityEngine.UI.Image>();
        _downImage = transform.Find("downImage").GetComponent<UnityEngine.UI.Image>();
        _level = transform.Find("Level").GetComponent<TMPro.TextMeshProUGUI>();
        _maxLevel = transform.Find("MaxLevel").gameObject;
    }

    public void init(GUIResearchLabDialog parent, ICommonModel data)
    {
        init(parent);
        _model = data;
        // Must follow the assignment to _model, since init() reads the model to set the sprite and
        // the object name.
        init();
    }

    void init()
    {
        _graphic.sprite = _model.getUISprite();
        gameObject.name = _model.getName();
    }    

    public void updateData(ResearchLab researchLab, bool researchingAny, TID tidResearching)
    {
        // Level the main player has reached for this TID; it is compared with the cached model's
        // own level to decide whether to reload.
        int ResearchLevel = Singleton<DataPersistent>.Instance.getMainPlayer().getReserachInfo().getLevel(_model.getTID());
        // Create new model if level is different
        if (ResearchLevel != _model.getLevel())
        {
            // The TID kind picks the table to reload from; anything that is neither a unit nor a
            // spell falls back to the misc researches table.
            if (_model.getTID().isUnitTid())
            {
                _model = BaseModel<UnitModel>.getByTID(_model.getTID(), ResearchLevel);
            }
            else if(_model.getTID().isSpellTid())
            {
                _model = BaseModel<SpellModel>.getByTID(_model.getTID(), ResearchLevel);
            }
            else
            {
                _model = BaseModel<ResearchesMiscModel>.getByTID(_model.getTID(), ResearchLevel);
            }
        }
        // Get values for updating GUI
        EResource resource = _model.getResourceCost();
        int cost=_model.getUpgradeCost();
        int cost2=_model.getUpgradeCost2();
        // SIZE marks no second resource; when cost2 is 0 or less updateGUI hides the second cost,
        // so this value is never drawn.
        EResource resource2 = EResource.SIZE;
        if (cost2 > 0)
        {
            resource2 = _model.getResourceCost2();
        }
        int maxLevel = _model.getLastLevel().getLevel();
        // Fully researched once the player's level reaches the last level, e.g. last level 5 and
        // research level 5 gives true.
        bool bMaxLevel = (maxLevel <= ResearchLevel);
        int levelLab = Mathf.Min(maxLevel,ResearchLevel);
        // Lab building level needed, read from the model entry for the current research level;
        // updateGUI compares it with the lab's own building level.
        int labLevelReq = _model.getCMLevel(ResearchLevel).getResearchLevelReq();

        // Only the element whose TID matches the one in progress counts as researching.
        bool researching = tidResearching == _model.getTID();
        // Update GUI
        updateGUI(researchLab, researchingAny,ResearchLevel, resource, cost, resource2, cost2, labLevelReq, bMaxLevel,researching);
    }

    void updateGUI(ResearchLab researchLab, bool researchingAny,int level, EResource resource, int cost, EResource resource2, int cost2, int labLevel, bool maxLevel, bool isResearching)
    {
        KeyValuePair<string, string> normal_param2 = new KeyValuePair<string,string>("<level>", level.ToString());
		_level.text = TextModel.findByNameAndReplaceLbs(TID.TID_UNIT_LEVEL_GUI, normal_param2);
        
        if (isResearching)
            // Researching
            _background.color = Color.white;
        else if (researchingAny || maxLevel)
            // Unit is not selected and we are researching, someone else, cant select
            _background.color = Color.gray;
        else
            // Unit is not selected, cant anything
            _background.color = Color.white;

        // The max-level and lab-level branches both return early, so the cost widgets they hide
        // are re-shown only by the final block.
        if (maxLevel)
        {
            // Last level already researched
            _background.color = Color.gray;
            _levelReq.gameObject.SetActive(false);
            _resourceImage.gameObject.SetActive(false);
            _cost.gameObject.SetActive(false);
            _resourceImage2.gameObject.SetActive(false);
            _cost2.gameObject.SetActive(false);
            _maxLevel.gameObject.SetActive(true);
            _downImage.gameObject.SetActive(false);
            // Vector4 converts to Color, so this sets every channel, alpha included, to 0.6 to dim
            // the icon.
            _graphic.color = Vector4.one * 0.6F;
            return;
        }

        // Lab too low: e.g. lab level 3 against a requirement of 4 shows the requirement text with
        // 4 filled in and hides both costs.
        if (researchLab.buildingModel.Level < labLevel)
        {
            KeyValuePair<string,string> normal_param = new KeyValuePair<string,string>("<level>", labLevel.ToString());
		    _levelReq.text = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_RESEARCH_LAB_CANNOT_RESEARCH_NO_LEVEL, normal_param);
            _background.color = Color.gray;
            _levelReq.gameObject.SetActive(true);
            _resourceImage.gameObject.SetActive(false);
            _cost.gameObject.SetActive(false);
            _resourceImage2.gameObject.SetActive(false);
            _cost2.gameObject.SetActive(false);
            _maxLevel.gameObject.SetActive(false);
            _downImage.gameObject.SetActive(false);
            _graphic.color = Vector4.one * 0.6F;
            return;
        }

        Sprite resourceImage = ResourceModel.getResourceIcon(resource);
        _resourceImage.sprite = resourceImage;
        _cost.text = cost.ToString();

        // Red marks a cost the player cannot currently pay; it is re-checked on every update.
        if (!Singleton<Requirements>.Instance.haveEnoughResource(resource, cost))
            _cost.color = Color.red;
        else
            _cost.color = Color.white;

        if (cost2 > 0)
        {
            _cost2.gameObject.SetActive(true);
            _resourceImage2.gameObject.SetActive(true);
            resourceImage = ResourceModel.getResourceIcon(resource2);
            _resourceImage2.sprite = resourceImage;
            _cost2.text = cost2.ToString();
            if (!Singleton<Requirements>.Instance.haveEnoughResource(resource2, cost2))
                _cost2.color = Color.red;
            else
                _cost2.color = Color.white;
        }
        else
        {
            _cost2.gameObject.SetActive(false);
            _resourceImage2.gameObject.SetActive(false);
        }

        // Reached only when neither early return applied: restores the normal layout and the
        // full-brightness icon.
        _levelReq.gameObject.SetActive(false);
        _resourceImage.gameObject.SetActive(true);
        _cost.gameObject.SetActive(true);
        _maxLevel.gameObject.SetActive(false);
        _downImage.gameObject.SetActive(true);
        _graphic.color = Vector4.one;
    }


    public void clickInElement()
    {
        // Passes the model as left by the latest updateData, which may be a different level than
        // the one given to init.
        _researchDialog.clickInElement(_model);
    }
}
