/*
 * Warns the player about defensive battles still marked as alerts, once per village load. It lists
 * those replays, shows the crowns lost, and says whether town hall lives were lost or the player
 * was kicked out. It waits for the battle map scene event before deciding whether to show at all.
 * If a league promotion is pending, the promotion dialog is shown first and this dialog only
 * appears after its OK button. checkIfBeenTeleport must run before updateData, because setStatus
 * reads the _lifesRemoved and _beenTeleported fields it sets. Pressing OK moves every alert replay
 * to NotSeen, so the same attacks do not trigger the dialog again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarnoVik.Replay;
using UnityEngine.UI;

public class GUIAlertBattleLog : GUIDialog
{
    public GUIBattleLogElement _battleLogElemntPrefab;
    private UIList _list;
    List<IShortReplayLog> _elementShowing;
    private TMPro.TextMeshProUGUI _crownText;
    private TMPro.TextMeshProUGUI _topText;
    private TMPro.TextMeshProUGUI _botText;
    private TMPro.TextMeshProUGUI _lifesText;

    [SerializeField]
    private int _lifesRemoved;
    private Image _lifesImage;


    [SerializeField]
    private bool _beenTeleported;

    private GameObject _nothing;
    private GameObject _kickOut;
    private GameObject _lifesLost;

	protected override void Awake()
	{
        base.Awake();

        _list = transform.Find("Dialog/Content/ListContainer/Scroll/List").GetComponent<UIList>();
        _crownText = transform.Find("Dialog/Content/Crowns/Text").GetComponent<TMPro.TextMeshProUGUI>();
        _topText = transform.Find("Dialog/Content/TopText").GetComponent<TMPro.TextMeshProUGUI>();
        _botText = transform.Find("Dialog/Content/BotText").GetComponent<TMPro.TextMeshProUGUI>();
        _lifesText = transform.Find("Dialog/Content/LifesLost/LifesText").GetComponent<TMPro.TextMeshProUGUI>();
        _nothing = transform.Find("Dialog/Content/Nothing").gameObject;
        _kickOut = transform.Find("Dialog/Content/KickOut").gameObject;
        _lifesLost = transform.Find("Dialog/Content/LifesLost").gameObject;
        _lifesImage = transform.Find("Dialog/Content/LifesLost/SmallImage").GetComponent<Image>();

        // The handler removes itself after the first village load, so this check runs only once.
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += onBattleMapSceneWasLoaded;
	}

    private void onBattleMapSceneWasLoaded()
    {
        // Loads of other scenes are ignored, and the subscription is kept for a later village
        // load.
        if(Singleton<SceneManager>.Instance.isVillage())
        {
            if(checkIfNewAttacks())
            {
                checkIfBeenTeleport();

                // When a promotion is pending, this dialog stays hidden and subscribes
                // showAfterPromote to the promotion dialog's OK event.
                if(Singleton<DataPersistent>.Instance.getMainPlayer().getLeagues().hasAnyPromoteLeague())
                {
                    GUIPromotionDialog promotionDlgInstance = Singleton<BothGUIManager>.Instance.getOtherGUIByName("PromotionDialog").GetComponent<GUIPromotionDialog>();
                    promotionDlgInstance.onPressOk += showAfterPromote;
                    Singleton<BothGUIManager>.Instance.showOtherGUIByName("PromotionDialog", true);

                    hide(0f);
                }
                else
                {
                    show();
                }
            }
            else
            {
                hide(0f);
            }

            Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= onBattleMapSceneWasLoaded;
        }
    }

    public void showAfterPromote()
    {
        GUIPromotionDialog promotionDlgInstance = Singleton<BothGUIManager>.Instance.getOtherGUIByName("PromotionDialog").GetComponent<GUIPromotionDialog>();
        // Unsubscribing here stops a later OK on the promotion dialog from showing this dialog
        // again.
        promotionDlgInstance.onPressOk -= showAfterPromote;

        show();
    }

    private bool checkIfNewAttacks()
    {
        IList<IShortReplayLog> attacks = null;

        attacks = Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys().getDefenderReplaysLog();
        // Returns true as soon as any defender replay is still in the Alert state. An empty log
        // returns false.
        for(int i = 0; i < attacks.Count; i++)
        {
            if(attacks[i].getState() == ReplayLog.State.Alert)
            {
                return true;
            }
        }

        return false;
    }

    private bool checkIfBeenTeleport()
    {
        ReplaySys replaySys = Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys();
        // Only the first town hall found is read, and its lives are taken as they are now, after
        // the attacks.
        int townHallLifes = Singleton<BattleMap>.Instance.getAllBuidingsByType<TownHall>(TID.TID_BUILDING_TOWN_HALL)[0].getCurrentLifes();
        float percentToRemoveOneLife = BaseModel<GlobalsModel>.FindByName("MIN_PERCENTAGE_FOR_GETTING_ONE_STAR").FloatValue;
        _lifesRemoved = 0;
        foreach(IShortReplayLog log in replaySys.getDefenderReplaysLog())
        {
            // Each alert battle that reached the threshold percentage counts as one lost life.
            if(log.getState() == ReplayLog.State.Alert && log.getBattlePercentage() >= percentToRemoveOneLife)
            {
                _lifesRemoved++;
            }
        }

        _beenTeleported = false;
        if(_lifesRemoved > 0)
        {
            float maxLifes = BaseModel<GlobalsModel>.FindByName("MAX_TOWN_HALL_LIVES").NumberValue;

            // Adding the lost lives back to the current lives gives the count before the attacks.
            // If that sum exceeds MAX_TOWN_HALL_LIVES, it counts as being teleported. For example,
            // with a maximum of 3 and 2 lives removed, current lives of 3 give 5 > 3 (teleported),
            // while current lives of 1 give 3 (not teleported).
            _beenTeleported = townHallLifes + _lifesRemoved > maxLifes;
        }

        // The result is also kept in _beenTeleported, which setStatus reads.
        return _beenTeleported;
    }

    public override void updateData()
    {
        setStatus();
        generateList();
        setCrownValue();
    }

    private void setStatus()
    {
        // Being kicked out takes precedence over lost lives, and lost lives over the neutral
        // message. Each case shows exactly one of the three panels.
        if(_beenTeleported)
        {
            _nothing.gameObject.SetActive(false);
            _lifesLost.gameObject.SetActive(false);
            _kickOut.gameObject.SetActive(true);

            _topText.color = ColorExtensions.lightRed;
            _topText.text = TextModel.findByNameAndReplaceLbs(TID.TID_ALERT_DIALOG_KICKOUT_TOP_TEXT);

            _botText.gameObject.SetActive(true);
            _botText.text = TextModel.findByNameAndReplaceLbs(TID.TID_ALERT_DIALOG_KICKOUT_BOT_TEXT);
            _botText.color = ColorExtensions.lightRed;
        }
        else if(_lifesRemoved > 0)
        {
            _nothing.gameObject.SetActive(false);
            _lifesLost.gameObject.SetActive(true);
            _kickOut.gameObject.SetActive(false);

            _topText.color = ColorExtensions.lightRed;
            _topText.text = TextModel.findByNameAndReplaceLbs(TID.TID_ALERT_DIALOG_LIFES_LOST_TOP_TEXT);

            _botText.gameObject.SetActive(true);
            _botText.text = TextModel.findByNameAndReplaceLbs(TID.TID_ALERT_DIALOG_LIFES_LOST_BOT_TEXT);
            _botText.color = ColorExtensions.lightRed;

            // Shows current over maximum town hall lives, e.g. "1/3", next to the half-destroyed
            // town hall image for the main base level.
            _lifesText.text = Singleton<BattleMap>.Instance.getAllBuidingsByType<TownHall>(TID.TID_BUILDING_TOWN_HALL)[0].getCurrentLifes() + "/" + BaseModel<GlobalsModel>.FindByName("MAX_TOWN_HALL_LIVES").NumberValue;
            _lifesImage.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getBuildingSprite(BaseModel<BuildingModel>.getByTID(TID.TID_BUILDING_TOWN_HALL, Singleton<BuildingManager>.Instance.getMainBaseLevel()).HalfDestroyedImg);
        }
        else
        {
            _nothing.gameObject.SetActive(true);
            _lifesLost.gameObject.SetActive(false);
            _kickOut.gameObject.SetActive(false);

            _topText.color = ColorExtensions.darkYellow;
            _topText.text = TextModel.findByNameAndReplaceLbs(TID.TID_ALERT_BATTLE_LOG_MORE_DETAILS);

            _botText.gameObject.SetActive(false);
        }
    }

    private void generateList()
    {
        _elementShowing = new System.Collections.Generic.List<IShortReplayLog>();

        IList<IShortReplayLog> attacks = null;

        attacks = Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys().getDefenderReplaysLog();
        for(int i = 0; i < attacks.Count; i++)
        {
            if(attacks[i].getState() == ReplayLog.State.Alert)
            {
                // Only Alert replays get a row, and _elementShowing keeps them in the same order
                // as the rows.
                generateElement(_list.transform, attacks[i]);
                _elementShowing.Add(attacks[i]);
            }
        }

        _list.Reposition(false);
        _list.resize(0, 0);
    }

    private void generateElement(Transform parent, IShortReplayLog log)
    {
        GUIBattleLogElement element = GameObject.Instantiate(_battleLogElemntPrefab) as GUIBattleLogElement;
        element.init(null);
        element.updateData(log);
        element.transform.SetParent(parent);
        element.transform.localScale = Vector3.one;

        // These rows are read-only: init gets no dialog and the button is disabled.
        element.GetComponent<UIButton>().interactable = false;
    }

    public void setCrownValue()
    {
        int crowns = Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys().getCrownsLostInDefenderBattles();
        _crownText.text = crowns.ToString();

        // Vector4 converts implicitly to Color, giving the light red (255, 156, 156) as 0..1
        // channel values.
        _crownText.color = new Vector4(255/255f, 156/255f, 156/255f, 255/255f);
    }

    public void clickInOk()
    {
        // Every Alert replay becomes NotSeen, so checkIfNewAttacks returns false on the next
        // village load.
        Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys().setAllReplaysState(ReplayLog.State.Alert, ReplayLog.State.NotSeen);
        hide();
    }
}
