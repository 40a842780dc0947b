/*
 * Extends QuestSys for area chapter quests. After each completion, progress step or reward claim
 * it calls sendCmd on the ChapterPerArea passed to the constructor. Claiming also adds the quest's
 * gems locally and sends them to the server, plays an effect, raises a saved completion total and
 * fires a trigger. The constructor attaches OnQuestStart handlers that each detach after saving a
 * first-quest or rate-app flag.
 */
using LOM;
using PelriTor.Framework.TriggerSys;

public class AreaQuestSys : QuestSys
{
	private ChapterPerArea chPerArea;
	private int questCompleteCount;

	public AreaQuestSys (ChapterPerArea chPerArea) : base ()
	{
		this.chPerArea = chPerArea;

		initFirstTimeEvents ();
		
		initQuestCompleteCount ();
	}
	
	private void initQuestCompleteCount ()
	{
		// A missing key yields "0"; Convert.ToInt32 throws FormatException if the saved text is
		// not numeric.
		string strInt = SaveSys.getString ("TOTAL_AREA_QUEST_COMPLETED", "0", SaveSys.Mode.Local);
		strInt = strInt.Trim ();
		
		if (!string.IsNullOrEmpty (strInt))
			questCompleteCount = System.Convert.ToInt32 (strInt);
		else
			questCompleteCount = 0;
	}

	private void incQuestCompleteCounter ()
	{
		questCompleteCount++;
		SaveSys.setString ("TOTAL_AREA_QUEST_COMPLETED", questCompleteCount.ToString (), SaveSys.Mode.LocalGoogleCloud);
	}

	public int getQuestCounter ()
	{
		return questCompleteCount;
	}

	private void initFirstTimeEvents ()
	{
		//Check first time Area Quest
		if (string.IsNullOrEmpty (SaveSys.getString ("QUEST_AREA_FIRST_GET", string.Empty, SaveSys.Mode.Local)))
			OnQuestStart -= onAreaQuestGetFirtsTime;

		OnQuestStart += onAreaQuestGetFirtsTime;

		//Check if rate app window should not show yet
		if (!SaveSys.existKey ("RATE_APP_WINDOW", string.Empty))
		{
			// Removing first means this instance holds at most one subscription of the handler.
			OnQuestStart -= onNotShowAreaQuestYet;
			OnQuestStart += onNotShowAreaQuestYet;
		}
	}

	public override void completeQuest ()
	{
		base.completeQuest ();
		
		sendCmd ();
	}

	public override void progressQuest ()
	{
		base.progressQuest ();
		
		sendCmd ();
	}

	public override void claimQuestReward ()
	{
		// Taken before the base call so the gem reward comes from the quest being claimed, not
		// whatever the base call leaves current.
		Quest tempQuest = getCurQuest ();

		base.claimQuestReward ();

		QuestModel qInfo = tempQuest.getQuestModel ();
		Player p = DataPersistent.Instance.getMainPlayer ();
		
		int gemsReward = qInfo.GemsReward;
		
		p.getResourceM ().modifyCurrentValue (EResource.GEMS, gemsReward);

		GarnoVik.Game.Client.sendCmd (GarnoVik.Game.CMD.AddResource, "0", "0", gemsReward.ToString ());

		sendCmd ();

		Singleton<BattleMap>.Instance.addEffectAndPlay ("Win Item");

		//Inc counter
		incQuestCompleteCounter ();

		//event for PlayerQuests in achNotfier
		DataPersistent.Instance.getMainPlayer ().getTriggerSys ().trigger (TAction.completed_quests_0003);
	}
		
	protected void sendCmd ()
	{
		chPerArea.sendCmd ();
	}


	private void onAreaQuestGetFirtsTime (Quest q)
	{
		SaveSys.setString ("QUEST_AREA_FIRST_GET", "1", SaveSys.Mode.LocalGoogleCloud);
		
		// Unsubscribes itself, so each instance writes the flag on its first quest start only.
		OnQuestStart -= onAreaQuestGetFirtsTime;
	}

	private void onNotShowAreaQuestYet (Quest quest)
	{
		// Other quests leave the handler attached; only ch01q03 writes the flag, detaches and
		// opens RateApp.
		if (quest.getName () == "ch01q03")
		{
			SaveSys.setString ("RATE_APP_WINDOW", "1", SaveSys.Mode.Local);
			OnQuestStart -= onNotShowAreaQuestYet;

			new RateApp (1);
		}
	}
}
