/// <summary>One level of a treasure chest (data/ChestModel.csv).</summary>
public class ChestModel : BaseModel<ChestModel>
{
    public string Name;
    public TID TID;
}
