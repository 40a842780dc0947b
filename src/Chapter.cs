using System.Collections.Generic;

/// <summary>
/// One quest chapter of the player: its model, the path (the numbers of the chapter's quests still
/// to do, in order), the index in the path of the quest being done (-1: none) and that quest. The
/// quests of chapter N are the QuestModel rows named "chNNqMM" (e.g. "ch01q03"), N being the
/// chapter's place among the QuestChapterModel rows.
/// </summary>
public class Chapter
{
	private readonly QuestChapterModel chModel;
	private readonly IList<int> path;
	private int indxDoing;
	private Quest questDoing;

	public Chapter(QuestChapterModel chModel, IList<int> path, int indxDoing, int valueDoing)
	{
		this.chModel = chModel;
		this.path = path;
		this.indxDoing = -1;
		if (indxDoing >= 0 && indxDoing < path.Count)
		{
			QuestModel model = getQuestModel(chModel, path[indxDoing]);
			if (model != null)
			{
				this.indxDoing = indxDoing;
				questDoing = new Quest(model, valueDoing);
			}
		}
	}

	public QuestChapterModel getChModel()
	{
		return chModel;
	}

	public IList<int> getPath()
	{
		return path;
	}

	public int getIndxDoing()
	{
		return indxDoing;
	}

	public Quest getQuestDoing()
	{
		return questDoing;
	}

	public bool isFinished()
	{
		return path.Count == 0;
	}

	/// <summary>Takes the quest at this place of the path, from no progress.</summary>
	public Quest startQuest(int indx)
	{
		indxDoing = indx;
		questDoing = new Quest(getQuestModel(chModel, path[indx]), 0);
		return questDoing;
	}

	/// <summary>The quest being done is claimed: it leaves the path.</summary>
	public void finishQuestDoing()
	{
		if (indxDoing == -1)
			return;
		path.RemoveAt(indxDoing);
		indxDoing = -1;
		questDoing = null;
	}

	/// <summary>The quest being done is given up: it stays in the path, to be done again from nothing.</summary>
	public void stopQuestDoing()
	{
		indxDoing = -1;
		questDoing = null;
	}

	/// <summary>Quest number questNum of the chapter, e.g. 3 of the first chapter is "ch01q03"; null if none.</summary>
	public static QuestModel getQuestModel(QuestChapterModel chModel, int questNum)
	{
		List<QuestChapterModel> chapters = BaseModel<QuestChapterModel>.getAllExcelRowsFirstLevel();
		int chNum = chapters.FindIndex(c => c.TID == chModel.TID) + 1;
		return BaseModel<QuestModel>.FindByName(string.Format("ch{0:00}q{1:00}", chNum, questNum), 1);
	}
}
