/// <summary>
/// One level of a quest (data/QuestModel.csv): the trigger Action to fulfil ActionCount times with its ActionData
/// (a world-map node name when UsesGenericNode, shown at level ActionDataFromLevel), and the reward.
/// </summary>
public class QuestModel : BaseModel<QuestModel>
{
    public string Name;
    public TID TID;
    public string Action;
    public int ActionCount;
    public string ActionData;
    public int ActionDataFromLevel;
    public bool UsesGenericNode;
    public bool IsDailyQuest;
    public bool IsVolcanoBoss;
    public int GemsReward;
}
