/*
 * Fills one row of the achievement list from an AchievementInfo and passes its claim button on to
 * the owning dialog. init must run before update, because update writes to the child widgets that
 * init looks up. The dialog calls init in its Awake and calls update from its scroll callback, so
 * one element shows different achievements over time, and _data always holds the latest one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GUIAchievementElement : MonoBehaviour
{
    private Image _image;
    private TMPro.TextMeshProUGUI _tittleText;
    private TMPro.TextMeshProUGUI _descriptionText;
    private GameObject _bar;
    private Image _barImage;
    private TMPro.TextMeshProUGUI _barAmount;
    private GameObject _claimButton;
    private TMPro.TextMeshProUGUI _rewardPointText;
    private TMPro.TextMeshProUGUI _rewardGemsText;

    private GUIAchievementDialog _achievement;
    private AchievementInfo _data;

    public void init(GUIAchievementDialog parent)
    {
        _achievement = parent;

        _image = transform.Find("Image").GetComponent<Image>();
        _tittleText = transform.Find("TittleText").GetComponent<TMPro.TextMeshProUGUI>();
        _descriptionText = transform.Find("DescriptionText").GetComponent<TMPro.TextMeshProUGUI>();
        _bar = transform.Find("ProgressBar").gameObject;
        _barImage = transform.Find("ProgressBar/Bar").GetComponent<Image>();
        _barAmount = transform.Find("ProgressBar/AmountText").GetComponent<TMPro.TextMeshProUGUI>();
        _claimButton = transform.Find("ClaimButton").gameObject;
        _rewardPointText = transform.Find("Rewards/PointRewardText").GetComponent<TMPro.TextMeshProUGUI>();
        _rewardGemsText = transform.Find("Rewards/GemRewardText").GetComponent<TMPro.TextMeshProUGUI>();
    }

    public void update(AchievementInfo data)
    {
        _data = data;

        string spriteName = "FullAtlas/" + _data.model.IconExportName;
        Sprite sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(_data.model.IconSWF, spriteName);
        _image.sprite = sprite;

        _tittleText.text = TextModel.findByNameAndReplaceLbs(_data.model.TitleTID);

        // The description has two placeholders: <count> is filled from getTargetCount and <target>
        // from the model's ActionTarget.
        KeyValuePair<string, string> cnt = new KeyValuePair<string, string>("<count>", _data.getTargetCount().ToString());
        KeyValuePair<string, string> target = new KeyValuePair<string, string>("<target>", _data.model.ActionTarget.ToString());

        _descriptionText.text = TextModel.findByNameAndReplaceLbs(_data.model.TaskDetailsTID, new KeyValuePair<string, string>[] { cnt, target });
    
        // Finished achievements swap the progress bar for the claim button, and unfinished ones do
        // the reverse. activeSelf is checked first so that SetActive is only called when the state
        // really changes.
        if(_data.isFinish()){
            if(_bar.activeSelf)
            {
                _bar.SetActive(false);
            }

            if(!_claimButton.activeSelf)
            {
                _claimButton.SetActive(true);
            }

        }
        else
        {
            if(!_bar.activeSelf)
            {
                _bar.SetActive(true);
            }

            if(_claimButton.activeSelf)
            {
                _claimButton.SetActive(false);
            }

            // With currentStatus 3 and a target count of 10, this shows "3/10" and fills the bar
            // to 0.3. Both float casts are needed, or integer division would give 0.
            _barAmount.text = data.currentStatus + "/" + _data.getTargetCount();
            _barImage.fillAmount = (float)data.currentStatus / (float)_data.getTargetCount();
        }

        _rewardPointText.text = _data.model.AchievementPoints.ToString();
        _rewardGemsText.text = _data.model.GemsReward.ToString();
    }

    public void clickInClaim()
    {
        // Passes the achievement last given to update, so the row claims whatever it currently
        // shows.
        _achievement.claim(_data);
    }
}
