/*
 * Fills a chest item info panel from an ItemModel: the TextDescription and TextName children get
 * the item's description and name, and the assigned item view is updated with the same item.
 */
using UnityEngine;
using TMPro;
public class GUIChestItemInfoPanel : GUIElement
{
    public GUIItemItemNormal _itemNormal;

    public void updateData(ItemModel item)
    {
        TextMeshProUGUI textDescription = transform.Find("TextDescription").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI textName = transform.Find("TextName").GetComponent<TextMeshProUGUI>();
        
        string desc = item.getDescription();
        textDescription.text = desc;

        string name = item.getName();
        textName.text = name;

        _itemNormal.updateData(item);
        
	}
}
