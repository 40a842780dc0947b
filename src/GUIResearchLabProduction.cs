/*
 * Shows the research currently in progress in the lab: its big icon, its name with the target
 * level, the remaining time and the gem price to finish at once. init must run before updateData.
 * updateData stores the time planner, draws the text and starts a one-second repeating refresh
 * that OnDisable stops. Finishing early opens a confirmation dialog whose amount is recomputed
 * from the planner; on accept the gems are spent before the owning dialog is told.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIResearchLabProduction : MonoBehaviour
{
    private GUIResearchLabDialog _researchLabDialog;

    private ICommonModel _elemntResearching;

    private TMPro.TextMeshProUGUI _upgradingText;
    private UnityEngine.UI.Image _graphic;
    private TMPro.TextMeshProUGUI _finishNowCost;
    private TMPro.TextMeshProUGUI _time;
    

    private TimePlanner _timePlanner;
    private TID _tidUpgrading;    
    private string _nameUpgrading;

    private int _invokeId;

    public void init(GUIResearchLabDialog parent, ICommonModel model)
    {
        init(parent);
        _elemntResearching = model;

        Sprite itemSprite = _elemntResearching.getUIBigSprite();
        _graphic.sprite = itemSprite;

        // Name and TID are cached here; updateData later looks the level up by this TID.
        _nameUpgrading = TextModel.findByNameAndReplaceLbs(_elemntResearching.getNameTID());
        _tidUpgrading = _elemntResearching.getTID();
    }

    void init(GUIResearchLabDialog parent)
    {
        _researchLabDialog = parent;
        _upgradingText = transform.Find("UpgradingUnitText").GetComponent<TMPro.TextMeshProUGUI>();
        _time = transform.Find("TimeText").GetComponent<TMPro.TextMeshProUGUI>();
        _graphic = transform.Find("ItemImage").GetComponent<UnityEngine.UI.Image>();
        _finishNowCost = transform.Find("FinishNowButton/Cost").GetComponent<TMPro.TextMeshProUGUI>();
    }
    
    public void updateData(TimePlanner timePlanner)
    {
        _timePlanner = timePlanner;

        // Get level, we add 1 to show the upgrade level not the current level
        int level = Singleton<DataPersistent>.Instance.getMainPlayer().getReserachInfo().getLevel(_tidUpgrading) + 1;
        // Get TextLevel
        string textLevel = TextModel.findByNameAndReplaceLbs(TID.TID_WORD_LEVEL);
        // Set Text
        _upgradingText.text = _nameUpgrading + " " + textLevel + " " + level.ToString();

        // Update time and text
        updateEverySecond();
        // and register the next invoke
        InvokeRepeating("updateEverySecond", 1, 1);
    }

    /// <summary>
    /// Called by name through InvokeRepeating, so renaming it breaks the refresh.
    /// </summary>
    private void updateEverySecond()
    {
        // Update time to finish upgrade
        _time.text = TimeUtils.getFullTimeString(_timePlanner.remainingTotalTimeSec,false);
        // Update cost to finish upgrade now
        _finishNowCost.text = getGems().ToString();
    }

    /// <summary>
    /// Gem price for the planner's remaining seconds, recomputed on every call so it falls as time
    /// passes.
    /// </summary>
    private int getGems()
    {
        return Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().gemsForTime((float)_timePlanner.remainingTotalTimeSec);
    }

    public void clickInFinishNow()
    {
        GUIConfirmationDialogInfo info = new GUIConfirmationDialogInfo();
        info.headerText = TID.TID_FINISH_NOW_HEADER;
        info.mainText = TID.TID_FINISH_NOW_UPGRADE;

        string nameUpgrading = TextModel.findByNameAndReplaceLbs(_elemntResearching.getNameTID());
        info.mainTextParameters.Add(new KeyValuePair<string, string>("<current>", nameUpgrading));
        info.mainTextParameters.Add(new KeyValuePair<string, string>("<numberToUpdate>", getGems().ToString()));
        
        // Both delegates point at getGems, so the open dialog can refresh its text and button
        // amount rather than keep the price computed here.
        info.methodUpdateText = new GUIConfirmationDialog.UpdateButtonAmount(getGems);
        info.buttonAmountMethod = new GUIConfirmationDialog.UpdateButtonAmount(getGems);
        info.updateText = true;
        info.acceptMethod = new GUIConfirmationDialog.AcceptButton(acceptFinishNow);
        GUIManager.Instance.showConfirmationDialog(info);
    }

    private void acceptFinishNow()
    {
        // The price is recomputed at accept time, since time has passed since the dialog opened.
        int gemCost = getGems();

        // The owning dialog is told to finish only when spending succeeds.
        if (GUIManager.Instance.spendGems(gemCost, _researchLabDialog))
        {
            _researchLabDialog.clickInFinishNow(gemCost);
        }
    }

    private void OnDisable()
    {
        // Stops the repeating refresh started in updateData; CancelInvoke without arguments
        // cancels every pending Invoke on this component.
        CancelInvoke();
    }
}
