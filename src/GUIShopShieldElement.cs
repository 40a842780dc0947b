using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A shield offer in the shop: "Name" (its text) and "Price/Text" (gems). A click pays the gems and
/// protects the village for the offer's hours from now, or from the end of the shield it has.
/// </summary>
public class GUIShopShieldElement : MonoBehaviour
{
    private int _hours;
    private int _gems;
    private bool _listening;

    public void updateData(TID offer, int hours, int gems)
    {
        _hours = hours;
        _gems = gems;
        if (!_listening)
        {
            _listening = true;
            GetComponent<Button>().onClick.AddListener(clickInElement);
        }
        transform.Find("Name").GetComponent<TextMeshProUGUI>().text = TextModel.findByNameAndReplaceLbs(offer.ToString());
        transform.Find("Price/Text").GetComponent<TextMeshProUGUI>().text = gems.ToString();
    }

    public void clickInElement()
    {
        if (_hours <= 0 || !Singleton<GUIManager>.Instance.spendGems(_gems, null))
            return;
        Player.PlayerInfo info = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo();
        double now = SingletonEntity<GlobalTimePlanner>.Instance.nowSec();
        info.setShieldCT(System.Math.Max(now, info.getShieldCT()) + _hours * 3600.0);
    }
}
