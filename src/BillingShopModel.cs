/// <summary>An in-app purchase (data/BillingShopModel.csv): store product id, name text, price in US dollars and the gems it gives.</summary>
public class BillingShopModel : BaseModel<BillingShopModel>
{
    public string Name;
    public string TIDName;
    public float USD;
    public int Gems;
}
