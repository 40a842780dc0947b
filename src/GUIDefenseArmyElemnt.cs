/*
 * Shows one selectable unit in the defense army dialog and reports clicks to it. init caches the
 * child widgets and the unit model and starts unselected. updateData compares the unit's unlock
 * level with the building level, greys out locked units, marks the unit already assigned to the
 * defense army, and fills in the population limit and level label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class GUIDefenseArmyElemnt : MonoBehaviour
{	
	private UnitModel _unitInfo;		
	private GUIDefenseArmyDialog _defenseArmyDialog;		
	private Image _bgSelected;    	
	private Image _backGround;	
	private Image _unitImage;	
	private TextMeshProUGUI _level;	
	private Image _poblationImage;	
	private TextMeshProUGUI _poblation;	
	private TextMeshProUGUI _levelRequired;	
	private TextMeshProUGUI _alreadyChoosen;	
	private Image _downImage;	
	private DefenseArmy _defenseArmy;	
    public void init(GUIDefenseArmyDialog parent, UnitModel info)
    {
		_defenseArmyDialog = parent;
		_unitInfo = info;
        _bgSelected = GetComponent<Image>();
		_backGround = transform.Find("BG").GetComponent<Image>();
		_unitImage = transform.Find("UnitImage").GetComponent<Image>();
		_unitImage.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(info.IconExportName);
		_poblationImage = transform.Find("PoblationImage").GetComponent<Image>();
		_poblation = transform.Find("Poblation").GetComponent<TextMeshProUGUI>();
		_levelRequired = transform.Find("LevelRequired").GetComponent<TextMeshProUGUI>();
		_level = transform.Find("Level").GetComponent<TextMeshProUGUI>();
		_alreadyChoosen = transform.Find("AlreadyChoosen").GetComponent<TextMeshProUGUI>();
		_downImage = transform.Find("downImage").GetComponent<Image>();
        setSelected(false);        
    }

    public void updateData(BattleMapGameEntity entity)
	{
		// The entity must be a DefenseArmy, because the cast throws otherwise.
		_defenseArmy = (DefenseArmy) entity;

		// The unit is locked when its BuildingUnlockLevel is above the building level, for example
		// unlock level 3 on a level 2 building.
		bool block = _unitInfo.BuildingUnlockLevel > entity.getCommonModel().getLevel();

		// setChoosen runs before blockLevel, so for a locked unit blockLevel's hiding of the
		// population and chosen widgets wins. Locked units are never shown as chosen.
		setChoosen(!block && _defenseArmy.getUnitModel().TID == _unitInfo.TID);

		blockLevel(block);

		DefenseArmyLevelModel defenseArmyLevelModel = BaseModel<DefenseArmyLevelModel>.FindByName(entity.getCommonModel().getLevel().ToString(), 1);
		
		// The limit comes from the level row that matches the building's level, and it is written
		// even when those widgets are hidden.
		int maxTroopsAllowed = defenseArmyLevelModel.getMaxUnits(_unitInfo.Name);
		
		_poblation.text = maxTroopsAllowed.ToString();

		int level = _unitInfo.Level;
		
		KeyValuePair<string, string> levelReplace = new KeyValuePair<string, string>("<level>", level.ToString());
		
		_level.text = TextModel.findByNameAndReplaceLbs(TID.TID_UNIT_LEVEL_GUI, levelReplace);
	}		
	
	public void blockButton(bool block)
	{
	}

	public void blockLevel(bool block)
	{
		if (block)
		{
			setChoosen(false);
			// Locked look: a grey-blue background, with the unit icon dimmed to 60 percent.
			_backGround.color = new Vector4(0.5764f, 0.6039f, 0.66666f, 1f);
			 
			KeyValuePair<string, string> levelReplace = new KeyValuePair<string, string>("<level>", _unitInfo.BuildingUnlockLevel.ToString());
			
			_levelRequired.text = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_DEF_ARMY_DIALOG_LEVEL_REQUIRED, levelReplace);
			
			_poblation.gameObject.SetActive(false);
			_poblationImage.gameObject.SetActive(false);
			_level.gameObject.SetActive(false);
			_alreadyChoosen.gameObject.SetActive(false);
			_downImage.gameObject.SetActive(false);
			
			_unitImage.color = Vector4.one * 0.6f;
		}
		else
		{
			// Unlocked: this restores colours and shows the level text, while the population and
			// chosen widgets keep the state setChoosen gave them.
			_backGround.color = Color.white;
			_level.gameObject.SetActive(true);
			_levelRequired.gameObject.SetActive(false);
			_unitImage.color = Vector4.one;
		}
	}

    public void setChoosen(bool choosen)
    {
        if (choosen)
		{
			_alreadyChoosen.gameObject.SetActive(true);
			_poblationImage.gameObject.SetActive(false);
			_poblation.gameObject.SetActive(false);
		}
		else
		{
			_alreadyChoosen.gameObject.SetActive(false);
			_poblationImage.gameObject.SetActive(true);
			_poblation.gameObject.SetActive(true);
		}
    }

    public void setSelected(bool selected)
    {		
		// Selection is shown by enabling the Image on this object itself.
		_bgSelected.enabled = selected;			
    }
	
	public void clickInButton()
	{
		_defenseArmyDialog.clickInUnit (_unitInfo);	
	}

    public void clickInInfo()
    {
        _defenseArmyDialog.clickInInfo (_unitInfo);	
    }

	public UnitModel getUnitModel ()
	{
		return _unitInfo;
	}
}
