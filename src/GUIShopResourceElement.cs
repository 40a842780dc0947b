using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GarnoVik.Game;

/// <summary>
/// Resources for gems in the shop: a share (percent) of what the player's storages of the resource
/// can still take. "Amount" and "Icon" show the resource, "Price/Text" the gems. A click pays the
/// gems, adds the resource and tells the server (BuyResources).
/// </summary>
public class GUIShopResourceElement : MonoBehaviour
{
    private GUIShopDialog _dialog;
    private EResource _resource;
    private int _amount;
    private int _gems;
    private bool _listening;

    public void updateData(GUIShopDialog dialog, EResource resource, int percent)
    {
        _dialog = dialog;
        _resource = resource;
        if (!_listening)
        {
            _listening = true;
            GetComponent<Button>().onClick.AddListener(clickInElement);
        }
        ResourceManager resources = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM();
        int room = Mathf.Max(0, resources.getMaxValue(resource) - resources.getCurrentValue(resource));
        _amount = room * percent / 100;
        _gems = resources.gemsForResource(resource, _amount);
        transform.Find("Amount").GetComponent<TextMeshProUGUI>().text = _amount.ToString();
        transform.Find("Icon").GetComponent<Image>().sprite = ResourceModel.getResourceIcon(resource);
        transform.Find("Price/Text").GetComponent<TextMeshProUGUI>().text = _gems.ToString();
        GetComponent<Button>().interactable = _amount > 0;
    }

    public void clickInElement()
    {
        if (_amount <= 0 || !Singleton<GUIManager>.Instance.spendGems(_gems, null))
            return;
        Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(_resource, _amount);
        Client.sendCmd(CMD.BuyResources, ResourceManager.EResourceToTID(_resource).ToStringAsInt(), _amount.ToString());
        if (_dialog != null)
            _dialog.refresh();
    }
}
