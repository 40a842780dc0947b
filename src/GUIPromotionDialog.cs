using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pop-up that tells the player it went up to a new league (by its crowns): the league's badge and name.
/// It is one of BothGUIManager's other GUIs, found by its object's name ("PromotionDialog"). OK hides it and
/// raises onPressOk.
/// </summary>
public class GUIPromotionDialog : GUIElement
{
    public delegate void PressOk();
    public event PressOk onPressOk;

    private Image _leagueIcon;
    private TextMeshProUGUI _leagueName;

    protected override void Awake()
    {
        base.Awake();
        _leagueIcon = transform.Find("Dialog/Content/LeagueIcon").GetComponent<Image>();
        _leagueName = transform.Find("Dialog/Content/LeagueName").GetComponent<TextMeshProUGUI>();
        Singleton<BothGUIManager>.Instance.addGUIElement(this);
    }

    public override void show(bool addToPopUpOpen = true)
    {
        base.show(addToPopUpOpen);
        LeaguesModel league = LeaguesModel.getByCrowns(Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getCrowns());
        if (league != null)
        {
            _leagueIcon.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(league.ExportName);
            _leagueName.text = league.Name;
        }
    }

    public void clickInOk()
    {
        hide();
        if (onPressOk != null)
        {
            onPressOk();
        }
    }
}
