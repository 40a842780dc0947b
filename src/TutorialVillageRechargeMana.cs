using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tutorial step for mana: the mana counter comes back, the old man explains (texts of
/// "Village old guy 3 recharge mana") and the arrow points at the counter until the player has
/// recharged mana once (SpellHouse saves RECHARGE_MANA_FIRST_TIME); then the director is told.
/// </summary>
public class TutorialVillageRechargeMana : MonoBehaviour
{
	public enum Events
	{
		NONE,
		EVENT18
	}

	TutorialDirector _tutDir;

	[Header("Recharge mana button")]
	public Vector3 _arrowRechargeManaPosOffset;
	public Vector3 _arrowRechargeManaMovOffset;

	bool _event18;

	public Events _lastEvent;
	public Events _currentEvent;

	List<GameObject> _objectsToEnable;

	public void init()
	{
		_tutDir = GetComponent<TutorialDirector>();
	}

	public void startRechargeMana()
	{
		enabled = true;
		_event18 = true;
	}

	void Update()
	{
		if(!enabled)
			return;

		if(_event18 && SaveSys.existKey("RECHARGE_MANA_FIRST_TIME", string.Empty))
			_event18 = false;

		_currentEvent = _event18 ? Events.EVENT18 : Events.NONE;

		checkEvents();
		_lastEvent = _currentEvent;
	}

	public void checkEvents()
	{
		if(_lastEvent != _currentEvent)
		{
			if(_lastEvent == Events.EVENT18)
				finishEvent18();

			if(_currentEvent == Events.EVENT18)
				startEvent18();
		}
	}

	public void startEvent18()
	{
		showObjectHiddenWithName("ManaCounter");

		_tutDir.showOldGuyImage(true);
		_tutDir.showTextBox(true);
		_tutDir.showText(true);
		_tutDir.setText("Village old guy 3 recharge mana", 0.15f, false);

		GameObject manaCounter = GameObject.Find("ManaCounter");
		if(manaCounter != null)
		{
			_tutDir.setArrowScreenMovement(_arrowRechargeManaMovOffset);
			_tutDir.setArrowPosition(manaCounter.transform.position + _arrowRechargeManaPosOffset);
			_tutDir.setArrowFollow(true, "ManaCounter", _arrowRechargeManaPosOffset);
			_tutDir.showArrow(true);
		}
	}

	public void finishEvent18()
	{
		_tutDir.showArrow(false, 0f, true);
		_tutDir.showOldGuyImage(false);
		_tutDir.showTextBox(false);
		_tutDir.onFinishRechargeMana();
	}

	//######## GET & SET #########

	public Events getCurrentEvent()
	{
		return _currentEvent;
	}

	public void setGUIObjects(List<GameObject> guiObjects)
	{
		_objectsToEnable = guiObjects;
	}

	public List<GameObject> getGUIObjects()
	{
		return _objectsToEnable;
	}

	public void showObjectHiddenWithName(string name)
	{
		if(_objectsToEnable == null)
			return;
		for(int i = 0; i < _objectsToEnable.Count; i++)
		{
			if(_objectsToEnable[i].name == name)
			{
				_objectsToEnable[i].SetActive(true);
				_objectsToEnable.RemoveAt(i);
				return;
			}
		}
	}

	/// <summary>The arrow stops following the counter.</summary>
	public void finishAllTutorial()
	{
		if(_tutDir != null && _currentEvent == Events.EVENT18)
			_tutDir.setArrowFollow(false, null, Vector3.zero);
	}
}
