/*
 * Displays one unit type in the barrack's production list. init sets the icon from the GUI sprite
 * cache and hooks the _removeElement hold control to clickInRemove, which passes this unit's model
 * back to the dialog. setAmount and modifyAmount both render the count through updateData.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUIBarrackProductionElemnt : MonoBehaviour 
{	
	private GUIBarrackDialog _barrackDialog;	
	private UnitModel _info;	
	private Image _graphic;	
	private TextMeshProUGUI _amountText;	
	/// <summary>
	/// Displayed count; for example modifyAmount(-1) on 3 shows "x2", and no lower bound is
	/// applied.
	/// </summary>
	private int _amount;    
	private Image _unlockButton;

    public GameObject _removeElement;

	public void init(GUIBarrackDialog parent, UnitModel info)
	{		
		_graphic = transform.Find("Graphic").GetComponent<Image>();
		_amountText = transform.Find("Amount").GetComponent<TextMeshProUGUI>();

		_barrackDialog = parent;

		Sprite sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(info.IconExportName);
		
		_graphic.sprite = sprite;
		
		gameObject.name = "Unit " + info.Name;
		_info = info;
        _removeElement.GetComponent<GUIHoldElement>().init(clickInRemove);
	}

	public void updateData(int amount)
	{
		_amount = amount;
		_amountText.text = "x" + _amount;
	}

	public void setAmount(int amount)
	{
		_amount = amount;
		updateData(_amount);
	}

	public void modifyAmount(int amountToAdd)
	{
		_amount += amountToAdd;
		updateData(_amount);
	}

	public int getAmount()
	{
		return _amount;
	}
		
	public void clickInRemove()
	{
		_barrackDialog.clickInRemove(_info);
	}	
}
