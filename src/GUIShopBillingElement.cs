using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelriTor.IAP;

/// <summary>
/// A gem pack in the shop (BillingShopModel): "Name" and "Price/Text" (US dollars). A click asks the
/// store to buy it (vg_IAPManagers); what the purchase gives is the store's business.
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
    }

    public void clickInElement()
    {
        if (_pack != null)
            Singleton<vg_IAPManagers>.Instance.BuyProduct(_pack.Name);
    }
}
