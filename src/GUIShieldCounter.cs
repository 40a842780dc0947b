/*
 * Shows the main player's remaining shield time as a countdown, or a no-shield text once it runs
 * out. Each shield time change from the loaded main player replaces the current time planner with
 * a new one that ticks onTimeChanged. That planner is unregistered when the time reaches zero or
 * the object is destroyed.
 */
using UnityEngine;


using Cocos2D;
using GarnoVik.Loading;

using TMPro;
//GUIShieldCounter
public class GUIShieldCounter : MonoBehaviour
{
    private TextMeshProUGUI _text;

    private TimePlanner timePlanner;

    private void Awake()
    {
        _text = GetComponentInChildren<TextMeshProUGUI>();
        Singleton<DataPersistent>.Instance.OnPlayerWasLoaded += handlePlayerLoaded;
    }

    private void handlePlayerLoaded(Player p, bool isMainPlayer)
    {
        if (isMainPlayer) {
            handleOnShieldTimeChanged(p.getPlayerInfo().getShieldCT());
            p.getPlayerInfo().OnShieldTimeChanged -= handleOnShieldTimeChanged;
            p.getPlayerInfo().OnShieldTimeChanged += handleOnShieldTimeChanged;
        }
    }

    private void handleOnShieldTimeChanged(double cTime)
    {
        double remain = SingletonEntity<GlobalTimePlanner>.Instance.remainingTimeSec(cTime);
        // Dropping the old planner first leaves a single countdown running when the shield time
        // changes.
        if (timePlanner != null)
        {
            SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(timePlanner.id);
            timePlanner = null;
        }
        // A planner is only created for a shield still in the future; an expired one goes straight
        // to the no-shield text.
        if (remain > 0)
        {
            timePlanner = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanner(GetHashCode(), remain, cTime, null, 1f);
            timePlanner.onTimeChanged = onTimeChanged;
        }
        // Called once directly so the text updates without waiting for the first tick.
        onTimeChanged(remain);
    }

    private void onTimeChanged(double remaining)
    {
        if (remaining > 0)
        {
            _text.text = TimeUtils.getTimeString(remaining, false, 2);
        }
        else
        {
            _text.text = TextModel.findByNameAndReplaceLbs(TID.TID_NO_SHIELD_TEXT);

            if (timePlanner != null)
            {
                SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(timePlanner.id);
                timePlanner = null;
            }
        }
    }

    private void OnDestroy()
    {
        // During a reload or quit, the unsubscription and planner cleanup are skipped.
        if (StartGameFlow.reLoading || GameApplication.quitting)
        {
            return;
        }
        Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().OnShieldTimeChanged -= handleOnShieldTimeChanged;
        Singleton<DataPersistent>.Instance.OnPlayerWasLoaded -= handlePlayerLoaded;
        if (timePlanner != null)
        {
            SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(timePlanner.id);
            timePlanner = null;
        }
    }
}
