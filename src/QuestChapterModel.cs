/// <summary>One level of a quest chapter (data/QuestChapterModel.csv).</summary>
public class QuestChapterModel : BaseModel<QuestChapterModel>
{
    public string Name;
    public TID TID;
}
