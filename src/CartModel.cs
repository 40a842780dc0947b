/// <summary>
/// A kind of caravan cart (data/CartModel.csv); a resource cart's levels differ by what they carry.
/// </summary>
public class CartModel : BaseModel<CartModel>
{
    public string Name;
    public TID TID;
    public bool ContainsGold;
    public bool ContainsFood;
    public bool ContainsGem;
    /// <summary>The treasure the cart may carry, empty for none.</summary>
    public string LootItem;

    public bool containsResource()
    {
        return ContainsGold || ContainsFood || ContainsGem;
    }
}
