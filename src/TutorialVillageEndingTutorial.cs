/*
 * Runs the closing step of the village tutorial. startEndTutorial arms one flag, Update maps it to
 * EVENT34, and checkEvents calls startEvent54 when that step begins and finishEvent54 when it
 * ends. Timers that toggle _clickable throttle clicks through nextText. When setText returns
 * false, the flag clears, and a short timer later the TutorialDirector finishes all tutorials.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialVillageEndingTutorial : MonoBehaviour
{
	public enum Events
	{
		NONE,
		EVENT34
	}

	TutorialDirector _tutDir;

	/// <summary>
	/// Selects EVENT34 while set; only nextText clears it.
	/// </summary>
	bool _event54;

	public Events _lastEvent;
	public Events _currentEvent;
	public float _timeToFinishTutorial;

	List<GameObject> _objectsToEnable;

	bool _clickable = true;

	public void init()
	{
		_tutDir = GetComponent<TutorialDirector>();
	}

	public void startEndTutorial()
	{
		enabled = true;
		
		_event54 = true;
	}

	void Update()
	{
		if(!enabled)
			return;

		// Check which event is next
		if(_event54)
			_currentEvent = Events.EVENT34;
		else
			_currentEvent = Events.NONE;
		
		// Check changes of events
		checkEvents();
		_lastEvent = _currentEvent;
	}

	public void checkEvents()
	{
		if(_lastEvent != _currentEvent)
		{
			// Finish of last event
			switch(_lastEvent)
			{
				case Events.EVENT34:
					finishEvent54();
					break;
			}

			// Start of actual event
			switch(_currentEvent)
			{
				case Events.EVENT34:
					startEvent54();
					break;

				case Events.NONE:
					noEvent();
					break;
			}
		}
	}

	public void startEvent54()
	{
		_tutDir.showBackground(true, 0.2f);

		if(!_tutDir.getTextBox().isVisible())
		{
			_tutDir.showText();
			_tutDir.showOldGuyImage(true, 0.5f);

			// Registers a 0.5 timer that calls startEvent54Delayed, which shows the first text.
			SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 0.5, new InvokeTimeFinish(startEvent54Delayed), 0.5f);
		}

		// Clicks stay blocked for 0.25 after the step starts, until a timer calls enableClickable.
		_clickable = false;
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 0.25, new InvokeTimeFinish(enableClickable), 0.25f);
	}

	public void startEvent54Delayed()
	{
		// Forces _clickable on so nextText passes its guard, then turns it off again.
		_clickable = true;
		nextText();
		_clickable = false;
	}

	public void finishEvent54()
	{
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 0.25, new InvokeTimeFinish(finishTutorialEndTutorial), 0.25f);
	}

	public void finishTutorialEndTutorial()
	{
		_tutDir.finishAllTutorial();
	}

	public void noEvent()
	{}

	//######## OTHERS #########

	public void nextText()
	{
		if(!_clickable)
			return;

		if(_event54)
		{
			// A false result from setText ends the step. The cleared flag makes Update pick NONE,
			// which runs finishEvent54 and, 0.25 later, finishAllTutorial.
			if(!_tutDir.setText("Finish tutorial 1", 0.15f, false))
				_event54 = false;
			else
			{
				_clickable = false;
				_tutDir.showTextBox();
				// Clicks stay locked for the text box's animation time.
				SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _tutDir.getTextBox().getAnimationTime(), new InvokeTimeFinish(enableClickable), _tutDir.getTextBox().getAnimationTime());
			}
		}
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

	//######## OTHERS #########

	public void showObjectHiddenWithName(string name)
	{
		bool found = false;
		for(int i = 0; !found && i < _objectsToEnable.Count; i++)
		{
			if(_objectsToEnable[i].name == name)
			{
				_objectsToEnable[i].SetActive(true);
				_objectsToEnable.RemoveAt(i);
				found = true;
			}
		}
	}

	private void disableClickable()
	{
		_clickable = false;
	}

	private void enableClickable()
	{
		_clickable = true;
	}
}
