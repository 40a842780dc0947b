/*
 * Shows one unit entry in an info dialog that lists units. updateData stores the unit's TID, level
 * and amount, sets the icon and level label from the unit model, and makes the Remove child a hold
 * control. Removal is reported to the dialog by TID and level rather than by model.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class GUIItemAtInfo : MonoBehaviour
{		
	private IInfoDialogWithUnits _infoDialogWithUnits;	
	private TID _tid;	
	private int _level;	
	private int _amount;	
	public void updateData(IInfoDialogWithUnits armyCampDialog,TID TID, int amount, int level)
	{
		_infoDialogWithUnits = armyCampDialog;		
		
		_tid = TID;
		_level = level;		
		_amount = amount;
		
		transform.Find("Remove").GetComponent<GUIHoldElement>().init(removeUnit);				
		
		setText("X" + amount.ToString());
		
		Sprite sprite = null;		
		
		ICommonModel item = BaseModel<UnitModel>.getByTID(TID, level);
		
		sprite = item.getUISprite();
		
		transform.Find("Image").GetComponent<Image>().sprite = sprite;

		KeyValuePair<string, string> levelReplace = new KeyValuePair<string, string>("<level>", item.getLevel().ToString());

		string _levelText = TextModel.findByNameAndReplaceLbs(global::TID.TID_UNIT_LEVEL_GUI, levelReplace);

		transform.Find ("LevelText").GetComponent<TextMeshProUGUI> ().text = _levelText;
	}		
	
	public void modifyAmount(int modification)
	{
		// Adjusts the stored amount; for example, 5 with -2 shows "X3", and no lower bound is
		// applied.
		_amount += modification;
		setText("X" + _amount);
	}
	
	public void setText(string text)
	{
		// AmountText is looked up on every call rather than cached.
		transform.Find ("AmountText").GetComponent <TextMeshProUGUI>().text = text;
	}

	public void setTextColor(Color color)
	{
		transform.Find("AmountText").GetComponent<TextMeshProUGUI>().color = color;
	}

	public void removeUnit ()
    {
		_infoDialogWithUnits.removeUnit (_tid, _level);
	}
	
	public int getAmount()
	{
		return _amount;
	}	
}
