/*
 * Shows the player's achievement points and a scrolling list of achievements, with finished ones
 * first, and pays out a reward when one is claimed. updateData reads the main player's achievement
 * system, writes the points total, then rebuilds _listAchievements and tells the infinite scroll
 * how many rows it has. The scroll then calls updateScroll with each row's index into that list.
 * Claiming grants the rewards, removes the achievement and calls updateData again, which refreshes
 * both the total and the list.
 */
using System;
using System.Collections.Generic;
using PelriTor.Framework.TriggerSys;
using UnityEngine;

public class GUIAchievementDialog : GUIDialog
{
    private TMPro.TextMeshProUGUI _achievementAmount;
    private List<AchievementInfo> _listAchievements;
    private UIInfiniteScroll _scroll;
    private AchievementSys _achievementSys;

	protected override void Awake()
	{
        base.Awake();

        _achievementAmount = transform.Find("Dialog/Content/Top/Bar/Text").GetComponent<TMPro.TextMeshProUGUI>();
        _scroll = transform.Find("Dialog/Content/Bot/Scroll").GetComponent<UIInfiniteScroll>();

        // Runs once. updateScroll later fills these same children by index, and each one needs
        // this dialog so its claim button can call claim.
        initElements();
	}

	private void initElements()
	{
        for(int i = 0;i < _scroll.content.childCount;i++)
        {
            _scroll.content.GetChild(i).GetComponent<GUIAchievementElement>().init(this);
        }
	}

    public override void updateData()
    {
        _achievementSys = Singleton<DataPersistent>.Instance.getMainPlayer().getAchievementSys();

        updateAchievement();
        updateContaintList();
    }

    private void updateAchievement()
    {
        int achievements = _achievementSys.getAchievementsPoints();

        _achievementAmount.text = achievements.ToString();
    }

    public void updateContaintList()
    {
        Dictionary<TAction, List<AchievementInfo>> stats = _achievementSys.getAllAchivementsInProgress();

        List<AchievementInfo> finishAchievement = new List<AchievementInfo>();
        List<AchievementInfo> inProgressAchievement = new List<AchievementInfo>();

        foreach(KeyValuePair<TAction, List<AchievementInfo>> elem in stats)
        {
            // Each action's list is walked from its end, but the sorts below set the final order.
            // List.Sort is not stable, so achievements of equal priority may appear in any order.
            for(int i = elem.Value.Count-1;i >= 0;i--)
            {
                if(elem.Value[i].isFinish()){
                    finishAchievement.Add(elem.Value[i]);
                }
                else{
                    inProgressAchievement.Add(elem.Value[i]);
                }
            }
        }

        finishAchievement.Sort(sortAchievementByPriority);

        inProgressAchievement.Sort(sortAchievementByPriority);

        // Finished achievements go before those still in progress, so claimable rows sit at the
        // top. Inside each group, higher priority comes first.
        _listAchievements = new List<AchievementInfo>();
        _listAchievements.AddRange(finishAchievement);
        _listAchievements.AddRange(inProgressAchievement);

        int size = _listAchievements.Count;

        _scroll.SetNumElements(size);
        _scroll.moveTop();
    }

    /// <summary>
    /// Sorts by descending priority: priority 5 against 2 returns -1, which puts 5 first, and equal
    /// priorities return 0.
    /// </summary>
    private int sortAchievementByPriority(AchievementInfo ach1, AchievementInfo ach2)
    {
        if (ach1.model.Priority > ach2.model.Priority)
        {
            return -1;
        }

        if (ach1.model.Priority < ach2.model.Priority)
        {
            return 1;
        }

        return 0;
    }

    public void updateScroll(GameObject toUpdate, int pos)
    {
        // Positions past the end are hidden instead of filled, e.g. pos 7 when there are 7
        // entries, because the scroll can hold more rows than there is data.
        if (pos >= _listAchievements.Count)
        {
            if (toUpdate.activeSelf)
            {
                toUpdate.SetActive(false);
            }
            return;
        }

        if (!toUpdate.activeSelf)
        {
            toUpdate.SetActive(true);
        }

        toUpdate.GetComponent<GUIAchievementElement>().update(_listAchievements[pos]);
    }

    public override void hide()
    {
        base.hide();
    }

    public void claim(AchievementInfo data)
    {
        int gemsReward = data.model.GemsReward;
        int pointReward = data.model.AchievementPoints;

        Singleton<DataPersistent>.Instance.getMainPlayer().getAchievementSys().addAchievementsPoints(pointReward);
        Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(EResource.GEMS, gemsReward, null);

        // The gem reward is sent to the server as the third of four values, and the other three
        // are sent as 0.
        GarnoVik.Game.Client.sendCmd(GarnoVik.Game.CMD.AddResource, this, new string[]{ "0", "0", gemsReward.ToString(), "0" });

        Singleton<DataPersistent>.Instance.getMainPlayer().getAchievementSys().removeAchievements(data, true);

        Singleton<BattleMap>.Instance.addEffectAndPlay("Open treasure Box", 0,0, 0, 0, 0);

        // The rebuild drops the claimed achievement from the list and refreshes the points total.
        updateData();
    }
}
