using GarnoVik.Game;
using PelriTor.Framework.TriggerSys;

/// <summary>
/// The quest guy's daily quest: the default quest (the QuestModel row with IsDailyQuest) is taken
/// once the player reaches DAILY_QUEST_UNLOCK_PLAYER_LEVEL (GarnoVikTriggerSys), runs like any quest
/// and, once claimed (its gems, AddResource), comes back DAILY_QUEST_COOLDOWN_SECONDS later. The
/// claimed quests are counted (TOTAL_DAILY_QUEST_COMPLETED) for the achievements. Each change is
/// sent to the server as the game state keeps it under "qst".
/// </summary>
public class DailyQuestSys : QuestSys
{
	private QuestHistory history;
	private int questCounter;
	private int timerId;

	public DailyQuestSys()
	{
		history = new QuestHistory(new QuestModel[] { defaultQuestModel() }, 0, 0);
		string count = SaveSys.getString("TOTAL_DAILY_QUEST_COMPLETED", "0", SaveSys.Mode.Local).Trim();
		questCounter = string.IsNullOrEmpty(count) ? 0 : int.Parse(count);
	}

	private static QuestModel defaultQuestModel()
	{
		return BaseModel<QuestModel>.findByProperty("IsDailyQuest", true);
	}

	protected override TriggerResponse createCompleteResponse()
	{
		return new DailyQuestCompleteTR();
	}

	/// <summary>The saved state: the quest being done resumes with its progress, else the next one is planned.</summary>
	public void init(QuestHistory history, int value)
	{
		this.history = history;
		if (history.isDoingAQuest())
			startQuest(new Quest(history.getQuestModel(0), value));
		else
			planNextQuest();
	}

	public QuestHistory getQuestGuyHistory()
	{
		return history;
	}

	public int getQuestCounter()
	{
		return questCounter;
	}

	public void createAndAcceptDefaultQuest()
	{
		if (getCurQuest() != null)
			return;
		history.setDoingAQuest(true);
		startQuest(new Quest(defaultQuestModel(), 0));
		sendCmd();
	}

	public override void completeQuest()
	{
		base.completeQuest();
		sendCmd();
	}

	public override void claimQuestReward()
	{
		Quest quest = getCurQuest();
		if (quest == null || !isThereAnyQuestToClaim())
			return;
		base.claimQuestReward();

		int gems = quest.getQuestModel().GemsReward;
		Player p = DataPersistent.Instance.getMainPlayer();
		p.getResourceM().modifyCurrentValue(EResource.GEMS, gems);
		Client.sendCmd(CMD.AddResource, "0", "0", gems.ToString());

		questCounter++;
		SaveSys.setString("TOTAL_DAILY_QUEST_COMPLETED", questCounter.ToString(), SaveSys.Mode.LocalGoogleCloud);
		p.getTriggerSys().trigger(TAction.ach_finish_daily_quest);

		double cooldown = BaseModel<GlobalsModel>.FindByName("DAILY_QUEST_COOLDOWN_SECONDS", 1).NumberValue;
		history.setDoingAQuest(false);
		history.setNextAvailableQuestCt(SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + cooldown);
		sendCmd();
		planNextQuest();
	}

	/// <summary>
	/// From the unlock level on, the next quest is taken when its time comes (at once if it has
	/// come); below it, the unlock trigger takes the first one.
	/// </summary>
	private void planNextQuest()
	{
		int unlockLevel = BaseModel<GlobalsModel>.FindByName("DAILY_QUEST_UNLOCK_PLAYER_LEVEL", 1).NumberValue;
		if (DataPersistent.Instance.getMainPlayer().getPlayerInfo().getPlayerLevel() < unlockLevel)
			return;

		GlobalTimePlanner planner = SingletonEntity<GlobalTimePlanner>.Instance;
		double ct = history.getNextAvailableQuestCt();
		if (planner.isComplete(ct))
		{
			createAndAcceptDefaultQuest();
			return;
		}
		timerId = AdminID.getNextValidID();
		planner.createAndRegisterTimePlanner(timerId, ct - planner.nowSec(), ct, createAndAcceptDefaultQuest, 1f);
	}

	/// <summary>Debug: does the running quest's action once with its whole target, which completes it.</summary>
	public void doActionDebug()
	{
		Quest quest = getCurQuest();
		if (quest == null || !isDoingAQuest())
			return;
		QuestModel model = quest.getQuestModel();
		int level = model.ActionDataFromLevel > 0 ? model.ActionDataFromLevel : -1;
		DataPersistent.Instance.getMainPlayer().getTriggerSys().trigger(TriggerCondition.actionStr2Int(model.Action), model.ActionData, level, quest.getTarget());
	}

	private void sendCmd()
	{
		Client.sendCmd(CMD.UpdateDailyQuest, GameStateVP400.getQuestStateNode(this).ToString());
	}

	public override void dispose()
	{
		base.dispose();
		if (timerId != 0)
			SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(timerId);
		timerId = 0;
	}
}
