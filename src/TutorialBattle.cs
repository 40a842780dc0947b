using UnityEngine;
using GarnoVik;

/// <summary>
/// The first step of the tutorial, the first battle: the caged old man talks (texts of
/// "Battle old guy 1" and "Battle old guy 2", one per click), the arrow and the hand show how to cast
/// the lightning spell until a spell is cast, he talks again ("Battle old guy 3"), the arrow and the
/// hand show how to spawn barbarians until a unit is spawned, and the battle runs to its end; then
/// the director is told (onFinishBattle). It runs only when the saved step is the battle.
/// </summary>
public class TutorialBattle : MonoBehaviour
{
	public enum Events
	{
		NONE,
		EVENT1,
		EVENT2,
		EVENT3,
		EVENT4,
		EVENT5,
		EVENT6
	}

	TutorialDirector _tutDir;

	[Header("Barbarian icon")]
	public Vector3 _arrowPosOnBarbarianIcon;
	public Vector3 _arrowMovOnBarbarianIcon;

	[Header("Lighting spell")]
	public Vector3 _arrowPosOnLightingSpell;
	public Vector3 _arrowMovOnLightingSpell;

	bool _event1;
	bool _event2;
	bool _event3;
	bool _event4;
	bool _event5;
	bool _event6;

	public Events _lastEvent;
	public Events _currentEvent;

	bool _clickable = true;
	BattleController _battleController;

	public void init()
	{
		_tutDir = GetComponent<TutorialDirector>();
	}

	public void startBattle()
	{
		// Prepared (init) only when the tutorial starts at the battle; the director also calls this
		// when a later step's village loads.
		if(_tutDir == null || _tutDir.getState() != TutorialDirector.TutorialStates.battle)
			return;

		enabled = true;
		_event1 = _event2 = _event3 = _event4 = _event5 = _event6 = true;

		BattleMapGameEntity.SpellSpawnEvent += onSpellSpawn;
		BattleMapGameEntity.UnitPostSpawnEvent += onUnitSpawn;
		BattleManager attack = Singleton<BattleMap>.Instance.getAttackManager();
		if(attack != null)
		{
			_battleController = attack.getBattleController();
			_battleController.OnEndBattle += onEndBattle;
		}
	}

	void Update()
	{
		if(!enabled)
			return;

		if(_event1)
			_currentEvent = Events.EVENT1;
		else if(_event2)
			_currentEvent = Events.EVENT2;
		else if(_event3)
			_currentEvent = Events.EVENT3;
		else if(_event4)
			_currentEvent = Events.EVENT4;
		else if(_event5)
			_currentEvent = Events.EVENT5;
		else if(_event6)
			_currentEvent = Events.EVENT6;
		else
			_currentEvent = Events.NONE;

		checkEvents();
		_lastEvent = _currentEvent;
	}

	public void checkEvents()
	{
		if(_lastEvent == _currentEvent)
			return;

		switch(_lastEvent)
		{
			case Events.EVENT1:
			case Events.EVENT2:
			case Events.EVENT4:
				finishTalk();
				break;
			case Events.EVENT3:
			case Events.EVENT5:
				finishHint();
				break;
		}

		switch(_currentEvent)
		{
			case Events.EVENT1:
			case Events.EVENT2:
			case Events.EVENT4:
				startTalk();
				break;
			case Events.EVENT3:
				startHint(_arrowPosOnLightingSpell, _arrowMovOnLightingSpell);
				break;
			case Events.EVENT5:
				startHint(_arrowPosOnBarbarianIcon, _arrowMovOnBarbarianIcon);
				break;
			case Events.NONE:
				finishTutorialBattle();
				break;
		}
	}

	public void startTalk()
	{
		_tutDir.showBackground(true);
		_tutDir.showOldGuyCagedImage(true);
		_tutDir.showTextBox(true);
		_tutDir.showText(true);
		nextText();
	}

	public void finishTalk()
	{
		_tutDir.showOldGuyCagedImage(false);
		_tutDir.showTextBox(false);
		_tutDir.showBackground(false);
	}

	/// <summary>The screen arrow on the icon to use and the hand showing how (TutorialGUIHand reads the event).</summary>
	public void startHint(Vector3 arrowPos, Vector3 arrowMov)
	{
		_tutDir.setArrowScreenMovement(arrowMov);
		_tutDir.setArrowPosition(arrowPos);
		_tutDir.showArrow(true);
		_tutDir.setHandPosition(arrowPos);
		_tutDir.showHand(true);
		_tutDir.startHandAnimation();
	}

	public void finishHint()
	{
		_tutDir.showArrow(false, 0f, true);
		_tutDir.showHand(false);
	}

	/// <summary>
	/// The next text of the talk going on; when it has none, the talk ends. Clicks are blocked while
	/// the text box animates, so one tap moves on one text.
	/// </summary>
	public void nextText()
	{
		if(!_clickable)
			return;

		string talk;
		if(_event1)
			talk = "Battle old guy 1";
		else if(_event2)
			talk = "Battle old guy 2";
		else if(_event3 == false && _event4)
			talk = "Battle old guy 3";
		else
			return;

		if(!_tutDir.setText(talk, 0.15f, false))
		{
			if(_event1)
				_event1 = false;
			else if(_event2)
				_event2 = false;
			else
				_event4 = false;
			return;
		}
		_clickable = false;
		float time = _tutDir.getTextBox().getAnimationTime();
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), time, new InvokeTimeFinish(enableClickable), time);
	}

	private void enableClickable()
	{
		_clickable = true;
	}

	private void onSpellSpawn(Spell spell)
	{
		if(_currentEvent == Events.EVENT3)
			_event3 = false;
	}

	private void onUnitSpawn(Unit unit)
	{
		if(_currentEvent == Events.EVENT5)
			_event5 = false;
	}

	private void onEndBattle()
	{
		_event1 = _event2 = _event3 = _event4 = _event5 = _event6 = false;
	}

	/// <summary>The battle is over: the hints go and the director moves on to the world map.</summary>
	public void finishTutorialBattle()
	{
		BattleMapGameEntity.SpellSpawnEvent -= onSpellSpawn;
		BattleMapGameEntity.UnitPostSpawnEvent -= onUnitSpawn;
		if(_battleController != null)
			_battleController.OnEndBattle -= onEndBattle;
		_battleController = null;
		_tutDir.hideAll(false);
		_tutDir.onFinishBattle();
	}

	public Events getCurrentEvent()
	{
		return _currentEvent;
	}

	void OnDestroy()
	{
		BattleMapGameEntity.SpellSpawnEvent -= onSpellSpawn;
		BattleMapGameEntity.UnitPostSpawnEvent -= onUnitSpawn;
	}
}
