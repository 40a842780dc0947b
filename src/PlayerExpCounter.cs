/*
 * Player header that shows the level, the experience within that level, the honor badge and title,
 * the player name, and the clan tag and flag. Experience changes animate in the same way as the
 * circle counter. Name, honor and clan data refresh on each battle map scene load and on each clan
 * info change. Clan listeners are attached at once when a main player exists, or after the next
 * battle map load otherwise. Tapping toggles the additional info panel, which is given this
 * counter so it can close itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Cocos2D;
using GarnoVik.Loading;

using TMPro;
public class PlayerExpCounter : ResourceCounter
{
    private Image _levelImage;
    private PlayerExperienceAditionalInfo _aditionalInfo;
    private TextMeshProUGUI _levelText;
    private TextMeshProUGUI _playerName;
    private TextMeshProUGUI _title;
    private TextMeshProUGUI _clanName;
    private GameObject _clanIcon;
    private Image _clanHonor;
    private Image _clanBg;
    private Image _clanSymbol;

    private int _lastLevelValue;
    private double _lastXPValue;

    protected override void Awake()
    {
        base.Awake();
        _levelText = transform.Find("Level").GetComponent<TextMeshProUGUI>();
        _levelImage = transform.Find("Symbol").GetComponent<Image>();
        _aditionalInfo = transform.Find("AditionalInfo").GetComponent<PlayerExperienceAditionalInfo>();
        // init hands the panel its text fields and this counter; the panel's updateData and its
        // input check rely on both.
        _aditionalInfo.init(this);
        closeAditionalInfo();

        _playerName = transform.Find("PlayerName").GetComponent<TextMeshProUGUI>();
        _title = transform.Find("Title").GetComponent<TextMeshProUGUI>();
        _clanName = transform.Find("ClanName").GetComponent<TextMeshProUGUI>();
        _clanIcon = transform.Find("ClanIcon").gameObject;
        _clanHonor = transform.Find("ClanIcon/ClanHonor").GetComponent<Image>();
        _clanBg = transform.Find("ClanIcon/BgFlag").GetComponent<Image>();
        _clanSymbol = transform.Find("ClanIcon/Symbol").GetComponent<Image>();

        // Remove before add keeps a single subscription of this handler.
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= updateData;
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += updateData;

        if (Singleton<DataPersistent>.Instance.getMainPlayer() == null)
        {
            // This subscription is not removed after it fires. Since addListenersToclan itself
            // removes before adding, repeated scene loads still leave one clan handler.
            Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += addListenersToclan;
        }
        else
        {
            addListenersToclan();
        }
    }

    public void addListenersToclan()
    {
        Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().OnClanInfoChangeEvent -= updateClanInfo;
        Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().OnClanInfoChangeEvent += updateClanInfo;
    }

    public void updateClanInfo(ClanInfo clanInfo)
    {
        updateData();
    }

    public void updateData()
    {
        setLeagueAndTitle();
        setPlayerName();
        setClan();
    }

    public void setLeagueAndTitle()
    {
        // The league badge and title are only refreshed in the village scene.
        if (Singleton<SceneManager>.Instance.isVillage())
        {
            setLeagueAndTitleDebug();
        }
    }


    public void setLeagueAndTitleDebug(int debugHonor = 0)
    {
        int honor = Singleton<DataPersistent>.Instance.getMainPlayer().getHonor().getPoints();
        // A nonzero debugHonor replaces the player's honor, so passing 500 previews the badge and
        // title for 500 points.
        honor = debugHonor != 0 ? debugHonor : honor;

        HonorModel honorModel = HonorModel.getHonorModel(honor);


        _levelImage.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(honorModel.LevelBadgeExportName);
        _levelImage.SetNativeSize();
        // The sprite is drawn at twice its native pixel size, and the clan images below are
        // doubled the same way.
        _levelImage.rectTransform.sizeDelta *= 2;

        if (!string.IsNullOrEmpty(honorModel.TitleText))
        {
            _title.text = TextModel.findByNameAndReplaceLbs(honorModel.TitleText);
            // Model colors are 0–255 channels scaled to 0–1, so 255, 128, 0 gives (1, 0.502, 0).
            _title.color = new Color(honorModel.RedColor / 255f
                                    , honorModel.GreenColor / 255f
                                    , honorModel.BlueColor / 255f);
        }
        else
        {
            _title.text = string.Empty;
        }
    }

    public void setPlayerName()
    {
        _playerName.text = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerName();
    }

    public void setClan()
    {
        ClanSys clanSys = Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys();

        // Without a clan, both the name and the icon are hidden and their contents are left as
        // they were.
        if (!clanSys.hasClan())
        {
            _clanName.gameObject.SetActive(false);
            _clanIcon.gameObject.SetActive(false);
        }
        else
        {
            _clanName.gameObject.SetActive(true);
            string textStyle = "<color=#B77AC9FF>"; // 183,122,201
            // The clan tag replaces "<current>" in the localized tag text, and the result is
            // wrapped in a TMP rich-text color tag.
            KeyValuePair<string, string> kvpTag = new KeyValuePair<string, string>("<current>", clanSys.getClanInfo().tag);
            textStyle += TextModel.findByNameAndReplaceLbs(TID.TID_TAG_TEXT, kvpTag);
            textStyle += "</color>";

            _clanName.text = textStyle;


            _clanIcon.gameObject.SetActive(true);
            ClanHonorModel model = ClanHonorModel.getHonorModel(clanSys.getClanInfo().honor);

            // A clan honor with no matching model hides the badge.
            if (model != null)
            {
                _clanHonor.gameObject.SetActive(true);

                _clanHonor.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(model.LevelBadgeExportName);
                _clanHonor.SetNativeSize();
                _clanHonor.rectTransform.sizeDelta *= 2;
                // The badge is shifted up or down by the model's OffsetY.
                _clanHonor.transform.localPosition = Vector3.up * model.OffsetY;
            }
            else
            {
                _clanHonor.gameObject.SetActive(false);
            }


            _clanBg.color = ClanFlagModel.getColor(clanSys.getClanInfo().iconBannerColor);
            _clanBg.SetNativeSize();
            _clanBg.rectTransform.sizeDelta *= 2;

            _clanSymbol.sprite = ClanFlagModel.getIconUI(clanSys.getClanInfo().iconSymbol);
            _clanSymbol.color = ClanFlagModel.getColor(clanSys.getClanInfo().iconSymbolColor);
            _clanSymbol.SetNativeSize();
            _clanSymbol.rectTransform.sizeDelta *= 2;
        }
    }

    protected override void changeVarValue()
    {


        int currentLevel;
        int remainingXP;
        PowerLevelExperienceModel.getLevelAndRemainingXP((int)_currentAmount, out currentLevel, out remainingXP);

        // The level text, max and max text are only rewritten here when the level changes;
        // changeValues sets them directly on every update.
        if (_lastLevelValue != currentLevel)
        {
            _levelText.text = currentLevel.ToString();

            _lastLevelValue = currentLevel;

            _maxAmount = PowerLevelExperienceModel.getMaxXP(currentLevel);
            if(_maxResourceText != null)
            {
                _maxResourceText.text = _textBeforeMax + _maxAmount.ToString("0.");
            }
        }

        // For example, 30 of 120 gives a fill of 0.25, and an infinite result is set to 0.
        _tempFloat = remainingXP / _maxAmount;
        if (double.IsPositiveInfinity(_tempFloat) || double.IsNegativeInfinity(_tempFloat))
        {
            _tempFloat = 0;
        }

        if (_sliderResourceGUI != null)
        {
            _sliderResourceGUI.fillAmount = (float)_tempFloat;
        }
        // The current text shows the experience within the level, not the total.
        _currentResourceText.text = remainingXP.ToString("0.");

        _lastXPValue = _currentAmount;

    }

    protected override void changeValues(int currentValue, int maxValue)
    {
        base.changeValues(currentValue, maxValue);

        // This goes back to the last drawn total so the animated climb starts from what is shown.
        _currentAmount = _lastXPValue;

        int currentLevel;
        int remainingXP;
        PowerLevelExperienceModel.getLevelAndRemainingXP((int)_currentAmount, out currentLevel, out remainingXP);


        // The level text and max text are set straight from the last drawn total, before any
        // animation runs.
        _maxAmount = PowerLevelExperienceModel.getMaxXP(currentLevel);

        _levelText.text = currentLevel.ToString();
        if(_maxResourceText != null)
        {
            _maxResourceText.text = _textBeforeMax + _maxAmount.ToString("0.");
        }

        //Dynamic part!:
        if (_destinyAmount != _currentAmount)
        {
            // For example, going from 100 to 300 with _timeToUpgrade 1 moves 10 per 0.05 s tick.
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

        // Earlier pulses are cleared, so each change gives one 0.1 s grow to 1.5 followed by one
        // 0.1 s shrink back to 1.
        Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(_levelText.transform);
        Singleton<CCActionManager>.Instance.AddAction(_lv_anim, _levelText.transform, false);
    }

    protected override void OnDestroy()
    {
        if (StartGameFlow.reLoading || GameApplication.quitting)
        {
            return;
        }
        base.OnDestroy();
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= updateData;
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= addListenersToclan;
        // The clan unsubscription needs a loaded main player, while the scene handlers are removed
        // regardless.
        if (Singleton<DataPersistent>.Instance.getMainPlayer() != null)
        {
            Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().OnClanInfoChangeEvent -= updateClanInfo;
        }
    }

    public void clickInExp()
    {
        // The panel's current active state decides the direction, so the same tap opens and closes
        // it.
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
