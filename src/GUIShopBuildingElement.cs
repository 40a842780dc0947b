using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A building or trap in the shop: "Name", "Price/Text" and "Price/Icon" (its cost, red when the
/// player cannot pay), "Time" (build time) and "Amount" (built / allowed). A click starts placing it
/// (GUIManager.createBuilding) when the town hall allows one more and the tutorial lets it be
/// bought; otherwise a message says what is missing.
/// </summary>
public class GUIShopBuildingElement : MonoBehaviour
{
    private ICommonModel _model;
    private GUIShop _shop;
    private bool _listening;

    public void updateData(ICommonModel model, GUIShop shop)
    {
        _model = model;
        _shop = shop;
        if (!_listening)
        {
            _listening = true;
            GetComponent<Button>().onClick.AddListener(clickInElement);
        }
        int thLevel = Singleton<BuildingManager>.Instance.getMainBaseLevel();
        int max = Singleton<Requirements>.Instance.getMaxAmountOfBuildingByTownHallLevel(model, thLevel);
        int built = Singleton<BuildingManager>.Instance.getAmountBuilt(model.getTID());
        transform.Find("Name").GetComponent<TextMeshProUGUI>().text = TextModel.findByNameAndReplaceLbs(model.getNameTID());
        TextMeshProUGUI price = transform.Find("Price/Text").GetComponent<TextMeshProUGUI>();
        price.text = model.getCost().ToString();
        price.color = Singleton<Requirements>.Instance.haveEnoughResource(model.getResourceCost(), model.getCost()) ? Color.white : Color.red;
        transform.Find("Price/Icon").GetComponent<Image>().sprite = ResourceModel.getResourceIcon(model.getResourceCost());
        transform.Find("Time").GetComponent<TextMeshProUGUI>().text = TimeUtils.getTimeString(model.getTotalUpgradeInSec(), false, 2);
        transform.Find("Amount").GetComponent<TextMeshProUGUI>().text = built + "/" + max;
        GetComponent<Button>().interactable = canBuild();
    }

    private bool canBuild()
    {
        return (_shop == null || _shop.isAllowed(_model.getTID())) && Singleton<Requirements>.Instance.haveEnoughBuildingAmount(_model);
    }

    public void clickInElement()
    {
        if (_model == null)
            return;
        if (_shop != null && !_shop.isAllowed(_model.getTID()))
            return;
        if (!Singleton<Requirements>.Instance.haveEnoughBuildingAmount(_model))
        {
            string text = TextModel.findByNameAndReplaceLbs(TID.TID_UPGRADE_TOWN_HALL_TO_LEVEL,
                new KeyValuePair<string, string>("<level>", (Singleton<BuildingManager>.Instance.getMainBaseLevel() + 1).ToString()));
            Singleton<BothGUIManager>.Instance.showMessage(text, Color.red);
            return;
        }
        Singleton<GUIManager>.Instance.createBuilding(_model);
    }
}
