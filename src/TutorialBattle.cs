using UnityEngine;
using GarnoVik;

/// <summary>
/// The first step of the tutorial, the first battle. The player's village is not loaded for it
/// (GameStateVP400): once the game has started (the world map and the socket are there), the
/// tutorial's army (_unitCount of _unitTID) marches from the village to the nearest tutorial camp
/// (TID_BIG_MAP_NODE_PVE_TUTORIAL) and, as it arrives, the attack there opens, with _spellTID equipped
/// and the mana for one cast. In the attack the caged old man talks (texts of
/// "Battle old guy 1" and "Battle old guy 2", one per click), the arrow and the hand show how to cast
/// the spell until a spell is cast, he talks again ("Battle old guy 3"), the arrow and the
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

	[Header("The first battle's army and spell")]
	public TID _unitTID = TID.TID_FOOTMAN;
	public int _unitCount = 10;
	public TID _spellTID = TID.TID_SPELL_FREEZE;

	bool _clickable = true;
	bool _gameStarted;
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
		// The HUD that later steps teach stays hidden, and is shown again when the tutorial ends.
		_tutDir.hideGUIElements((int)TutorialDirector.TutorialStates.battle);
		Singleton<GarnoVik.Loading.StartGameFlow>.Instance.OnTaskCountChanged += onStartTaskDone;
	}

	private void onStartTaskDone(short tasksTodoCount, short tasksDoneCount)
	{
		if(tasksDoneCount < tasksTodoCount)
			return;
		Singleton<GarnoVik.Loading.StartGameFlow>.Instance.OnTaskCountChanged -= onStartTaskDone;
		_gameStarted = true;
	}

	/// <summary>
	/// Sends the army to the camp, then opens the attack there once it waits at it. After a new start the army
	/// may be on its way already (the server's moves): there, or back home to be sent again.
	/// </summary>
	private void goToBattle()
	{
		if(!_gameStarted || Singleton<SceneManager>.Instance.isLoadingScene())
			return;
		Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
		BigMapUnitMoveInfo move = p.getAttackSys().getMoveInfo();
		if(move == null)
		{
			Point home = p.getPlayerInfo().getMapCell();
			BigMapNodeInfo camp = null;
			foreach(BigMapGraphNode node in Singleton<BigMap>.Instance.getGraph().getNodes())
			{
				BigMapNodeInfo info = node.getBigMapNodeInfo();
				if(info.model.TID == TID.TID_BIG_MAP_NODE_PVE_TUTORIAL && (camp == null ||
				   BigMapNodeExtensions.distance(home, info.cell, 1f) < BigMapNodeExtensions.distance(home, camp.cell, 1f)))
					camp = info;
			}
			if(camp == null)
				return;
			UnitProfiles army = new UnitProfiles();
			army.addUnits(_unitTID, p.getReserachInfo().getLevel(_unitTID), _unitCount);
			p.getAttackSys().sendUnitsToDest(camp.ID, camp.cell, army, null, BigMapMoveInfo.Action.WaitThenReturn);
			return;
		}
		BigMapNodeInfo at = Singleton<BigMap>.Instance.getGraph().getNodeInfo(move.nodeDestinationID);
		if(at == null || move.moveState != BigMapMoveInfo.MoveState.WaitAtDest)
			return;
		p.getSpellEquipped().equipSpell(_spellTID, 0, false);
		int level = p.getReserachInfo().getLevel(_spellTID);
		p.getResourceM().setCurrentValue(EResource.MANA, BaseModel<SpellModel>.getByTID(_spellTID, level).ManaCost);
		Singleton<BigMap>.Instance.setLastVisitedNodeInfo(at);
		PVEBigMapNodeSelected.enterBattleMap(at, EScene.Attack);
	}

	void Update()
	{
		if(!enabled)
			return;
		if(!Singleton<SceneManager>.Instance.isAttack() || Singleton<SceneManager>.Instance.isLoadingScene())
		{
			goToBattle();
			return;
		}
		if(_battleController == null)
		{
			_battleController = Singleton<BattleMap>.Instance.getAttackManager().getBattleController();
			_battleController.OnEndBattle += onEndBattle;
			BattleMapGameEntity.SpellSpawnEvent += onSpellSpawn;
			BattleMapGameEntity.UnitPostSpawnEvent += onUnitSpawn;
		}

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
				// The second talk goes on in the box of the first (hiding fades out after a delay).
				if(_currentEvent != Events.EVENT2)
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
