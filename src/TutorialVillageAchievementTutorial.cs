/*
 * Runs the achievement step of the village tutorial as a per-frame state machine. startAchievement
 * arms two step flags and caches the achievement dialog. Update then picks the current step from
 * those flags and the dialog's state, and checkEvents runs the previous step's finish handler and
 * the new step's start handler whenever they differ. Step 55 points an arrow at the achievements
 * button until the dialog opens; step 56 lasts while the dialog is hiding, and leaving it reports
 * completion to the TutorialDirector. init and setGUIObjects must run before step 55 starts.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialVillageAchievementTutorial : MonoBehaviour
{
	public enum Events
	{
		NONE,
		EVENT55,
		EVENT56
	}

	TutorialDirector _tutDir;

	bool _event55;
	bool _event56;

	public Events _lastEvent;
	public Events _currentEvent;
	public float _timeToFinishTutorial;

	/// <summary>
	/// Objects kept hidden for the tutorial. showObjectHiddenWithName re-activates an entry and
	/// removes it, and step 55 adds the shop button it hides.
	/// </summary>
	List<GameObject> _objectsToEnable;

	GUIElement _achievementDialog;

	bool _clickable = true;

	public void init()
	{
		_tutDir = GetComponent<TutorialDirector>();
	}

	public void startAchievement()
	{
		enabled = true;
		_event55 = true;
		_event56 = true;

		_achievementDialog = Singleton<GUIManager>.Instance.getGUIElementyByName("AchievementDialog");
	}

	void Update()
	{
		if(!enabled)
			return;

		// Step 55 ends for good once the dialog is open. After that, step 56 is chosen only while
		// the dialog is hiding; otherwise the step is NONE.
		if(_event55 && _achievementDialog.isActiveAndEnabled)
			_event55 = false;

		// Check which event is next
		if(_event55)
			_currentEvent = Events.EVENT55;
		else if(_event56 && _achievementDialog.isHiding())
			_currentEvent = Events.EVENT56;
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
				case Events.EVENT55:
					finishEvent55();
					break;

				case Events.EVENT56:
					finishEvent56();
					break;
			}

			// Start of actual event
			switch(_currentEvent)
			{
				case Events.EVENT55:
					startEvent55();
					break;

				case Events.EVENT56:
					startEvent56();
					break;

				case Events.NONE:
					noEvent();
					break;
			}
		}
	}

	public void startEvent55()
	{
		// Show the baground for the mission text
		if(!_tutDir.getTextBoxRight().isVisible())
		{
			_tutDir.showTextRight();
			_tutDir.showOldGuyRightImage();
			_tutDir.showTextBoxRight();

			nextText();
		}

		// Hide the shopButton
		GameObject shopButton = GameObject.Find("ShopButton");
		if(shopButton != null)
		{
			shopButton.SetActive(false);
			_objectsToEnable.Add(shopButton);
		}

		// Show the Achievements button
		showObjectHiddenWithName("AchievementsButton");

		// Move the arrow to the start
		Transform achievements = GameObject.Find("AchievementsButton").transform;

		// Places the arrow 0.7 of the button's scaled width to its right. The vertical term is
		// multiplied by zero, so a 100-unit-wide button at scale 1 gives an offset of (70, 0, 0).
		Vector3 posOffset = (Vector3.right * achievements.lossyScale.x * achievements.GetComponent<RectTransform>().sizeDelta.x * 0.7f) + 
							(-Vector3.up * achievements.lossyScale.y * achievements.GetComponent<RectTransform>().sizeDelta.y * 0.00f); 
		Vector2 movOffset = new Vector2(30f, -30f);

		_tutDir.setArrowScreenMovement(movOffset);
		_tutDir.setArrowFollow(true, "AchievementsButton", posOffset);

		// Rotate arrow
		_tutDir.getArrow().transform.localRotation = Quaternion.Euler(Vector3.forward * -135f);

		// Show the arrow
		_tutDir.showArrow(true);
	}

	public void finishEvent55()
	{
		_tutDir.showOldGuyRightImage(false);
		_tutDir.showTextBoxRight(false);

		// Hide the arrow
		_tutDir.showArrow(false, 0f, true);

		// Unrotate arrow
		_tutDir.getArrow().transform.localRotation = Quaternion.Euler(Vector3.zero);

		// Unmove arrow
		Vector2 movOffset = new Vector2(0f, 30f);
		_tutDir.setArrowScreenMovement(movOffset);
	}

	public void startEvent56()
	{}

	public void finishEvent56()
	{
		// Clearing the flag keeps step 56 from being chosen again, so completion is reported once,
		// when the dialog stops hiding.
		_event56 = false;

		_tutDir.onFinishAchievement();
	}

	public void noEvent()
	{}

	//######## OTHERS #########

	public void nextText()
	{
		if(!_clickable)
			return;

		if(_event55)
		{
			_tutDir.setText("Village old guy 6 Achievements", 0.15f, true);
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
		// Stops at the first object with a matching name; a name not in the list does nothing.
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
