using UnityEngine;
using TMPro;

/// <summary>
/// Purpose: Attach to dialog object 
/// </summary>
public class GUIBuildingDialog : GUIElement {

	//dialog type
	//note: order is the key
	public enum DIALOG_TYPE
	{
		/// <summary>
		/// Unity saves _type as its integer, so inserting or reordering entries changes the dialog
		/// type of existing objects.
		/// </summary>
		CONFIG,
		INFO,
		UPGRADE,
		BARRACK,
		DEFENSE_ARMY,
		TOWN_HALL,
		SPELL,
		ARMORY,
		ARMY_CAMP,
		RESEARCH_LAB,
        REPAIR
	}
	
	public DIALOG_TYPE 	_type;	//dialog type	

	protected TextMeshProUGUI	_headerText;
	
	protected GUIBuildingDialogManager _GUIDialogManager;
	protected Requirements			   _requirement;
	protected BattleMapGameEntity	   _bmEntity;
	
	protected override void Awake()
	{
		base.Awake();
		_GUIDialogManager = GetComponentInParent<GUIBuildingDialogManager>();
		_requirement = Requirements.Instance;

		//note: that shared item info needs no header to set
		if(_type != DIALOG_TYPE.CONFIG)
		{
			//note: only dialogs with a little header needs following code
			var header = transform.Find("Dialog/Header/Text/Text");
			// Without this child path, _headerText stays null.
			if(header != null)
			{
				_headerText = header.GetComponent<TextMeshProUGUI>();
			}
		}
		
	}
	
	
	//update with the data of entity
	public virtual void updateData(BattleMapGameEntity entity)
	{
		_bmEntity = entity; 
	}
	
	public override void hide()
	{
		base.hide();
	}
	
	//getters
	public DIALOG_TYPE  getDialogType()
	{
		return _type;
	}
	
	protected virtual void onDisable() 
	{
		if (_GUIManager)
		{
		    _GUIManager.hideDialog();
		}    
	}
	
	/// <summary>
	/// Unity calls this private message; it forwards to the virtual onDisable so subclasses can
	/// override it.
	/// </summary>
	private void OnDisable () 
	{
		onDisable();
	}

}
