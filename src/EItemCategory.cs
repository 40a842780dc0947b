/// <summary>
/// The categories of inventory items (ItemModel.ItemCategory names one, in any case). SIZE counts
/// them and marks "no category"; GUI paths use the lower-case names.
/// </summary>
public enum EItemCategory
{
    UNITS,
    BUILDINGS,
    SIZE
}
