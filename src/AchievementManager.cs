using UnityEngine;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames;

public class AchievementManager
{
	//all achievements ids
	const string Achievement_newcommander_ID = "ACHIEVEMENT_ID_NEW_COMMANDER"; //reach level 2
	const string Achievement_competent_ID = "ACHIEVEMENT_ID_COMPETENT";//reach level 3
	const string Achievement_awesome_ID = "ACHIEVEMENT_ID_AWESOME";//reach level 4
	const string Achievement_bulwark_ID = "ACHIEVEMENT_ID_BULWARK";//reach level 5
	const string Achievement_master_ID = "ACHIEVEMENT_ID_MASTER";//reach level 6

	Dictionary<string, AchievementInfo> _achievements;

	public AchievementManager()
	{
		initAchievement();
		checkAllAchievement();
	}

	public void initAchievement()
	{
		_achievements = new Dictionary<string, AchievementInfo>();
#if UNITY_ANDROID
		Achievement _achievement;

		_achievement = PlayGamesPlatform.Instance.GetAchievement(Achievement_newcommander_ID);
		if (_achievement != null)
		{
			AchievementInfo info = new AchievementInfo();
			info.current = _achievement.CurrentSteps;
			info.max = _achievement.TotalSteps;
			info.isUnlock = _achievement.IsUnlocked;
			info.achievementID = _achievement.Id;
			info.achievementIndex = Achievement_newcommander_ID;
			_achievements.Add(info.achievementIndex, info);
		}

		_achievement = PlayGamesPlatform.Instance.GetAchievement(Achievement_competent_ID);
		if (_achievement != null)
		{
			AchievementInfo info = new AchievementInfo();
			info.current = _achievement.CurrentSteps;
			info.max = _achievement.TotalSteps;
			info.isUnlock = _achievement.IsUnlocked;
			info.achievementID = _achievement.Id;
			info.achievementIndex = Achievement_competent_ID;
			_achievements.Add(info.achievementIndex, info);
		}

		_achievement = PlayGamesPlatform.Instance.GetAchievement(Achievement_awesome_ID);
		if (_achievement != null)
		{
			AchievementInfo info = new AchievementInfo();
			info.current = _achievement.CurrentSteps;
			info.max = _achievement.TotalSteps;
			info.isUnlock = _achievement.IsUnlocked;
			info.achievementID = _achievement.Id;
			info.achievementIndex = Achievement_awesome_ID;
			_achievements.Add(info.achievementIndex, info);
		}

		_achievement = PlayGamesPlatform.Instance.GetAchievement(Achievement_bulwark_ID);
		if (_achievement != null)
		{
			AchievementInfo info = new AchievementInfo();
			info.current = _achievement.CurrentSteps;
			info.max = _achievement.TotalSteps;
			info.isUnlock = _achievement.IsUnlocked;
			info.achievementID = _achievement.Id;
			info.achievementIndex = Achievement_bulwark_ID;
			_achievements.Add(info.achievementIndex, info);
		}

		_achievement = PlayGamesPlatform.Instance.GetAchievement(Achievement_master_ID);
		if (_achievement != null)
		{
			AchievementInfo info = new AchievementInfo();
			info.current = _achievement.CurrentSteps;
			info.max = _achievement.TotalSteps;
			info.isUnlock = _achievement.IsUnlocked;
			info.achievementID = _achievement.Id;
			info.achievementIndex = Achievement_master_ID;
			_achievements.Add(info.achievementIndex, info);
		}
#endif
	}

	//check all achievement when the user log in.
	public void checkAllAchievement()
	{
		if (Singleton<DataPersistent>.Instance != null
			&& Singleton<DataPersistent>.Instance.getMainPlayer() != null)
		{
			int Level = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerLevel();
			reachLevel(Level);
		}
		else
		{
			Singleton<GoogleSDKManager>.Instance.CancelInvoke("checkAllAchievement");
			Singleton<GoogleSDKManager>.Instance.Invoke("checkAllAchievement", 10f);
		}
	}

	public void achievementIncrement(string achievementID, int value)
	{
	}

	AchievementInfo getAchivement(string ID)
	{
		return null;
	}

	public void showAchievementsUI()
	{
#if UNITY_ANDROID
		Social.ShowAchievementsUI();
#endif
	}

	public void reachLevel(int level)
	{
		if (level >= 2)
		{
			finishAchievement(Achievement_newcommander_ID, 100);
		}

		if (level >= 3)
		{
			finishAchievement(Achievement_competent_ID, 100);
		}

		if (level >= 4)
		{
			finishAchievement(Achievement_awesome_ID, 100);
		}
		if (level >= 5)
		{
			finishAchievement(Achievement_bulwark_ID, 100);
		}
		if (level >= 6)
		{
			finishAchievement(Achievement_master_ID, 100);
		}
	}

	public void finishAchievement(string id, int amount)
	{
		AchievementInfo achiment;
		if (_achievements.TryGetValue(id, out achiment))
		{
			if (!achiment.isUnlock)
			{
				if (achiment.max > 0)
				{
					if (achiment.current < achiment.max)
					{
#if UNITY_ANDROID
						Social.ReportProgress(id, amount, reportProgressListener);
#endif
					}
				}
				else
				{
#if UNITY_ANDROID
					Social.ReportProgress(id, amount, reportProgressListener);
#endif
				}
			}
		}
		else
		{
			Debug.Log("asdfasd");
		}
	}

	public void achievement_reach_level_2(bool finish)
	{
		Social.ReportProgress(Achievement_newcommander_ID, finish ? 100.0f : 0f, reportProgressListener);
	}

	public void achievement_reach_level_3()
	{
		Social.ReportProgress(Achievement_competent_ID, 100f, reportProgressListener);
	}

	public void achievement_reach_level_4()
	{
		Social.ReportProgress(Achievement_awesome_ID, 100f, reportProgressListener);
	}

	public void achievement_reach_level_5()
	{
		Social.ReportProgress(Achievement_bulwark_ID, 100f, reportProgressListener);
	}

	public void achievement_reach_level_6()
	{
		Social.ReportProgress(Achievement_master_ID, 100f, reportProgressListener);
	}

	void reportProgressListener(bool success)
	{
		if (success)
		{
			Debug.Log("report progress successful");
		}
		else
		{
			Debug.Log("report progress failed");
		}
	}

	public class AchievementInfo
	{
		public string achievementIndex;
		public string achievementID;
		public int current;
		public int max;

		public bool isUnlock;
	}
}
