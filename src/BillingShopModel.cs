/// <summary>An in-app purchase (data/BillingShopModel.csv): store product id, name text and price in US dollars.</summary>
public class BillingShopModel : BaseModel<BillingShopModel>
{
    public string Name;
    public string TIDName;
    public float USD;
}
