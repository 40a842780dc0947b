using PelriTor.Framework.TriggerSys;

/// <summary>
/// One quest taken by the player: its model (the action to fulfil, e.g. steal_gold on a node) and its
/// progress. While the quest runs, the progress is its trigger condition's count; the target is the
/// model's ActionCount (at least 1).
/// </summary>
public class Quest
{
	private readonly QuestModel model;
	private int value;
	private TriggerCondition condition;

	public Quest(QuestModel model, int value)
	{
		this.model = model;
		this.value = value;
	}

	public QuestModel getQuestModel()
	{
		return model;
	}

	public string getName()
	{
		return model.Name;
	}

	public int getValue()
	{
		return condition != null ? condition.getCurrent() : value;
	}

	public int getTarget()
	{
		return model.ActionCount > 0 ? model.ActionCount : 1;
	}

	public bool isComplete()
	{
		return getValue() >= getTarget();
	}

	/// <summary>
	/// A condition counting this quest's action (on the model's node or unit when it names one, from its
	/// ActionDataFromLevel when set) from the current progress; with ownProgress it becomes the quest's
	/// progress.
	/// </summary>
	public TriggerCondition createCondition(int target, bool ownProgress)
	{
		int fromLevel = model.ActionDataFromLevel > 0 ? model.ActionDataFromLevel : -1;
		TriggerCondition c = new TriggerCondition(target, model.Action, model.ActionData, fromLevel, -1, getValue());
		if (ownProgress)
		{
			value = getValue();
			condition = c;
		}
		return c;
	}
}
