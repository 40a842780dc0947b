/*
 * Runs the train-army stage of the village tutorial as a chain of steps, each started and finished
 * as game state changes. startTrainArmy arms the step flags. Each Update then samples caravan,
 * population, barrack selection, production and barrack dialog state, and picks the
 * highest-priority armed step whose conditions hold. When the choice changes, checkEvents calls
 * the previous step's finish method and then the new one's start method. Steps point arrows, a
 * hand and text at buildings and buttons through the TutorialDirector, and several schedule
 * GlobalTimePlanner callbacks that reschedule themselves until a button or animation is ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialVillageTrainArmy : MonoBehaviour {

	/// <summary>
	/// Steps in priority order; Update picks the first one whose flag and conditions hold, and NONE
	/// means no step applies this frame.
	/// </summary>
	public enum Events {
		NONE     = 0,
		EVENT09  = 1,
		EVENT10   = 2,
		EVENT11  = 3,
		EVENT12  = 4,
		EVENT13  = 5,
		EVENT14  = 6,
		EVENT15  = 7,
		EVENT16  = 8,
		EVENT17  = 9,
	}

	
	private TutorialDirector _tutDir;

	[Header("battle info")]
	public Vector3 _arrowWorldOffset;
	public Vector3 _arrowScreenOffset;

	[Header("Caravan offsets")]
	public Vector3 _arrowPosOnCaravanOffset;
	public Vector3 _arrowMovOnCaravanOffset;

	[Header("Barrack offsets")]
	public Vector3 _arrowPosOnBarrackOffset;
	public Vector3 _arrowMovOnBarrackOffset;
	public Vector3 _handScreenOffsetOnBarrackOffset;

	[Header("Text over Barbarian button offsets")]
	public Vector3 _posTextBarbarianButtonOffset;

	[Header("Barbarian button offsets")]
	public Vector3 _arrowPosOnBarbarianButton;

	[Header("Finish Now offsets")]
	public Vector3 _arrowPosOnFinishNowButton;

	/// <summary>
	/// Arming flags set by startTrainArmy; a step can only be chosen while its flag is true. This
	/// class clears only _event09, _event10, _event11 and _event15, so the other steps stay
	/// selectable whenever their conditions hold.
	/// </summary>
	private bool _event09;
	private bool _event10;
	private bool _event11;
	private bool _event12;
	private bool _event13;
	private bool _event14;
	private bool _event15;
	private bool _event16;
	private bool _event17;

	/// <summary>
	/// _lastEvent holds the step chosen in the previous frame so checkEvents can detect a change.
	/// </summary>
	public Events _lastEvent;
	public Events _currentEvent;

	List<GameObject> _objectsToEnable;

	GUIBuildingButtonsManager _buttonsManager;
	Barrack _barrack;
	GUIBarrackDialog _barrackDialog;
	GameObject _barrackFinishNowButton;
	GameObject _barrackBarbarianButton;
	GameObject _barrackRemoveOneBarbarianButton;
	/// <summary>
	/// Set only by finishEvent11; EVENT12 cannot be chosen before it.
	/// </summary>
	bool _barrackButtonsEnabled;

	string _lastText;
	/// <summary>
	/// True while the text box has been hidden because a popup opened.
	/// </summary>
	bool _hideForPopUp;

	/// <summary>
	/// GameObject name of the train button for the first unit model whose UnitType is "Attack",
	/// built as "Unit " plus its name; stays null if no model matches.
	/// </summary>
	string unitNameBtn;
	bool _alreadySentEvent;
	/// <summary>
	/// Id of the most recently scheduled planner callback; each scheduling overwrites it, so only
	/// the latest one can be unregistered.
	/// </summary>
	int _invokeId;

	/// <summary>
	/// Must run before startTrainArmy, since Update and the step methods use _tutDir and
	/// unitNameBtn.
	/// </summary>
	public void init() {
		_tutDir = GetComponent<TutorialDirector>();

		setupUnitUseInBarrack ();
	}

	void setupUnitUseInBarrack () {

		IList<UnitModel> allUnits = BaseModel<UnitModel>.getAllExcelRows ();
		for (int i = 0; i < allUnits.Count; i++) {
			UnitModel auxModel = allUnits[i];
			if (System.String.IsNullOrEmpty(auxModel.UnitType))
				continue;
			if (auxModel.UnitType.CompareTo("Attack") == 0) {
				unitNameBtn = "Unit " + auxModel.Name;
				break;
			}
		}
	}

	void onBattleMapSceneWasLoaded() {
	}

	/// <summary>
	/// Re-arms every step and closes the barrack button gate, so the next frame chooses EVENT09.
	/// </summary>
	public void startTrainArmy() {
		this.enabled = true;
		
		_event09 = true;
		_event10 = true;
		_event11 = true;
		_event12 = true;
		_event13 = true;
		_event14 = true;
		_event15 = true;
		_event16 = true;
		_event17 = true;

		_barrackButtonsEnabled = false;
	}

	void Update () {
		if (!enabled)
			return;
		
		bool caravanGone = false;
		bool caravanRemoving = false;
		// Despite the starting value, this becomes true only while current population is below the
		// maximum, meaning there is room to train more.
		bool poblationFull = true;
		bool dialogShowed = false;
		bool unitsInProduction = false;
		bool finishEventAppear = false;

		// Check if caravan is in removing to stop the tut and remove GUI
		if( _event10 && Singleton<DataPersistent>.Instance.getMainPlayer().getCaravanM() != null ) {
			List<Caravan> caravans = 
				Singleton<DataPersistent>.Instance.getMainPlayer().getCaravanM().getCaravans();
			if( caravans.Count > 0 ) {
				// caravanGone is only computed while _event10 is set; a caravan being removed, or
				// an empty caravan list, counts as gone.
				caravanGone = caravans[0].isBeingRemoved();
			} else {
				caravanGone = true;
			}
		}

		poblationFull = 
			Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(EResource.POBLATION) < 
			Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getMaxValue(EResource.POBLATION);

		// Check if barrack was selected
		if( _barrack != null ) {
			// caravanRemoving records whether the barrack is selected; EVENT12 needs it false and
			// EVENT13 needs it true.
			caravanRemoving = _barrack.getController().isSelected();

			// unitsCount_ stays 0 when the barrack has no production, so unitsInProduction then
			// compares current population alone with the maximum. With production on, 4 queued and
			// 16 of 20 used make it true.
			int unitsCount_ = 0;

			if( Singleton<UnitProductionManager>.Instance.isProductionOn(_barrack.getID()) ) {

				// FinishButton is hidden as soon as production is seen, and startEvent15 shows it
				// again.
				if( _barrackFinishNowButton == null ) {
					_barrackFinishNowButton = GameObject.Find ("FinishButton");
					if( _barrackFinishNowButton != null ) {
						_barrackFinishNowButton.SetActive(false);
					}
				}

				Productions.UnitProduction pro = (Productions.UnitProduction) Singleton<UnitProductionManager>.Instance.getProduction(_barrack.getID());
				// The finish-now step is offered only while more than one second of production
				// remains.
				finishEventAppear = pro.remainingSec > 1;

				// Only the first queued prototype's count is taken.
				unitsCount_ = pro.getUnitPrototypes()[0].count;
			}

			// Check if poblation is full
			unitsInProduction = unitsCount_ + Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(EResource.POBLATION) >=
				Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getMaxValue(EResource.POBLATION);
		} else {
			// Stays null while no barrack exists. A barrack without a
			// controller is treated as not ready and is looked up again next frame.
			List<Building> barracks_ = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_BARRACK);
			if( barracks_.Count > 0 ) {
				_barrack = (Barrack)barracks_[0];
				if( _barrack.getController() == null ) {
					_barrack = null;
				}
			}
		}

		// Check if a dialog is showed
		if( _barrackDialog != null ) {
			dialogShowed = _barrackDialog.isVisible();
		} else {
			GameObject obj = GameObject.Find("BarrackDialog");
			if( obj != null ) {
				_barrackDialog = obj.GetComponent<GUIBarrackDialog>();
				dialogShowed = _barrackDialog.isVisible();
				// The info button is disabled when the dialog is first found and re-enabled in
				// finishAllTutorial.
				_barrackDialog.enableInfoButton(false);
			}
		}

		// Branch order sets priority: the first armed step whose conditions hold wins. For
		// example, EVENT15 shadows EVENT16 while both qualify, until startEvent15 clears _event15.
		if (_event09) {
			_currentEvent = Events.EVENT09;
		} else if (_event10 && !caravanGone) {
			_currentEvent = Events.EVENT10;
		} else if (_event11) {
			_currentEvent = Events.EVENT11;
		} else if (_event12 && _barrackButtonsEnabled && poblationFull && !caravanRemoving) {
			_currentEvent = Events.EVENT12;
		} else if (_event13 && !dialogShowed && poblationFull && caravanRemoving) {
			_currentEvent = Events.EVENT13;
		} else if (_event14 && dialogShowed && !unitsInProduction) {
			_currentEvent = Events.EVENT14;
		} else if (_event15 && dialogShowed && unitsInProduction) {
			_currentEvent = Events.EVENT15;
		} else if (_event16 && dialogShowed && finishEventAppear) {
			_currentEvent = Events.EVENT16;
		} else if (_event17 && dialogShowed && !poblationFull) {
			_currentEvent = Events.EVENT17;
		} else {
			_currentEvent = Events.NONE;
		}

		// checkEvents runs before _lastEvent is copied, and a start method may overwrite
		// _currentEvent (startEvent09 sets NONE), so that overwritten value is what gets
		// remembered.
		checkEvents ();
		_lastEvent = _currentEvent;

		// Once population reaches the maximum, the tutorial ends as soon as the barrack dialog is
		// hidden or has never been found. While the dialog is open, EVENT17 points at its Exit
		// instead.
		if( !poblationFull ) {
			if( _barrackDialog != null ) {
				if( !_barrackDialog.isVisible() ) {
					finishTutorialTrainArmy();
				}
			} else {
				finishTutorialTrainArmy();
			}
		}

		// Check if any popup is open and the teg is showed
		if( GUIManager.Instance != null && 
		    Singleton<GUIManager>.Instance.isSomePopUpOpen() && 
		    !_hideForPopUp ) {

			// The flag makes this hiding happen once per popup opening instead of every frame.
			if( _tutDir.getTextBox().isVisible() ) {
				_tutDir.showTextBox(false, 0f, false);
				_tutDir.showOldGuyImage(false, 0f);
			}

			_hideForPopUp = true;
		} else if( GUIManager.Instance != null && 
		          !Singleton<GUIManager>.Instance.isSomePopUpOpen() && 
		          _hideForPopUp ) {

			// On close the box is shown again if hidden, whether or not it was visible before the
			// popup opened.
			if( !_tutDir.getTextBox().isVisible() ) {
				_tutDir.showTextBox(true, 0f, false);
				_tutDir.showOldGuyImage(true, 0f);
			}

			_hideForPopUp = false;
		}		
	}

	public void checkEvents() {
		// Nothing happens while the step is unchanged. On a change, the old step's finish method
		// runs before the new step's start method.
		if( _lastEvent != _currentEvent ) {
			switch( _lastEvent ) {
			case Events.EVENT09: finishEvent09(); break;
			case Events.EVENT10: finishEvent10(); break;
			case Events.EVENT11: finishEvent11(); break;
			case Events.EVENT12: finishEvent12(); break;
			case Events.EVENT13: finishEvent13(); break;
			case Events.EVENT14: finishEvent14(); break;
			case Events.EVENT15: finishEvent15(); break;
			case Events.EVENT16: finishEvent16(); break;
			case Events.EVENT17: finishEvent17(); break;
			}
			
			switch( _currentEvent ) {
			case Events.EVENT09: startEvent09(); break;
			case Events.EVENT10: startEvent10(); break;
			case Events.EVENT11: startEvent11(); break;
			case Events.EVENT12: startEvent12(); break;
			case Events.EVENT13: startEvent13(); break;
			case Events.EVENT14: startEvent14(); break;
			case Events.EVENT15: startEvent15(); break;
			case Events.EVENT16: startEvent16(); break;
			case Events.EVENT17: startEvent17(); break;
			case Events.NONE:    noEvent();      break;
			}
		}
	}

	#region Start and Finish Event

	#region New Start Event 09
	public void startEvent09() {
		// Without a GUI manager or a barrack, the step resets to NONE and _event09 stays set.
		// Because _lastEvent then becomes NONE, the next frame picks EVENT09 again and retries.
		if( GUIManager.Instance == null ) {
			_currentEvent = Events.NONE;
			return;
		}
		
		List<Building> barracks = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_BARRACK);
		if( barracks.Count == 0 ) {
			_currentEvent = Events.NONE;
			return;
		}
		
		_buttonsManager = GameObject.Find("BuildingsButtons").GetComponent<GUIBuildingButtonsManager>();
		_buttonsManager.showButtonsForAllBuildings(false);
		// Every building button is hidden and disabled, then only these four functions are
		// re-enabled; the barrack's own button waits for finishEvent11.
		_buttonsManager.enableAllButtonFuncionality(false);
		_buttonsManager.enableButtonFuncionality(GUIBuildingButtonsManager.TYPE_BUTTON.INFO);
		_buttonsManager.enableButtonFuncionality(GUIBuildingButtonsManager.TYPE_BUTTON.FINISH_NOW);
		_buttonsManager.enableButtonFuncionality(GUIBuildingButtonsManager.TYPE_BUTTON.BARRACK_TROOPS);
		_buttonsManager.enableButtonFuncionality(GUIBuildingButtonsManager.TYPE_BUTTON.SPELLS);
		
		showObjectHiddenWithName("GoldCounter");
		showObjectHiddenWithName("FoodCounter");
		showObjectHiddenWithName("GemsCounter");
		
		_event09 = false;
	}
	#endregion
	
	public void finishEvent09() {
	}
	
	#region New Start Event 10
	public void startEvent10() {
		// The caravan arrow is placed by a callback 0.5 s later, while the old guy image, text box
		// and text fade in.
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.
			createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 0.5, 
			                               (InvokeTimeFinish)this.startEvent10Delayed, 
			                               0.5f).id;

		_tutDir.showOldGuyImage(true, 0.2f);
		_tutDir.showTextBox(true, 0.4f, false);
		_tutDir.showText(true, 0.4f);
		
		nextText();
	}

	public void startEvent10Delayed() {
		List<Caravan> caravans = Singleton<DataPersistent>.Instance.getMainPlayer().getCaravanM().getCaravans();
		if (caravans != null && caravans.Count > 0) {
			Caravan caravan = caravans [0];

			// A moving caravan is checked again every 0.02 s until it stops, so the arrow lands on
			// its resting position. A null or empty caravan list ends the polling with no arrow.
			if (!caravan.isMoving()) {

				Vector3 caravanPos = caravan.transform.position;
				_tutDir.setArrowWorldPosition (caravanPos + _arrowWorldOffset + _arrowPosOnCaravanOffset);

				if (_arrowMovOnCaravanOffset.x != 0 || _arrowMovOnCaravanOffset.y != 0) {
					_tutDir.setArrowWorldMovement (_arrowMovOnCaravanOffset);
				}

				_tutDir.showArrowWorld (true, 0, false);

			} else {
				_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.
					createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 0.02, 
					                               (InvokeTimeFinish)this.startEvent10Delayed, 
					                               0.02f).id;
			}
		}
	}
	#endregion

	public void finishEvent10() {
		_tutDir.showArrowWorld(false, 0, true);
		_tutDir.hideAll(false);
	}

	#region New Start Event 11
	public void startEvent11() {
		// The delay before _event11 clears comes from the StartDelay of the "Finish tutorial 1"
		// event model.
		TutorialEventModel firstSpellUseEvent = BaseModel<TutorialEventModel>.FindByName("Finish tutorial 1", 1);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.
			createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 
			                               firstSpellUseEvent.StartDelay, 
			                               (InvokeTimeFinish)this.startEvent11Delayed, 
			                               firstSpellUseEvent.StartDelay).id;
	}

	public void startEvent11Delayed() {
		// Clearing the flag lets Update move past EVENT11, which triggers finishEvent11.
		_event11 = false;
	}

	/// <summary>
	/// Runs when the step changes away from EVENT11: it reveals the population counter, enables the
	/// barrack button and opens the gate EVENT12 needs. Because that gate opens only here, the
	/// frame right after _event11 clears resolves to another step or NONE before EVENT12 can be
	/// chosen.
	/// </summary>
	public void finishEvent11() {
		showObjectHiddenWithName("PoblationCounter");
		_buttonsManager.enableButtonForBuilding(TID.TID_BUILDING_BARRACK);

		_barrackButtonsEnabled = true;
	}
	#endregion

	#region New Start Event 12
	public void startEvent12() {
		// _event10 is cleared before nextText runs so that call picks the train-army text instead
		// of the caravan text.
		_event10 = false;
		
		Building barrack = Singleton<BattleMap>.Instance.getAllBuidingsByType(TID.TID_BUILDING_BARRACK)[0];
		Vector3 barrackPos = barrack.getCenter();
		
		// The arrow follows the barrack by its GameObject name and is also placed at once below,
		// so it starts at the right spot.
		_tutDir.setArrowWorldFollow(true, barrack.name, _arrowPosOnBarrackOffset);

		if( _arrowMovOnBarrackOffset.x != 0 || _arrowMovOnBarrackOffset.y != 0) {
			_tutDir.setArrowWorldMovement( _arrowMovOnBarrackOffset );
		}
		
		_tutDir.setArrowWorldPosition(barrackPos + _arrowPosOnBarrackOffset);
		
		// The text box is reopened only if hidden, for example after a popup or an earlier step
		// closed it.
		if( !_tutDir.getTextBox().isVisible() ) {
			_tutDir.showOldGuyImage(true, 0);
			_tutDir.showTextBox(true, 0, false);
		}
		
		_tutDir.showArrowWorld(true, 0, false);
		_tutDir.showText(true);
		nextText();
	}

	public void finishEvent12() {
		_tutDir.getArrowWorld().finishAnimation();
		_tutDir.showArrowWorld(false, 0, true);
	}
	#endregion
	
	#region New Start Event 13
	public void startEvent13() {
		
		Vector3 posDisplacementGUI = Vector3.zero;
		_tutDir.setArrowWorldFollow( true , "BarrackTroopsButton" , posDisplacementGUI);
		_tutDir.showArrowWorld(true, 0, false);
		
		if( !_tutDir.getTextBox().isVisible() ) {
			_tutDir.showOldGuyImage(true, 0);
			_tutDir.showTextBox(true, 0, false);
			
			// Text is set only when the box had to be reopened and its text was hidden.
			if( !_tutDir.getText().isVisible() ) {
				nextText();
			}
		}
	}

	public void finishEvent13() {
		_tutDir.showArrowWorld(false, 0, true);
	}
	#endregion
	
	#region New Start Event 14
	public void startEvent14() {
		// The hand waits one second in startEvent14Delayed, while the arrow and floating text
		// appear at once.
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.
			createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 
			                               1, 
			                               (InvokeTimeFinish)this.startEvent14Delayed, 
			                               1f).id;
		
		_tutDir.showOldGuyImage(false, 0);
		_tutDir.showTextBox(false, 0, false);
		
		RectTransform rt =  GameObject.Find(unitNameBtn).GetComponent<RectTransform>();
		Vector3 pos      = rt.position;
		Vector3 offset   = _arrowPosOnBarbarianButton;
		
		_tutDir.setArrowPosition(pos + _arrowScreenOffset + offset);
		// The arrow is both placed on and set to follow the unit button, offset by the shared
		// screen offset plus the button-specific one.
		_tutDir.setArrowFollow(true, unitNameBtn, _arrowScreenOffset + offset);
		
		_tutDir.showArrow(true, 0, false);
		_tutDir.showFloatingText (true);
		_tutDir.setFloatingTextPosition (pos + _posTextBarbarianButtonOffset);
	}

	public void startEvent14Delayed() {

		// While the barrack dialog's CanvasGroup still has running Cocos2D actions, the check
		// repeats every 0.1 s, so the hand is placed only after the dialog stops animating.
		if( Singleton<Cocos2D.CCActionManager>.Instance.NumberOfRunningActionsInTarget(_barrackDialog.GetComponent<CanvasGroup>()) > 0 ) {
			_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.
				createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 
				                               0.1, 
				                               (InvokeTimeFinish)this.startEvent14Delayed, 
				                               0.1f).id;
			return;
		}

		Vector3 handOffset = _handScreenOffsetOnBarrackOffset;
		
		Transform btnTf   = GameObject.Find(unitNameBtn).transform;
		Vector3 btnPos    = btnTf.position;
		
		btnPos +=  handOffset;
		
		_tutDir.showHandScreen(false, 0, false);
		_tutDir.setHandScreenPosition(btnPos);
		_tutDir.startHandScreenAnimation();
		
		// Starts refreshing the floating population text every 0.05 s.
		InvokeRepeating("updateText", 0, 0.05f);
		
		_tutDir.showHandScreen(true, 0, false);
	}
	
	public void finishEvent14() {
		// Unregisters the planner whose id is in _invokeId, which covers a startEvent14Delayed
		// retry that is still pending.
		SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
		_tutDir.showFloatingText(false, 0, true);
		_tutDir.showArrow (false, 0, true);
		_tutDir.setArrowFollow (false, unitNameBtn, _arrowScreenOffset);
		_tutDir.showHandScreen(false, 0, false);
	}
	#endregion
	
	#region New Start Event 15
	public void startEvent15() {
		_tutDir.showOldGuyImage(false, 0);
		_tutDir.showTextBox(false, 0, false);
		
		// Shows the FinishButton that Update hid when production began, and makes the unit and
		// Remove buttons unclickable so the queue can no longer change.
		_barrackFinishNowButton.SetActive(true);
		_barrackBarbarianButton = GameObject.Find(unitNameBtn);
		_barrackBarbarianButton.GetComponent<GUIHoldElement>().setClickable(false);
		_barrackRemoveOneBarbarianButton = GameObject.Find("Remove");
		_barrackRemoveOneBarbarianButton.GetComponent<GUIHoldElement>().setClickable(false);

		// One-shot step: clearing the flag lets EVENT16 or EVENT17 take over.
		_event15 = false;
	}

	public void finishEvent15() {
	}
	#endregion
	
	#region New Start Event 16
	public void startEvent16() {
		_tutDir.showOldGuyImage(false, 0);
		_tutDir.showTextBox(false, 0, false);
		
		startEvent16Delayed ();
	}
	
	public void startEvent16Delayed () {
		
		// Retries every 0.017 s until Update has found FinishButton.
		if( _barrackFinishNowButton == null ) {
			_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.
				createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 
				                               0.017, 
				                               (InvokeTimeFinish)this.startEvent16Delayed, 
				                               0.017f).id;
			return;
		}

		Vector3 pos      = _barrackFinishNowButton.transform.position;
		Vector3 offset   = _arrowPosOnFinishNowButton;
		
		_tutDir.setArrowPosition(pos + _arrowScreenOffset + offset);
		_tutDir.setArrowFollow(true, _barrackFinishNowButton.transform.name, _arrowScreenOffset + offset);
		
		_tutDir.showArrow(true);
	}
	
	public void finishEvent16() {
		_tutDir.showArrow(false, 0, true);
	}
	#endregion
	
	#region New Start Event 17
	public void startEvent17() {
		_tutDir.showOldGuyImage(false, 0);
		_tutDir.showTextBox(false, 0, false);
		
		GameObject exit  = GameObject.Find("Exit");
		Vector3 pos      = GameObject.Find("Exit").transform.position;
		// Half the Exit button's world width to the left: a width of 100 at scale 0.01 moves the
		// arrow 0.5 units left.
		Vector3 offset   = (Vector3.left * exit.GetComponent<RectTransform>().sizeDelta.x * exit.transform.lossyScale.x ) * 0.5f;
		
		_tutDir.setArrowPosition(pos + offset);
		_tutDir.setArrowFollow(true, "Exit", offset);
		
		_tutDir.showArrow(true, 0, false);
	}
	
	public void finishEvent17() {
		// Leaving EVENT17 for any other step ends the tutorial.
		finishTutorialTrainArmy();
	}
	#endregion
	
	public void finishTutorialTrainArmy() {
		_hideForPopUp = false;

		// The arrow is hidden and the director notified only while this component is enabled.
		if( enabled ) {
			_tutDir.showArrow(false, 0, true);
			_tutDir.onFinishTrainArmy();
		}
		
		// _alreadySentEvent is set on the first call; later calls return here.
		if (_alreadySentEvent)
			return;

		_alreadySentEvent = true;
	}

	public void noEvent() {
	}
	#endregion
	
	#region Utils

	public void nextText() {
		
		// The caravan text is shown while _event10 is set; otherwise the train-army text is shown
		// while _event12 or _event13 is set. Otherwise the text is left unchanged.
		if( _event10 ) {
			_tutDir.setText("Village old guy 1 collect caravan", 0f, false);
		} else if( _event12 || _event13 ) {
			_tutDir.setText("Village old guy 2 train army", 0f, false);
		}
	}

	public Events getCurrentEvent() {
		return _currentEvent;
	}

	public void setGUIObjects(List<GameObject> guiObjects) {
		_objectsToEnable = guiObjects;
	}

	public List<GameObject> getGUIObjects() {
		return _objectsToEnable;
	}

	/// <summary>
	/// Activates the first object with this name in the list given to setGUIObjects and removes it,
	/// so a second call with the same name finds nothing.
	/// </summary>
	public void showObjectHiddenWithName(string name) {
		bool found = false;

		for( int i = 0; !found && i < _objectsToEnable.Count; i++ ) {
			if( _objectsToEnable[i].name == name ) {
				_objectsToEnable[i].SetActive(true);
				found = true;
				_objectsToEnable.RemoveAt(i);
			}
		}
	}

	public void finishAllTutorial() {

		// Restores what the tutorial locked: the dialog's info button and clicks on the unit and
		// Remove buttons. Each is skipped if it was never found.
		if (_barrackDialog != null) {
			_barrackDialog.enableInfoButton (true);
		}
		
		if (_barrackBarbarianButton != null) {
			_barrackBarbarianButton.GetComponent<GUIHoldElement>().setClickable(true);
		}
		
		if (_barrackRemoveOneBarbarianButton != null) {
			_barrackRemoveOneBarbarianButton.GetComponent<GUIHoldElement>().setClickable(true);
		}
	}
	#endregion

	#region Update Floating text

	void updateText() {
		// With no barrack found yet there is nothing to report.
		if (_barrack == null)
			return;
		
		int unitsCount_ = 0;
		
		if( Singleton<UnitProductionManager>.Instance.isProductionOn(_barrack.getID()) ) {
			
			if( _barrackFinishNowButton == null ) {
				_barrackFinishNowButton = GameObject.Find ("FinishButton");
				if( _barrackFinishNowButton != null ) {
					_barrackFinishNowButton.SetActive(false);
				}
			}
			
			Productions.UnitProduction pro = (Productions.UnitProduction) Singleton<UnitProductionManager>.Instance.getProduction(_barrack.getID());
			unitsCount_ = pro.getUnitPrototypes()[0].count;
		}

		// Shows queued plus current population against the maximum: 3 queued with 12 of 20 used
		// puts 15 into <current> and 20 into <count>.
		unitsCount_ += Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(EResource.POBLATION);

		int maxPoblation = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getMaxValue(EResource.POBLATION);
		KeyValuePair<string, string> kvpcurrentValue = new KeyValuePair<string, string>("<current>", unitsCount_.ToString());
		KeyValuePair<string, string> kvpMaxValue     = new KeyValuePair<string, string>("<count>", maxPoblation.ToString());
		
		string newText = TextModel.findByNameAndReplaceLbs ( "TID_TUTORIAL_VILLAGE_TRAIN_ARMY_TEXT",
		                                                    new KeyValuePair<string, string>[] { kvpcurrentValue, kvpMaxValue });
		
		// The director's text is replaced only when the string changed, so most 0.05 s ticks write
		// nothing.
		if( string.Compare(_lastText, newText) != 0 ) {
			_tutDir.setFloatingTextText (newText);
			_lastText = newText;
		}
	}
	#endregion
}
