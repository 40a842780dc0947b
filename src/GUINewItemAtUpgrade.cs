/*
 * Shows an item gained by an upgrade: its UI sprite, with "X" plus the amount, or "New" when the
 * amount is zero or negative.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUINewItemAtUpgrade : MonoBehaviour
{		
	public void updateData(ICommonModel model, int amount = 0)
	{			
		if (amount > 0)
		{
			setText("X" + amount.ToString());
		}
		else
		{
			setText("New");
		}
		
		Sprite sprite = model.getUISprite();
		
		transform.Find("Image").GetComponent<Image>().sprite = sprite;
	}

	public void setText(string text)
	{
		transform.Find("AmountText").GetComponent<TextMeshProUGUI>().text = text;
	}
}
