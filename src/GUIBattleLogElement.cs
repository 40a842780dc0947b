using System.Collections.Generic;
using UnityEngine;
using TMPro;
using GarnoVik.Replay;

/// <summary>
/// One line of a battle log: attacker and defender, how long ago the battle ended, the destruction,
/// the stars, the gold and food stolen and the crowns the defender lost. In the battle log a click on the line
/// watches its replay (GUIBattleLogDialog.watchReplay).
/// </summary>
public class GUIBattleLogElement : MonoBehaviour
{
    private TextMeshProUGUI _attacker;
    private TextMeshProUGUI _defender;
    private TextMeshProUGUI _time;
    private TextMeshProUGUI _destruction;
    private TextMeshProUGUI _stars;
    private TextMeshProUGUI _gold;
    private TextMeshProUGUI _food;
    private TextMeshProUGUI _crowns;
    private GUIBattleLogDialog _dialog;
    private IShortReplayLog _log;

    /// <summary>dialog: the battle log that shows the line, or null (the alert dialog); the line looks the same in both.</summary>
    public void init(GUIBattleLogDialog dialog)
    {
        _attacker = transform.Find("Attacker").GetComponent<TextMeshProUGUI>();
        _defender = transform.Find("Defender").GetComponent<TextMeshProUGUI>();
        _time = transform.Find("Time").GetComponent<TextMeshProUGUI>();
        _destruction = transform.Find("Destruction").GetComponent<TextMeshProUGUI>();
        _stars = transform.Find("Stars").GetComponent<TextMeshProUGUI>();
        _gold = transform.Find("Gold").GetComponent<TextMeshProUGUI>();
        _food = transform.Find("Food").GetComponent<TextMeshProUGUI>();
        _crowns = transform.Find("Crowns").GetComponent<TextMeshProUGUI>();
        _dialog = dialog;
        if (dialog != null)
            GetComponent<UIButton>().onClick.AddListener(clickInReplay);
    }

    public void clickInReplay()
    {
        if (_dialog != null && _log is ReplayLog)
            _dialog.watchReplay((ReplayLog)_log);
    }

    public void updateData(IShortReplayLog log)
    {
        _log = log;
        _attacker.text = log.getAttackerName();
        _defender.text = log.getDefenderName();

        double ago = SingletonEntity<GlobalTimePlanner>.Instance.nowSec() - log.getBattleCompleteTime();
        _time.text = TextModel.findByNameAndReplaceLbs(TID.TID_BATTLE_LOG_TIME_AGO,
            new KeyValuePair<string, string>("<current>", TimeUtils.getTimeString(ago)));

        _destruction.text = Mathf.RoundToInt(log.getBattlePercentage()) + "%";
        _stars.text = log.getStars().ToString();
        _gold.text = log.getResourceStolen(EResource.GOLD).ToString();
        _food.text = log.getResourceStolen(EResource.FOOD).ToString();
        _crowns.text = (-log.getCrownsLost()).ToString();
    }
}
