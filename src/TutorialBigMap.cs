using UnityEngine;

/// <summary>
/// Tutorial step on the world map after the first battle: once the map is shown, the old man (on
/// the right) thanks the player and, a few seconds later, tells him to go home (texts of
/// "Map old guy 1"), while the arrow points at the home button. The home button (GUIManager) tells
/// the director, which ends this step (finishTutorial) and starts the village steps.
/// </summary>
public class TutorialBigMap : MonoBehaviour
{
	public enum Events
	{
		NONE,
		EVENT7
	}

	TutorialDirector _tutDir;

	[Header("Home button")]
	public Vector3 _offsetHomeArrow;
	public float _secondsPerText = 3f;

	bool _event7;
	int _invokeId;

	public Events _lastEvent;
	public Events _currentEvent;

	public void init()
	{
		_tutDir = GetComponent<TutorialDirector>();
	}

	public void startBigMap()
	{
		enabled = true;
		_event7 = true;
	}

	void Update()
	{
		if(!enabled)
			return;

		_currentEvent = _event7 && Singleton<SceneManager>.Instance.isBigMapScene() ? Events.EVENT7 : Events.NONE;

		if(_lastEvent != _currentEvent)
		{
			if(_lastEvent == Events.EVENT7)
				finishEvent7();
			if(_currentEvent == Events.EVENT7)
				startEvent7();
		}
		_lastEvent = _currentEvent;
	}

	public void startEvent7()
	{
		_tutDir.showOldGuyRightImage(true);
		_tutDir.showTextBoxRight(true);
		_tutDir.showTextRight(true);
		nextText();

		GameObject home = GameObject.Find("HomeButton");
		if(home != null)
		{
			_tutDir.setArrowPosition(home.transform.position + _offsetHomeArrow);
			_tutDir.setArrowFollow(true, "HomeButton", _offsetHomeArrow);
			_tutDir.showArrow(true);
		}
	}

	public void finishEvent7()
	{
		SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
		_tutDir.setArrowFollow(false, null, Vector3.zero);
		_tutDir.showArrow(false, 0f, true);
		_tutDir.showOldGuyRightImage(false);
		_tutDir.showTextBoxRight(false);
	}

	/// <summary>Shows the next text of the map talk, each for _secondsPerText, until there is none.</summary>
	public void nextText()
	{
		if(_tutDir.setText("Map old guy 1", 0f, true))
			_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _secondsPerText, new InvokeTimeFinish(nextText), _secondsPerText).id;
	}

	/// <summary>
	/// The player goes home: the running step ends and the tutorial resumes in the village from now on.
	/// When the step is not running (a later step was resumed) nothing changes.
	/// </summary>
	public void finishTutorial()
	{
		if(!enabled)
			return;
		_event7 = false;
		if(_lastEvent == Events.EVENT7)
			finishEvent7();
		_lastEvent = _currentEvent = Events.NONE;
		enabled = false;
		SaveSys.setString("TUTURIAL_STEPS", ((int)TutorialDirector.TutorialStates.village).ToString(), SaveSys.Mode.LocalGoogleCloud);
	}
}
