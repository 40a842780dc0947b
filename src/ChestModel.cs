/// <summary>
/// One level of a treasure chest (data/ChestModel.csv). Its contents: the items Items (ItemModel TIDs,
/// at ItemLevels) with the weights Probs.
/// </summary>
public class ChestModel : BaseModel<ChestModel>
{
    public string Name;
    public TID TID;
    public TID[] Items;
    public int[] ItemLevels;
    public int[] Probs;
}
