/*
 * Shows one unit type the player can donate, built from a counter holding type, level and amounts.
 * init loads the model for that type and level and sets the icon, the level label and the "X"
 * count. It also makes the whole element a hold control that sends the model to the donate dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class GUIDonateDialogElemnt : MonoBehaviour
{	
	private GUIDonateTroopDialog _donateDialog;	
	private UnitModel _info;	
	private Image _background;	
	private Image _graphic;	
	private TextMeshProUGUI _level;	
	private TextMeshProUGUI _numberUnits;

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
		_level.text = TextModel.findByNameAndReplaceLbs(TID.TID_UNIT_LEVEL_GUI, levelReplace);

		// This shows maxNumber, the amount available, not the amount picked.
		updateNumberUnits(unitCounter.maxNumber);
		
		_graphic.sprite = sprite;
		
		gameObject.name = "Unit " + item.Name;
		_info = item;
		GetComponent<GUIHoldElement>().init(clickInElement);

		// The element is greyed when the unit's first-level data forbids donating, but it still
		// reacts to holds.
		if (!_info.getBMFirstLevel(_info.getTID()).CanDonate)
		{
			_background.color = Color.gray;
		}
		else
		{
			_background.color = Color.white;
		}
	}

	public void updateNumberUnits(int newNumber)
	{
		_numberUnits.text = "X" + newNumber;
	}

	public void clickInElement()
	{
		_donateDialog.clickInUnit(_info);
	}	
}
