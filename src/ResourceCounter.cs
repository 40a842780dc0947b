using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A counter of one of the main player's resources on the screen: child "Slider" (an Image filled
/// by current/max), child "CurrentText" and, if present, child "MaxText" (_textBeforeMax + max).
/// A change of the resource runs the shown value towards the new one over _timeToUpgrade seconds,
/// in steps every 0.05 s (updateValue).
/// </summary>
public class ResourceCounter : MonoBehaviour
{
    public EResource _resource;
    public float _timeToUpgrade = 0.5f;
    public string _textBeforeMax = "";

    protected Image _sliderResourceGUI;
    protected TextMeshProUGUI _currentResourceText;
    protected TextMeshProUGUI _maxResourceText;

    protected double _currentAmount;
    protected double _destinyAmount;
    protected double _maxAmount;
    protected double _step;
    protected double _tempFloat;

    private ResourceManager _listening;

    protected virtual void Awake()
    {
        _sliderResourceGUI = transform.Find("Slider").GetComponent<Image>();
        _currentResourceText = transform.Find("CurrentText").GetComponent<TextMeshProUGUI>();
        Transform max = transform.Find("MaxText");
        _maxResourceText = max != null ? max.GetComponent<TextMeshProUGUI>() : null;
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += sceneloaded;
        Singleton<DataPersistent>.Instance.OnPlayerWasLoaded += onPlayerLoaded;
        Player player = Singleton<DataPersistent>.Instance.getMainPlayer();
        if (player != null)
            onPlayerLoaded(player, true);
    }

    private void onPlayerLoaded(Player player, bool mainPlayer)
    {
        if (!mainPlayer)
            return;
        if (_listening != null)
            _listening.removeListener(_resource, changeValues);
        _listening = player.getResourceM();
        _listening.addListener(_resource, changeValues);
    }

    protected virtual void OnDestroy()
    {
        if (GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting)
            return;
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= sceneloaded;
        Singleton<DataPersistent>.Instance.OnPlayerWasLoaded -= onPlayerLoaded;
        if (_listening != null)
            _listening.removeListener(_resource, changeValues);
    }

    /// <summary>A map scene has loaded: the counter shows the main player's value at once.</summary>
    protected virtual void sceneloaded()
    {
        Player player = Singleton<DataPersistent>.Instance.getMainPlayer();
        if (player == null)
            return;
        CancelInvoke("updateValue");
        _currentAmount = _destinyAmount = player.getResourceM().getCurrentValue(_resource);
        _maxAmount = player.getResourceM().getMaxValue(_resource);
        changeVarValue();
    }

    /// <summary>The resource changed: the shown value runs towards currentValue.</summary>
    protected virtual void changeValues(int currentValue, int maxValue)
    {
        _destinyAmount = currentValue;
        _maxAmount = maxValue;
        if (_destinyAmount != _currentAmount && _timeToUpgrade > 0f)
        {
            _step = (_destinyAmount - _currentAmount) / _timeToUpgrade * 0.05f;
            if (!IsInvoking("updateValue"))
                InvokeRepeating("updateValue", 0.02f, 0.05f);
        }
        else
        {
            _currentAmount = _destinyAmount;
            changeVarValue();
        }
    }

    /// <summary>One step of the run; the last one lands exactly on the new value.</summary>
    protected void updateValue()
    {
        _currentAmount += _step;
        if (_step == 0 || (_step > 0 && _currentAmount >= _destinyAmount) || (_step < 0 && _currentAmount <= _destinyAmount))
        {
            _currentAmount = _destinyAmount;
            CancelInvoke("updateValue");
        }
        changeVarValue();
    }

    /// <summary>Draws the shown value.</summary>
    protected virtual void changeVarValue()
    {
        _currentResourceText.text = ((int)_currentAmount).ToString();
        if (_maxResourceText != null)
            _maxResourceText.text = _textBeforeMax + ((int)_maxAmount).ToString();
        _tempFloat = _maxAmount > 0 ? _currentAmount / _maxAmount : 0;
        if (_sliderResourceGUI != null)
            _sliderResourceGUI.fillAmount = Mathf.Clamp01((float)_tempFloat);
    }
}
