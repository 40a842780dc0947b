/*
 * Shows the player's level, and the progress within that level, on a radial image. It animates
 * from the last drawn experience to the new total. Experience changes go through changeValues,
 * which restores the last drawn amount and then either starts a repeating updateValue tick or
 * draws at once. changeVarValue turns the total into a level and a fill. Tapping toggles an extra
 * info panel.
 */
using UnityEngine;
using UnityEngine.UI;

using Cocos2D;
using GarnoVik.Loading;

using TMPro;
public class PlayerExpCircleCounter : ResourceCounter
{
    private Image _radialImage;

    private double _lastXPValue;
    private double _lastLevelValue;

    private PlayerExperienceAditionalInfo _aditionalInfo;

    protected override void Awake()
    {
        base.Awake();
        // The base slider has its scale reset and its reference dropped; progress is drawn on the
        // radial "bar" image instead.
        _sliderResourceGUI.transform.localScale = Vector3.one;
        _sliderResourceGUI = null;
        _radialImage = transform.Find("bar").GetComponent<Image>();
        _aditionalInfo = transform.Find("AditionalInfo").GetComponent<PlayerExperienceAditionalInfo>();
        closeAditionalInfo();
    }

    protected override void changeVarValue()
    {
        int currentLevel;
        int remainingXP;
        PowerLevelExperienceModel.getLevelAndRemainingXP((int)_currentAmount, out currentLevel, out remainingXP);


        if (_lastLevelValue != currentLevel)
        {
            _currentResourceText.text = currentLevel.ToString();

            _lastLevelValue = currentLevel;
        }
        _maxAmount = PowerLevelExperienceModel.getMaxXP(currentLevel);

        // The fill is the share of the current level, so 30 of 120 gives 0.25. When the division
        // comes out infinite, the fill is set to 0.
        _tempFloat = remainingXP / _maxAmount;
        if (double.IsPositiveInfinity(_tempFloat) || double.IsNegativeInfinity(_tempFloat))
        {
            _tempFloat = 0;
        }


        if (_radialImage == null)
        {
            _radialImage = transform.Find("bar").GetComponent<Image>();
        }
        _radialImage.fillAmount = (float)_tempFloat;

        _lastXPValue = _currentAmount;

    }

    protected override void changeValues(int currentValue, int maxValue)
    {
        base.changeValues(currentValue, maxValue);

        // Putting back the last drawn total makes the animation start from what is on screen
        // rather than jump to the new value.
        _currentAmount = _lastXPValue;

        int currentLevel;
        int remainingXP;
        PowerLevelExperienceModel.getLevelAndRemainingXP((int)_currentAmount, out currentLevel, out remainingXP);

        _maxAmount = PowerLevelExperienceModel.getMaxXP(currentLevel);

        //Dynamic part!:
        if (_destinyAmount != _currentAmount)
        {
            // The step is applied per 0.05 s tick. Going from 100 to 300 with _timeToUpgrade 1
            // gives 200 × 0.05 = 10 per tick, about 20 ticks.
            _step = (_destinyAmount - _currentAmount) / _timeToUpgrade;
            _step *= 0.05f;
            InvokeRepeating("updateValue", 0.02f, 0.05f);
        }
        else
        {
            //Static part:
            changeVarValue();
        }

        //Animation:
        float anim_Duration_in_sec = 0.2f;
        CCFiniteTimeAction _anim_1 = new CCScaleTo(anim_Duration_in_sec * 0.5f, 1.5f);
        CCFiniteTimeAction _anim_2 = new CCScaleTo(anim_Duration_in_sec * 0.5f, 1.0f);

        CCSequence _lv_anim = new CCSequence(_anim_1, _anim_2);

        // Clearing earlier actions keeps rapid changes from stacking pulses on the level text.
        Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(_currentResourceText.transform);
        Singleton<CCActionManager>.Instance.AddAction(_lv_anim, _currentResourceText.transform, false);
    }

    protected override void OnDestroy()
    {
        if (StartGameFlow.reLoading || GameApplication.quitting)
        {
            return;
        }
        base.OnDestroy();
        // Stops the animation tick so it cannot keep running after this object is gone.
        CancelInvoke("updateValue");
        Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().removeListener(_resource, changeValues);
    }

    public void clickInExp()
    {
        if (_aditionalInfo.isActiveAndEnabled)
        {
            closeAditionalInfo();
        }
        else
        {
            openAditionalInfo();
        }
    }

    public void openAditionalInfo()
    {
        _aditionalInfo.updateData();
        _aditionalInfo.show(false);
    }
    public void closeAditionalInfo()
    {
        _aditionalInfo.hide();
    }
}
