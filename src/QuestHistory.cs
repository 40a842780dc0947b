/// <summary>
/// The quest guy's record (the daily quest): the quest models of the slots, whether the player is
/// doing one (questInfo 1) or not (0), and when the next one may be taken (seconds of server time).
/// </summary>
public class QuestHistory
{
	private readonly QuestModel[] quests;
	private byte questInfo;
	private double nextAvailableQuestCt;

	public QuestHistory(QuestModel[] quests, byte questInfo, int completeTimeSec)
	{
		this.quests = quests;
		this.questInfo = questInfo;
		this.nextAvailableQuestCt = completeTimeSec;
	}

	public bool isDoingAQuest()
	{
		return questInfo != 0;
	}

	public int getQuestInfo()
	{
		return questInfo;
	}

	public void setDoingAQuest(bool doing)
	{
		questInfo = (byte)(doing ? 1 : 0);
	}

	public double getNextAvailableQuestCt()
	{
		return nextAvailableQuestCt;
	}

	public void setNextAvailableQuestCt(double ct)
	{
		nextAvailableQuestCt = ct;
	}

	public QuestModel getQuestModel(int slot)
	{
		return quests[slot];
	}
}
