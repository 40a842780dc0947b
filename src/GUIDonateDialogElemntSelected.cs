/*
 * Shows one unit type already picked for donation, with its icon, level label and "X" count. Its
 * Remove child is a hold control that asks the donate dialog to take this unit model off the
 * selection.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class GUIDonateDialogElemntSelected : MonoBehaviour
{
    private GUIDonateTroopDialog _donateDialog;
    private UnitModel _info;
    private Image _background;
    private Image _graphic;
    private TextMeshProUGUI _level;
    private TextMeshProUGUI _numberUnits;
    private int numberUnit;
	
	public void init(GUIDonateTroopDialog donateDialog, GUIDonateTroopDialog.UnitCounter unitCounter)
	{		
		_background = GetComponent<Image>();
		_graphic = transform.Find("Graphic").GetComponent<Image>();
		_level = transform.Find ("LevelText").GetComponent<TextMeshProUGUI>();
		_numberUnits = transform.Find ("Number").GetComponent<TextMeshProUGUI> ();
		UnitModel item = BaseModel<UnitModel>.getByTID(unitCounter.tid, unitCounter.level);
		_donateDialog = donateDialog;
		Sprite sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(item.IconExportName);
		
		KeyValuePair<string, string> levelReplace = new KeyValuePair<string, string>("<level>", item.Level.ToString());

		_level.text = TextModel.findByNameAndReplaceLbs(TID.TID_UNIT_LEVEL_GUI, levelReplace);

		// This uses number, the amount picked, where the available-list element uses maxNumber.
		updateNumberUnit(unitCounter.number);
		
		_graphic.sprite = sprite;
		
		gameObject.name = "Unit " + item.Name;
		_info = item;

		transform.Find("Remove").GetComponent<GUIHoldElement>().init(clickInRemove);
	}
	
	public void updateNumberUnit(int newNumber)
	{
		// The count is only rendered here, and this element keeps no copy of it to change later.
		_numberUnits.text = "X" + newNumber.ToString();
	}
	
	private void clickInRemove()
	{
		_donateDialog.clickInRemoveUnit(_info);
	}
}
