/*
 * Draws a labelled stat bar with an icon, and init must run first to find the bar, upgrade bar,
 * text and image children. updateData loads the icon from Resources, writes the label and scales
 * both bars by their value over maxValue.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUIFieldBarForDialogs : MonoBehaviour {
	
	private Transform _bar;	
	private Transform _upgradeBar;	
	private TextMeshProUGUI _text;
	private Image _image;	
	private string _frontText;	
	private int _currentValue;
	public void init()
	{
		_bar = transform.Find("bar");
		_upgradeBar = transform.Find("UpgradeBar");
		_text = transform.Find("Text").GetComponent<TextMeshProUGUI>();
		_image = transform.Find("Image").GetComponent<Image>();
	}

	public void updateData(string text, string graphicPath, int currentValue, int maxValue, 
		int upgradeValue, bool isUpgrade, string auxText = "")
	{
		Sprite sprite = Resources.Load<Sprite>(graphicPath);
		_image.sprite = sprite;
		_frontText = text;
		
		// Examples: with no upgrade, auxText "sec" and value 10, the label is "Speed 10 sec". An
		// upgrade from 10 to 15 gives "Speed  10+5" followed by auxText. A plain 10 of 20 gives
		// "Speed  10/20" followed by auxText.
		if (!isUpgrade && auxText != string.Empty)
		{
			_text.text = text + " " + currentValue + " " + auxText;
		}
		else
		{
			_text.text = text + " " + (isUpgrade ? " " + currentValue + "+" + (upgradeValue - currentValue) : 
				" " + currentValue + "/" + maxValue);		
			
			_text.text += " " + auxText;
		}
		
		setCurrentValueBar(currentValue, maxValue);
		
		if (isUpgrade)
		{
			setUpgradeValueBar(upgradeValue, maxValue);
		}
		else
		{
			// Without an upgrade, the upgrade bar is scaled to zero.
			setUpgradeValueBar(0, maxValue);
		}
	}
	
	public void setCurrentValueBar(int currentValue, int maxValue)
	{
		_currentValue = currentValue;
		// For example, 10 of 20 scales the bar to 0.5 along x.
		float porcentage = ((float)currentValue)/((float)maxValue);
		CSTransform.setScale(_bar, porcentage, 1);
	}

	public void setText(string text)
	{
		// Keeps the label from the last updateData and replaces everything after it.
		_text.text = _frontText + text;
	}

	public void setUpgradeValueBar(int upgradeValue, int maxValue)
	{		
		float porcentage = ((float)upgradeValue)/((float)maxValue);
		CSTransform.setScale(_upgradeBar, porcentage, 1);		
	}

	public int getCurrentValue()
	{
		return _currentValue;
	}
}
