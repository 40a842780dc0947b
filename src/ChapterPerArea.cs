using System.Collections.Generic;
using GarnoVik.Game;

/// <summary>
/// The main player's quest chapters, in the order they were opened, and the area quest system that
/// runs their quests one after another: the first quest still in the path of the first unfinished
/// chapter is taken, and once every chapter is done the next QuestChapterModel row opens. A quest
/// belongs to the area (the world-map sector, BigMapSectorRulesModel) where it was taken: moving the
/// base to another sector gives it up.
/// </summary>
public class ChapterPerArea
{
	private readonly List<Chapter> chapters = new List<Chapter>();
	private readonly AreaQuestSys questSys;

	public ChapterPerArea()
	{
		questSys = new AreaQuestSys(this);
		questSys.afterQuestClaimed += onQuestClaimed;
		questSys.OnQuestCancel += onQuestCancel;
	}

	public void addChapter(Chapter ch)
	{
		chapters.Add(ch);
	}

	public IList<Chapter> getAreaChapters()
	{
		return chapters;
	}

	public AreaQuestSys getQuestSys()
	{
		return questSys;
	}

	/// <summary>
	/// Makes sure a chapter quest runs: resumes the one saved as being done, or takes the next one
	/// (and tells the server). Nothing changes while a quest runs or waits for its claim.
	/// </summary>
	public void checkIfDoingChapterQuest()
	{
		startChapterQuest(true);
	}

	private void startChapterQuest(bool send)
	{
		if (questSys.getCurQuest() != null)
			return;
		Chapter ch = getCurrentChapter();
		if (ch == null)
			return;
		if (ch.getIndxDoing() != -1)
		{
			questSys.startQuest(ch.getQuestDoing());
			return;
		}
		questSys.startQuest(ch.startQuest(0));
		if (send)
			sendCmd();
	}

	/// <summary>The first chapter with quests left, opening the next chapter when all are done; null at the end.</summary>
	private Chapter getCurrentChapter()
	{
		foreach (Chapter ch in chapters)
			if (!ch.isFinished())
				return ch;

		foreach (QuestChapterModel model in BaseModel<QuestChapterModel>.getAllExcelRowsFirstLevel())
		{
			if (chapters.Exists(c => c.getChModel().TID == model.TID))
				continue;
			List<int> path = new List<int>();
			for (int n = 1; Chapter.getQuestModel(model, n) != null; n++)
				path.Add(n);
			Chapter ch = new Chapter(model, path, -1, 0);
			chapters.Add(ch);
			if (!ch.isFinished())
				return ch;
		}
		return null;
	}

	private Chapter chapterDoing(Quest quest)
	{
		return chapters.Find(c => c.getQuestDoing() == quest);
	}

	/// <summary>The claimed quest leaves its chapter and the next one is taken; AreaQuestSys tells the server.</summary>
	private void onQuestClaimed(Quest quest)
	{
		Chapter ch = chapterDoing(quest);
		if (ch != null)
			ch.finishQuestDoing();
		startChapterQuest(false);
	}

	private void onQuestCancel(Quest quest)
	{
		Chapter ch = chapterDoing(quest);
		if (ch != null)
			ch.stopQuestDoing();
		sendCmd();
	}

	/// <summary>True when a quest runs (or waits for its claim) and the two cells lie in different sectors.</summary>
	public bool needToCancelQuest(Point from, Point to)
	{
		if (!questSys.isDoingAQuest() && !questSys.isThereAnyQuestToClaim())
			return false;
		return BigMapSectorRulesModel.getSectorRuleModel(from) != BigMapSectorRulesModel.getSectorRuleModel(to);
	}

	/// <summary>Sends the chapters' state (as the game state keeps it under "aqst") to the server.</summary>
	public void sendCmd()
	{
		Client.sendCmd(CMD.UpdateAreaQuests, GameStateVP400.getChapterPerAreaNode(this).ToString());
	}

	public void dispose()
	{
		questSys.dispose();
	}
}
