using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelriTor.IAP;

/// <summary>
/// A gem pack in the shop (BillingShopModel): "Name" and "Price/Text" (US dollars). Listing a pack starts
/// the store (vg_IAPManagers) if it has not started; a click asks the store to buy it, and a pack paid
/// for adds its gems.
/// </summary>
public class GUIShopBillingElement : MonoBehaviour
{
    private BillingShopModel _pack;
    private bool _listening;

    public void updateData(BillingShopModel pack)
    {
        _pack = pack;
        if (!_listening)
        {
            _listening = true;
            GetComponent<Button>().onClick.AddListener(clickInElement);
        }
        transform.Find("Name").GetComponent<TextMeshProUGUI>().text = TextModel.findByNameAndReplaceLbs(pack.TIDName);
        transform.Find("Price/Text").GetComponent<TextMeshProUGUI>().text = "$" + pack.USD.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        vg_IAPManagers store = Singleton<vg_IAPManagers>.Instance;
        store.Init();
        store.onPurchase.RemoveListener(addPackGems);
        store.onPurchase.AddListener(addPackGems);
    }

    /// <summary>The pack bought: its gems to the player and to the server (AddResource: gold, food, gems, stones).</summary>
    private static void addPackGems(vg_IAPManagers.IAPProduct product)
    {
        BillingShopModel pack = BaseModel<BillingShopModel>.FindByName(product.productID, 1);
        Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(EResource.GEMS, pack.Gems, null);
        GarnoVik.Game.Client.sendCmd(GarnoVik.Game.CMD.AddResource, "0", "0", pack.Gems.ToString(), "0");
    }

    public void clickInElement()
    {
        if (_pack != null)
            Singleton<vg_IAPManagers>.Instance.BuyProduct(_pack.Name);
    }
}
