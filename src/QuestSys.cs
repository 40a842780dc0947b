using PelriTor.Framework.TriggerSys;

/// <summary>
/// The quest the main player is doing, its triggers and its life: startQuest (OnQuestStart), progress
/// as its action's events come in (progressQuest), completeQuest when its target is reached (the
/// completion trigger's response), then claimQuestReward (OnQuestClaimed) or cancelCurQuest
/// (OnQuestCancel). Two triggers run on the main player's TriggerSys while the quest runs: a
/// single-shot one that completes it, and a repeating listener that reports each step.
/// </summary>
public class QuestSys
{
	public delegate void QuestEvent(Quest quest);
	public event QuestEvent OnQuestStart;
	public event QuestEvent OnQuestClaimed;
	public event QuestEvent OnQuestCancel;

	/// <summary>Runs after OnQuestClaimed, so its handlers see the claimed quest gone before a next one starts.</summary>
	public QuestEvent afterQuestClaimed;

	private Quest curQuest;
	private bool doing;
	private bool toClaim;
	private Trigger completeTrigger;
	private Trigger progressTrigger;

	/// <summary>
	/// The response that completes this system's quests: the main player's area quest
	/// (AreaChapterQuestTR) unless a subclass answers another (DailyQuestCompleteTR).
	/// </summary>
	protected virtual TriggerResponse createCompleteResponse()
	{
		return new AreaChapterQuestTR();
	}

	public Quest getCurQuest()
	{
		return curQuest;
	}

	public bool isDoingAQuest()
	{
		return doing;
	}

	public bool isThereAnyQuestToClaim()
	{
		return toClaim;
	}

	/// <summary>True when a quest runs whose ActionData names this world-map node.</summary>
	public bool isNodeATargetOfQuestSys(BigMapNodeInfo nodeInfo)
	{
		if (!doing || nodeInfo == null || nodeInfo.model == null)
			return false;
		string target = curQuest.getQuestModel().ActionData;
		return !string.IsNullOrEmpty(target) && target == nodeInfo.model.Name;
	}

	/// <summary>
	/// Takes the quest with the progress it already has; a quest already at its target waits to be
	/// claimed.
	/// </summary>
	public void startQuest(Quest quest)
	{
		removeTriggers();
		curQuest = quest;
		toClaim = quest.isComplete();
		doing = !toClaim;
		if (doing)
		{
			TriggerSys triggerSys = DataPersistent.Instance.getMainPlayer().getTriggerSys();
			progressTrigger = new Trigger(Connector.AND, new ProgressTR(this), quest.createCondition(int.MaxValue, false), false);
			completeTrigger = new Trigger(Connector.AND, createCompleteResponse(), quest.createCondition(quest.getTarget(), true), true);
			// The completion trigger goes last, so TriggerSys (which runs backwards) counts it first
			// and the progress report already sees the new count.
			triggerSys.addTrigger(progressTrigger);
			triggerSys.addTrigger(completeTrigger);
		}
		if (OnQuestStart != null)
			OnQuestStart(quest);
	}

	public virtual void progressQuest()
	{
	}

	/// <summary>
	/// Runs from the completion trigger (which TriggerSys then drops), so it leaves the trigger list
	/// alone; the listener goes at the claim.
	/// </summary>
	public virtual void completeQuest()
	{
		if (!doing)
			return;
		doing = false;
		toClaim = true;
		completeTrigger = null;
	}

	public virtual void claimQuestReward()
	{
		if (!toClaim)
			return;
		Quest claimed = curQuest;
		removeTriggers();
		toClaim = false;
		curQuest = null;
		if (OnQuestClaimed != null)
			OnQuestClaimed(claimed);
		if (afterQuestClaimed != null)
			afterQuestClaimed(claimed);
	}

	public void cancelCurQuest()
	{
		if (curQuest == null)
			return;
		Quest canceled = curQuest;
		removeTriggers();
		doing = false;
		toClaim = false;
		curQuest = null;
		if (OnQuestCancel != null)
			OnQuestCancel(canceled);
	}

	private void removeTriggers()
	{
		Player p = DataPersistent.Instance.getMainPlayer();
		TriggerSys triggerSys = p != null ? p.getTriggerSys() : null;
		if (triggerSys != null)
		{
			if (completeTrigger != null)
				triggerSys.removeTrigger(completeTrigger);
			if (progressTrigger != null)
				triggerSys.removeTrigger(progressTrigger);
		}
		completeTrigger = null;
		progressTrigger = null;
	}

	public virtual void dispose()
	{
		removeTriggers();
		OnQuestStart = null;
		OnQuestClaimed = null;
		OnQuestCancel = null;
		afterQuestClaimed = null;
	}

	/// <summary>Reports each counted event of the running quest.</summary>
	private class ProgressTR : TriggerResponse
	{
		private readonly QuestSys questSys;

		public ProgressTR(QuestSys questSys)
		{
			this.questSys = questSys;
		}

		public override void fire()
		{
			if (questSys.doing)
				questSys.progressQuest();
		}
	}
}
