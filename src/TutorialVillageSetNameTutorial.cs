using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tutorial step for the village's name: the old man asks for a name (texts of "Finish tutorial 1",
/// one per click), then the name dialog opens; once it has closed on an accepted name the director
/// is told (onFinishSetName), which sends the name.
/// </summary>
public class TutorialVillageSetNameTutorial : MonoBehaviour
{
	public enum Events
	{
		NONE,
		EVENT33,
		EVENT34
	}

	TutorialDirector _tutDir;

	bool _event33;
	bool _event34;

	public Events _lastEvent;
	public Events _currentEvent;

	List<GameObject> _objectsToEnable;

	bool _clickable = true;

	public void init()
	{
		_tutDir = GetComponent<TutorialDirector>();
	}

	public void startSetName()
	{
		enabled = true;
		_event33 = true;
		_event34 = true;
	}

	void Update()
	{
		if(!enabled)
			return;

		// The dialog step ends when the dialog it opened has closed on an accepted name.
		if(_lastEvent == Events.EVENT34 && _tutDir.getTutorialSetNameDialog().isNameAccepted())
			_event34 = false;

		if(_event33)
			_currentEvent = Events.EVENT33;
		else if(_event34)
			_currentEvent = Events.EVENT34;
		else
			_currentEvent = Events.NONE;

		checkEvents();
		_lastEvent = _currentEvent;
	}

	public void checkEvents()
	{
		if(_lastEvent != _currentEvent)
		{
			switch(_lastEvent)
			{
				case Events.EVENT33:
					finishEvent33();
					break;

				case Events.EVENT34:
					finishEvent34();
					break;
			}

			switch(_currentEvent)
			{
				case Events.EVENT33:
					startEvent33();
					break;

				case Events.EVENT34:
					startEvent34();
					break;
			}
		}
	}

	public void startEvent33()
	{
		_tutDir.showBackground(true);
		_tutDir.showOldGuyImage(true);
		_tutDir.showTextBox(true);
		_tutDir.showText(true);
		nextText();
	}

	public void finishEvent33()
	{
		_tutDir.showOldGuyImage(false);
		_tutDir.showTextBox(false);
		_tutDir.showBackground(false);
	}

	public void startEvent34()
	{
		_tutDir.getTutorialSetNameDialog().show(true);
	}

	public void finishEvent34()
	{
		enabled = false;
		_tutDir.onFinishSetName();
	}

	//######## OTHERS #########

	/// <summary>
	/// Shows the next text; when there is none the talk ends and the dialog opens. Clicks are
	/// blocked while the text box animates, so one tap moves on one text.
	/// </summary>
	public void nextText()
	{
		if(!_clickable || !_event33)
			return;

		if(!_tutDir.setText("Finish tutorial 1", 0.15f, false))
		{
			_event33 = false;
			return;
		}
		_clickable = false;
		float time = _tutDir.getTextBox().getAnimationTime();
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), time, new InvokeTimeFinish(enableClickable), time);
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

	private void enableClickable()
	{
		_clickable = true;
	}
}
