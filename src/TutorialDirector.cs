/*
 * Runs the game's first-run tutorial as a chain of steps, each handled by its own component on
 * this GameObject, and owns the shared overlay those steps drive (portraits, text boxes, arrows,
 * hands, floating text, background). Progress is saved under "TUTURIAL_STEPS" as the int of a
 * TutorialStates value. Start reads it and either prepares every step for a fresh run or resumes
 * one through initStep. Each onFinish method disables the finished step, hands the list of hidden
 * HUD objects to the next step, schedules that step's start through GlobalTimePlanner with a
 * TutorialEventModel delay, and saves the next state. Clicks on the overlay go to whichever step
 * component is enabled, and finishAllTutorialDelayed restores the HUD and destroys the tutorial
 * root.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TutorialDirector : Singleton<TutorialDirector>
{
	/// <summary>
	/// Divisor for Screen.width in Start; RX is the ratio used to scale authored x offsets in
	/// modAllPublicVars.
	/// </summary>
	public float _refX;
	public float _refY;

	/// <summary>
	/// Screen-to-reference ratios set once in Start, e.g. a 1920 px wide screen with _refX 960
	/// gives RX 2.
	/// </summary>
	public float RX;
	public float RY;

	TutorialBattle _battle;
	TutorialBigMap _bigMap;
	TutorialVillageTrainArmy _villageTrainArmy;
	TutorialVillageRechargeMana _villageRechargeMana;
	TutorialVillageBuildTower _villageBuildTower;
	TutorialVillageSetNameTutorial _villageSetName;
	TutorialVillageAchievementTutorial _villageAchievement;
	TutorialVillageEndingTutorial _villageEndingTutorial;

	TutorialGUI _background;
	TutorialGUI _text;
	TutorialGUI _textRight;
	TutorialGUI _textBox;
	TutorialGUI _oldGuyTutorial;
	TutorialGUI _oldGuyTutorialCaged;
	TutorialGUI _arrow;
	TutorialGUI _arrowWorld;
	TutorialGUI _oldGuyRightTutorial;
	TutorialGUI _textBoxRight;
	TutorialGUI _handScreen;
	TutorialGUI _hand;
	TutorialGUI _handSwipe01;
	TutorialGUI _handSwipe02;
	TutorialGUI _handSwipe03;
	TutorialGUI _floatingText;
	TutorialGUI _handSpell;

	/// <summary>
	/// Holds the text between setText and its delayed callback; a second setText before the timer
	/// fires overwrites it, so both callbacks show the newest text.
	/// </summary>
	string _textToAdd;
	TutorialSetNameDialog _setNameDialog;
	Text _userName;
	
    /// <summary>
    /// Selects which of a model's three texts setText returns next: 1 to 3, and 4 once the sequence
    /// is exhausted. One counter serves both left and right text.
    /// </summary>
    private int _textNum;
    /// <summary>
    /// HUD objects hidden for the tutorial. Steps pass this list along, hideGUIObjectsAgain
    /// re-hides it after scene loads, and finishAllTutorialDelayed restores it.
    /// </summary>
    private List<GameObject> _objectsToEnableGUI;
    private List<GameObject> _objectsToEnable;
	Dictionary<EResource, int> _dictionary;

	/// <summary>
	/// Values rise with progress, so checks such as state &lt;= battle or currentStep &lt;= village
	/// depend on this order; battle (-5) is also the default when nothing is saved.
	/// </summary>
	public enum TutorialStates
	{
        battle = -5,
        village = -4,
        rechargeMana = -3,
        buildTower = -2,
        setName = -1,
        achievement = 0,
        Finish = 5
	}

	public TutorialStates getState() {
		// An unsaved key yields battle; a stored value that is not an integer makes int.Parse
		// throw.
		return (TutorialStates)int.Parse(SaveSys.getString("TUTURIAL_STEPS", ((int)TutorialStates.battle).ToString(), SaveSys.Mode.Local));
	}

	// Use this for initialization
	void Start()
	{
		// Set before anything else; it is cleared in finishAllTutorialDelayed or in OnDestroy.
		Singleton<GameInfo>.Instance.playingTutorial = true;
		// Every step component is fetched from this GameObject and disabled, and the onFinish and
		// click methods test .enabled to tell which step is live.
		_battle = this.gameObject.GetComponent<TutorialBattle>();
		_battle.enabled = false;
		
		_bigMap = this.gameObject.GetComponent<TutorialBigMap>();
		_bigMap.enabled = false;

		_villageTrainArmy = this.gameObject.GetComponent<TutorialVillageTrainArmy>();
		_villageTrainArmy.enabled = false;

		_villageRechargeMana = this.gameObject.GetComponent<TutorialVillageRechargeMana>();
		_villageRechargeMana.enabled = false;

		_villageBuildTower = this.gameObject.GetComponent<TutorialVillageBuildTower>();
		_villageBuildTower.enabled = false;

		_villageSetName = this.gameObject.GetComponent<TutorialVillageSetNameTutorial>();
		_villageSetName.enabled = false;

		_villageAchievement = this.gameObject.GetComponent<TutorialVillageAchievementTutorial>();
		_villageAchievement.enabled = false;

		_villageEndingTutorial = this.gameObject.GetComponent<TutorialVillageEndingTutorial>();
		_villageEndingTutorial.enabled = false;

		// The GUI object is looked up under the parent and then the grandparent. If neither has
		// it, the Find calls below throw on a null transform.
		Transform guiTransform = transform.parent.Find("GUI");
		if(guiTransform == null)
			guiTransform = transform.parent.parent.Find("GUI");
		
		_background = guiTransform.Find("Background").GetComponent<TutorialGUI>();
		
		_text =guiTransform.Find("Images/TextBox/Text").GetComponent<TutorialGUI>();
		_text.init();
		_textRight =guiTransform.Find("Images/TextBoxRight/Text").GetComponent<TutorialGUI>();
		_textRight.init();

		_textBox = guiTransform.Find("Images/TextBox").GetComponent<TutorialGUI>();
		_textBox.init();
		_oldGuyTutorial = guiTransform.Find("Images/oldGuy").GetComponent<TutorialGUI>();
		_oldGuyTutorial.init();

		_oldGuyTutorialCaged = guiTransform.Find("Images/oldGuyCaged").GetComponent<TutorialGUI>();
		_oldGuyTutorialCaged.init();

		_arrow = guiTransform.Find("Images/arrow").GetComponent<TutorialGUI>();
		_arrow.init();

		_handScreen = guiTransform.Find("Images/Hand").GetComponent<TutorialGUI>();
		_handScreen.init();

		_handSpell = guiTransform.Find("Images/HandSpell").GetComponent<TutorialGUI>();
		_handSpell.init();

		_floatingText = guiTransform.Find("Images/FloatingText").GetComponent<TutorialGUI>();
		_floatingText.init();

		
		_textBoxRight = guiTransform.Find("Images/TextBoxRight").GetComponent<TutorialGUI>();
		_textBoxRight.init();
		_oldGuyRightTutorial = guiTransform.Find("Images/oldGuyRight").GetComponent<TutorialGUI>();
		_oldGuyRightTutorial.init();
		
		_arrowWorld = transform.parent.Find("WorldGUI/arrow").GetComponent<TutorialGUI>();
		_arrowWorld.init();

		_hand = transform.parent.Find("WorldGUI/Hand").GetComponent<TutorialGUI>();
		_hand.init();

		_handSwipe01 = transform.parent.Find("WorldGUI/HandSwipe01").GetComponent<TutorialGUI>();
		_handSwipe02 = transform.parent.Find("WorldGUI/HandSwipe02").GetComponent<TutorialGUI>();
		_handSwipe03 = transform.parent.Find("WorldGUI/HandSwipe03").GetComponent<TutorialGUI>();

		_setNameDialog = guiTransform.Find("TutorialSetNameDialog").GetComponent<TutorialSetNameDialog>();
		_userName = _setNameDialog.transform.Find("Dialog/Content/InputField/Text").GetComponent<Text>();
		// Forced hide so no overlay element shows before a step asks for it.
		hideAll(true);
	
		// Integer screen size over float reference gives a float ratio.
		RX = Screen.width/_refX;
		RY = Screen.height/_refY;
		
		// Must run after RX and RY are set and before any step is initialised or started, because
		// it rewrites offsets those steps use.
		modAllPublicVars();

		TutorialStates state = (TutorialStates)int.Parse(SaveSys.getString("TUTURIAL_STEPS", ((int)TutorialStates.battle).ToString(), SaveSys.Mode.Local));
		// Fresh run: every step is initialised in order, and the battle itself starts later in
		// onStartTutorial when the battle map scene loads.
		if(state <= TutorialStates.battle)
		{
			/// TUTORIAL BATTLE INIT
			_battle.init();
			/// TUTORIAL BATTLE INIT

			/// TUTORIAL BIG MAP INIT
			_bigMap.init();
			/// TUTORIAL BIG MAP INIT

			/// TUTORIAL VILLAGE TRAIN ARMY INIT
			_villageTrainArmy.init();
			/// TUTORIAL VILLAGE TRAIN ARMY INIT
			
			/// TUTORIAL VILLAGE RECHARGE MANA INIT
			_villageRechargeMana.init();
			/// TUTORIAL VILLAGE RECHARGE MANA INIT
			
			/// TUTORIAL VILLAGE BUILD TOWER INIT
			_villageBuildTower.init();
			/// TUTORIAL VILLAGE BUILD TOWER INIT
			
			/// TUTORIAL VILLAGE SET NAME INIT
			_villageSetName.init();
			/// TUTORIAL VILLAGE SET NAME INIT
			
			/// TUTORIAL VILLAGE ACHIEVEMENT INIT
			_villageAchievement.init();
			/// TUTORIAL VILLAGE ACHIEVEMENT INIT

			/// TUTORIAL CARAVANT INIT
			_villageEndingTutorial.init();
			/// TUTORIAL CARAVANT INIT
		}
		else
		{
			// Resumed run: only the saved step and the steps after it are prepared.
			initStep(state);
		}

        // onStartTutorial removes itself on its first call; finishAllTutorialDelayed also removes
        // it in case it never fired.
        Singleton<SceneManager>.instance.OnBattleMapSceneWasLoaded += onStartTutorial;
	}

	/// <summary>
	/// Each case hides the HUD objects for that step, gives the step the resulting list,
	/// initialises that step and every later one, then starts it. Battle, Finish or any other value
	/// matches no case and does nothing.
	/// </summary>
	private void initStep(TutorialStates step) {
		switch(step) {
			case TutorialStates.village:
				/// TUTORIAL VILLAGE TRAIN ARMY INIT
				_villageTrainArmy.init();
				hideGUIElements((int)TutorialStates.village);
				_villageTrainArmy.setGUIObjects(_objectsToEnableGUI);
				_villageTrainArmy.startTrainArmy();
				/// TUTORIAL VILLAGE TRAIN ARMY INIT

				/// TUTORIAL VILLAGE RECHARGE MANA INIT
				_villageRechargeMana.init();
				/// TUTORIAL VILLAGE RECHARGE MANA INIT

				/// TUTORIAL VILLAGE BUILD TOWER INIT
				_villageBuildTower.init();
				/// TUTORIAL VILLAGE BUILD TOWER INIT
				
				/// TUTORIAL VILLAGE SET NAME INIT
				_villageSetName.init();
				/// TUTORIAL VILLAGE SET NAME INIT
				
				/// TUTORIAL VILLAGE ACHIEVEMENT INIT
				_villageAchievement.init();
				/// TUTORIAL VILLAGE ACHIEVEMENT INIT

				/// TUTORIAL CARAVANT INIT
				_villageEndingTutorial.init();
				/// TUTORIAL CARAVANT INIT
			break;

			case TutorialStates.rechargeMana:
				hideGUIElements((int)TutorialStates.rechargeMana);
				_villageRechargeMana.setGUIObjects(_objectsToEnableGUI);
				/// TUTORIAL VILLAGE RECHARGE MANA INIT
				_villageRechargeMana.init();
				/// TUTORIAL VILLAGE RECHARGE MANA INIT

				/// TUTORIAL VILLAGE ACHIEVEMENT INIT
				_villageAchievement.init();
				/// TUTORIAL VILLAGE ACHIEVEMENT INIT

				/// TUTORIAL VILLAGE BUILD TOWER INIT
				_villageBuildTower.init();
				/// TUTORIAL VILLAGE BUILD TOWER INIT
				
				/// TUTORIAL VILLAGE SET NAME INIT
				_villageSetName.init();
				/// TUTORIAL VILLAGE SET NAME INIT
				
				/// TUTORIAL VILLAGE ACHIEVEMENT INIT
				_villageAchievement.init();
				/// TUTORIAL VILLAGE ACHIEVEMENT INIT
				
				/// TUTORIAL CARAVANT INIT
				_villageEndingTutorial.init();
				/// TUTORIAL CARAVANT INIT
				
				
				_villageRechargeMana.startRechargeMana();
			break;

			case TutorialStates.buildTower:
				hideGUIElements((int)TutorialStates.buildTower);
				_villageBuildTower.setGUIObjects(_objectsToEnableGUI);
				/// TUTORIAL VILLAGE BUILD TOWER INIT
				_villageBuildTower.init();
				/// TUTORIAL VILLAGE BUILD TOWER INIT
				
				/// TUTORIAL VILLAGE SET NAME INIT
				_villageSetName.init();
				/// TUTORIAL VILLAGE SET NAME INIT
				
				/// TUTORIAL VILLAGE ACHIEVEMENT INIT
				_villageAchievement.init();
				/// TUTORIAL VILLAGE ACHIEVEMENT INIT
				
				/// TUTORIAL CARAVANT INIT
				_villageEndingTutorial.init();
				/// TUTORIAL CARAVANT INIT
				
				
				_villageBuildTower.startBuildTower();
			break;
			
			case TutorialStates.setName:
				hideGUIElements((int)TutorialStates.setName);
				_villageSetName.setGUIObjects(_objectsToEnableGUI);
				/// TUTORIAL VILLAGE SET NAME INIT
				_villageSetName.init();
				/// TUTORIAL VILLAGE SET NAME INIT
				
				/// TUTORIAL VILLAGE ACHIEVEMENT INIT
				_villageAchievement.init();
				/// TUTORIAL VILLAGE ACHIEVEMENT INIT
				
				/// TUTORIAL CARAVANT INIT
				_villageEndingTutorial.init();
				/// TUTORIAL CARAVANT INIT
				
				_villageSetName.startSetName();
			break;
			
			case TutorialStates.achievement:
				hideGUIElements((int)TutorialStates.achievement);
				/// TUTORIAL VILLAGE ACHIEVEMENT INIT
				_villageAchievement.setGUIObjects(_objectsToEnableGUI);
				_villageAchievement.init();

				/// TUTORIAL CARAVANT INIT
				_villageEndingTutorial.init();
				/// TUTORIAL CARAVANT INIT

				_villageAchievement.startAchievement();
			break;
		}
	}

	/// <summary>
	/// Builds a cumulative path list, so an earlier step hides more. For currentStep -3
	/// (rechargeMana), the village block is skipped (-3 &gt; -4), and the mana, build tower and
	/// achievement blocks plus the common tail are added. For 0, only the achievement block and the
	/// tail are added.
	/// </summary>
	public void hideGUIElements(int currentStep) {
		List<string> gameObjectNames = new List<string>(20);
		if(currentStep <= (int)TutorialStates.village) {
			gameObjectNames.Add("HUD/Counters/RightTopCounters/GoldCounter");
			gameObjectNames.Add("HUD/Counters/RightTopCounters/FoodCounter");
			gameObjectNames.Add("HUD/Counters/RightTopCounters/StoneCounter");
			gameObjectNames.Add("HUD/Counters/RightTopCounters/GemsCounter");
			gameObjectNames.Add("HUD/Counters/RightTopCounters/BuilderCounter");
			gameObjectNames.Add("HUD/Counters/RightTopCounters/ClanButton");
			gameObjectNames.Add("HUD/Counters/LefttTopCounters/PoblationCounter");
			gameObjectNames.Add("HUD/Counters/LefttTopCounters/CrownsCounter");
			gameObjectNames.Add("HUD/Buttons/QuestAvaliableButton");
			gameObjectNames.Add("HUD/Counters/LefttTopCounters/AchievementsButton");
		}
		if(currentStep <= (int)TutorialStates.rechargeMana) {
			gameObjectNames.Add("HUD/Counters/LefttTopCounters/ManaCounter");
		}
		if(currentStep <= (int)TutorialStates.buildTower) {
			// Paths repeated across blocks are added more than once, so the same GameObject can
			// appear several times in the list; toggling it twice gives the same result.
			gameObjectNames.Add("HUD/Counters/RightTopCounters/BuilderCounter");
			gameObjectNames.Add("HUD/Texts");
			gameObjectNames.Add("HUD/Buttons/ShopButton");
		}
		if(currentStep <= (int)TutorialStates.achievement) {
			gameObjectNames.Add("HUD/Counters/RightTopCounters/BuilderCounter");
			gameObjectNames.Add("HUD/Counters/LefttTopCounters/CrownsCounter");
			gameObjectNames.Add("HUD/Texts");
			gameObjectNames.Add("HUD/Buttons/ShopButton");
		}
		gameObjectNames.Add("HUD/Counters/ShieldCounter");
		gameObjectNames.Add("HUD/Buttons/MapButton");
		gameObjectNames.Add("HUD/Buttons/BattleLogButton");
		gameObjectNames.Add("HUD/Buttons/SettingButton");
		gameObjectNames.Add("HUD/Buttons/GoToSectorButton");
		gameObjectNames.Add("HUD/Buttons/QuestGuyButton");
		gameObjectNames.Add("HUD/Buttons/MarchButtons");
		gameObjectNames.Add("HUD/Buttons/QuestLogButton");
		gameObjectNames.Add("HUD/Buttons/QuestCompletedLogButton");
		gameObjectNames.Add("HUD/Buttons/InventoryButton");
		gameObjectNames.Add("HUD/Chat");

        // Replaces any earlier list, so objects from a previous call are no longer tracked here.
        _objectsToEnableGUI = new List<GameObject>(gameObjectNames.Count);
		for (int i = 0; i < gameObjectNames.Count; i++) {
            // A path missing under GUIManager makes Find return null and .gameObject throw.
            GameObject go = GUIManager.Instance.transform.Find(gameObjectNames[i]).gameObject;
			go.SetActive(false);
            _objectsToEnableGUI.Add(go);
		}
	}

	public void showOldGuyImage(bool show = true, float delay = 0)
	{
		_oldGuyTutorial.show(show, delay);
	}
	
	public void showOldGuyRightImage(bool show = true, float delay = 0)
	{
		_oldGuyRightTutorial.show(show, delay);
	}

	public void flipOldGuyImage(bool original = false){
		_oldGuyTutorial.flip(original);
	}

	public void showOldGuyCagedImage(bool show, float delay = 0)
	{
		_oldGuyTutorialCaged.show(show, delay);
	}

	public void flipOldGuyCagedImage(bool original = false){
		_oldGuyTutorialCaged.flip(original);
	}

	public void showTextBox(bool show = true, float delay = 0, bool force = false)
	{
		_textBox.show(show, delay, force);
	}

	public void showTextBoxRight(bool show = true, float delay = 0, bool force = false)
	{
		_textBoxRight.show(show, delay, force);
	}

	public void showText(bool show = true, float delay = 0)
	{
		// Activates the text object directly and restarts the text sequence at the first text.
		_text.gameObject.SetActive(show);
		if(show) {
			_textNum = 1;
		}
	}
	
	public void showTextRight(bool show = true, float delay = 0)
	{
		_text.gameObject.SetActive(show);
		if(show) {
			_textNum = 1;
		}
	}

	/// <summary>
	/// Each call shows the next text of the TutorialEventModel named TID: TutorialText1, then 2,
	/// then 3, then it returns false. The counter restarts at 1 only when the chosen text object is
	/// inactive, so callers advance by calling repeatedly until false. Example: texts "A", "", "C"
	/// give "A" (true), then false, and "C" is never shown.
	/// </summary>
	public bool setText(string TID, float delay = 0, bool right = true)
	{
		if(right) {
			if(!_textRight.isActiveAndEnabled) {
				showTextRight(true);
				_textNum = 1;
			}
		}
		else {
			if(!_text.isActiveAndEnabled) {
				showText(true);
				_textNum = 1;
			}
		}
		
		string tutorialText;
		TutorialEventModel tutorialModel = TutorialEventModel.findByProperty("Name", TID);
		// The counter advances now, even though the text appears only after the delay.
		if(_textNum == 1) {
			tutorialText = tutorialModel.TutorialText1;
			_textNum = 2;
		}
		else if(_textNum == 2) {
			tutorialText = tutorialModel.TutorialText2;
			_textNum = 3;
		}
		else if(_textNum == 3) {
			tutorialText = tutorialModel.TutorialText3;
			_textNum = 4;
		}
		else {
			return false;
		}

		if(string.IsNullOrEmpty(tutorialText)) {
			// An empty text ends the sequence, so later texts of the same model are skipped.
			_textNum = 4;
			return false;
		}

		// Resolves the model's text through TextModel before display.
		tutorialText = TextModel.findByNameAndReplaceLbs(tutorialText);
		_textToAdd = tutorialText;
		
		if(right) {
			// The text is written by a callback once the planner's delay elapses; a zero delay
			// still goes through the planner.
			SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), delay, new InvokeTimeFinish(new Battle(setTextRightDelayed)), delay);
		}
		else {
			SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), delay, new InvokeTimeFinish(new Battle(setTextLeftDelayed)), delay);
		}

		return true;
	}

	void setTextRightDelayed() {
		_textRight.setText(_textToAdd);
	}

	void setTextLeftDelayed() {
		_text.setText(_textToAdd);
	}
	
	public void showBackground(bool show, float delay = 0)
	{
		_background.show(show, delay);
	}

	public void showArrow(bool show = true, float delay = 0, bool force = false)
	{
		_arrow.show(show, delay, force);
	}

	public TutorialGUI getArrow()
	{
		return _arrow;
	}

	public TutorialGUI getArrowWorld()
	{
		return _arrowWorld;
	}

	public void showArrowWorld(bool show = true, float delay = 0, bool force = false)
	{
		_arrowWorld.show(show, delay, force);
	}

	public void setArrowPosition(Vector3 position)
	{
		_arrow.setPosition(position);
	}

	/// <summary>
	/// _arrow must be a TutorialGUIArrowScreen, or the cast throws InvalidCastException.
	/// </summary>
	public void setArrowScreenMovement(Vector2 newMov)
	{
		((TutorialGUIArrowScreen)_arrow).setMovement(newMov);
	}

	/// <summary>
	/// With follow true the arrow tracks the object named objetiveName plus offset; false stops
	/// tracking.
	/// </summary>
	public void setArrowFollow(bool follow, string objetiveName, Vector3 offset)
	{
		if(follow)
			((TutorialGUIArrowScreen)_arrow).followObjetive(objetiveName, offset);
		else
			((TutorialGUIArrowScreen)_arrow).stopFollow();
	}

	public void setArrowWorldPosition(Vector3 position)
	{
		_arrowWorld.setPosition(position);
	}

	/// <summary>
	/// Same cast rule as the screen arrow: _arrowWorld must be a TutorialGUIArrowScreen.
	/// </summary>
	public void setArrowWorldFollow(bool follow, string objetiveName, Vector3 offset)
	{
		if(follow)
			((TutorialGUIArrowScreen)_arrowWorld).followObjetive(objetiveName, offset);
		else
			((TutorialGUIArrowScreen)_arrowWorld).stopFollow();
	}

	public void setArrowWorldMovement(Vector2 newMov)
	{
		((TutorialGUIArrowScreen)_arrowWorld).setMovement(newMov);
	}

	public void showFloatingText(bool show, float delay = 0, bool force = false)
	{
		_floatingText.show(show, delay, force);
	}

	public void setFloatingTextPosition(Vector3 position)
	{
		_floatingText.setPosition(position);
	}

	public void setFloatingTextText(string text)
	{
		_floatingText.setText(text);
	}

	public void setHandScreenPosition(Vector3 position)
	{
		_handScreen.setPosition(position);
	}

	public void showHandScreen(bool show, float delay = 0, bool force = false)
	{
		_handScreen.show(show, delay, force);
	}

	public void setHandPosition(Vector3 position)
	{
		_hand.setPosition(position);
	}

	public void showHand(bool show)
	{
		_hand.show(show);
	}

	public void showHandSwipe01(bool show, float delay = 0, bool force = false)
	{
		_handSwipe01.show(show, delay, force);
	}

	public void showHandSwipe02(bool show, float delay = 0, bool force = false)
	{
		_handSwipe02.show(show, delay, force);
	}

	public void showHandSwipe03(bool show, float delay = 0, bool force = false)
	{
		_handSwipe03.show(show, delay, force);
	}

	public void setHandSwipe01Position(Vector3 position)
	{
		_handSwipe01.setPosition(position);
	}

	public void setHandSwipe02Position(Vector3 position)
	{
		_handSwipe02.setPosition(position);
	}

	public void setHandSwipe03Position(Vector3 position)
	{
		_handSwipe03.setPosition(position);
	}

	public void showHandSpell(bool show, float delay = 0, bool force = false)
	{
		_handSpell.show(show, delay, force);
	}

	public TutorialGUI getBackground()
	{
		return _background;
	}

	public TutorialGUI getHandSpell()
	{
		return _handSpell;
	}
	
	public void startHandAnimation()
	{
		_hand.startAnimation();
	}
	
	public void startHandScreenAnimation()
	{
		_handScreen.startAnimation();
	}

	/// <summary>
	/// Hides each overlay element with zero delay; force is passed through to each show call, and
	/// Start uses the forced form.
	/// </summary>
	public void hideAll(bool force = true)
	{
		_oldGuyTutorialCaged.show(false, 0.0f, force);
		_oldGuyTutorial.show(false, 0.0f, force);
		_textBox.show(false, 0.0f, force);
		_oldGuyRightTutorial.show(false, 0.0f, force);
		_textBoxRight.show(false, 0.0f, force);
		_text.show(false, 0.0f, force);
		_background.show(false, 0.0f, force);
		_arrow.show(false, 0.0f, force);
		_arrowWorld.show(false, 0.0f, force);
		_handScreen.show(false, 0.0f, force);
		_hand.show(false, 0.0f, force);
		_handSwipe01.show(false, 0.0f, force);
		_handSwipe02.show(false, 0.0f, force);
		_handSwipe03.show(false, 0.0f, force);
		_handSpell.show(false, 0.0f, force);
		_floatingText.show(false, 0.0f, force);
	}

	/// <summary>
	/// Reads the GameObject's own active flag, not the component's enabled flag.
	/// </summary>
	public bool tutorialIsBattle() {
		return _battle.gameObject.activeSelf;
	}

	public bool tutorialIsBigMap() {
		return _bigMap.gameObject.activeSelf;
	}

	public bool isTutorialVillageTrainArmy() {
		return _villageTrainArmy.gameObject.activeSelf;
	}

	public TutorialBattle getTutorialBattle() {
		return _battle;
	}

	public TutorialBigMap getTutorialBigMap() {
		return _bigMap;
	}

	public TutorialVillageTrainArmy getTutorialVillageTrainArmy() {
		return _villageTrainArmy;
	}

	public TutorialGUI getTextBox() {
		return _textBox;
	}

	public TutorialGUI getTextBoxRight() {
		return _textBoxRight;
	}

	public TutorialGUI getText() {
		return _text;
	}

	public TutorialGUI getHandScreen()
	{
		return _handScreen;
	}

	public TutorialGUI getOldGuyRight()
	{
		return _oldGuyRightTutorial;
	}

	/// <summary>
	/// Unsubscribes first so it runs once. The background is activated but made fully transparent
	/// before the battle step starts.
	/// </summary>
	public void onStartTutorial() {
		Singleton<SceneManager>.instance.OnBattleMapSceneWasLoaded -= onStartTutorial;
		_background.gameObject.SetActive(true);
		// Color is a struct, so the copy is edited and assigned back to take effect.
		Color helperColor = _background.gameObject.GetComponent<Image>().color;
		helperColor.a = 0.0f;
		_background.gameObject.GetComponent<Image>().color = helperColor;
        _battle.startBattle();
	}
    
	/// <summary>
	/// The first enabled step in this order receives the click. The big map step ignores it, and
	/// recharge mana and achievement have no branch, so clicks do nothing during them.
	/// </summary>
	public void clickInBackground() {
		if(_battle.enabled) {
			_battle.nextText();
		} 
		else if(_bigMap.enabled) {
			/// do nothing
		} 
		else if(_villageTrainArmy.enabled) {
			_villageTrainArmy.nextText();
		}
		else if(_villageBuildTower.enabled) {
			_villageBuildTower.nextText();
		}
		else if(_villageSetName.enabled) {
			_villageSetName.nextText();
		}
		else if(_villageEndingTutorial.enabled) {
			_villageEndingTutorial.nextText();
		}
	}

	/// <summary>
	/// Forwards only for battle, build tower, set name and ending. During train army a click on the
	/// text box is ignored, while a background click still advances.
	/// </summary>
	public void clickInTextBox() {
		if(_battle.enabled) {
			clickInBackground();
		}
		else if(_villageBuildTower.enabled) {
			clickInBackground();
		}
		else if(_villageSetName.enabled) {
			clickInBackground();
		}
		else if(_villageEndingTutorial.enabled) {
			clickInBackground();
		}
	}

	/// <summary>
	/// Same routing as clickInTextBox, for clicks on the portrait.
	/// </summary>
	public void clickInOldGuy() {
		if(_battle.enabled) {
			clickInBackground();
		}
		else if(_villageBuildTower.enabled) {
			clickInBackground();
		}
		else if(_villageSetName.enabled) {
			clickInBackground();
		}
		else if(_villageEndingTutorial.enabled) {
			clickInBackground();
		}
	}

	/// <summary>
	/// The saved step is not changed here, so a restart still reads battle and begins from the
	/// start.
	/// </summary>
	public void onFinishBattle() {
		_battle.enabled = false;
		// The world map's load shows again some of the objects the battle step hid (the mana counter, the
		// achievements button): the list is hidden again once the map has loaded, as once the village has.
		Singleton<SceneManager>.instance.OnMapSceneWasLoaded += hideGUIObjectsAgain;
		
		// The big map step starts immediately, then the analytics event is sent.
		_bigMap.startBigMap();
		CustomEventsSystem.sendEvent_tutorial_step02_goToMap();
	}

	/// <summary>
	/// Closes the big map step and schedules train army after the StartDelay of the named event.
	/// </summary>
	public void onFinishBigMap() {
		_bigMap.finishTutorial();
		
		// The home button is hidden and appended so finishAllTutorialDelayed restores it with the
		// rest.
		GameObject HomeButton = GUIManager.Instance.transform.Find("HUD/Buttons/HomeButton").gameObject;
		HomeButton.SetActive(false);
		_objectsToEnableGUI.Add(HomeButton);
		// The same list instance goes to train army, so the button added above travels with it.
		_villageTrainArmy.setGUIObjects(_objectsToEnableGUI);
		// The scene loads after the battle step (attack, world map, village) show again some of the objects that step
		// hid (the shop and map buttons, the mana counter, ...): the list is hidden again once the village has loaded.
		Singleton<SceneManager>.instance.OnBattleMapSceneWasLoaded += hideGUIObjectsAgain;

        // FindByName is expected to return a model; its StartDelay is given to the planner as both
        // delay arguments.
        TutorialEventModel TTstart = TutorialEventModel.FindByName("Village old guy 1 collect caravan");
        SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), TTstart.StartDelay, new InvokeTimeFinish(new Battle(_villageTrainArmy.startTrainArmy)), TTstart.StartDelay);
		CustomEventsSystem.sendEvent_tutorial_step03_goVillage();
	}
	
	/// <summary>
	/// Leaves both scene events so each subscription fires once; in C#, removing a handler that is
	/// not subscribed does nothing. Every tracked object is then set inactive.
	/// </summary>
	private void hideGUIObjectsAgain() {
		Singleton<SceneManager>.instance.OnBattleMapSceneWasLoaded -= hideGUIObjectsAgain;
		Singleton<SceneManager>.instance.OnMapSceneWasLoaded -= hideGUIObjectsAgain;
		for (int i = 0; i < _objectsToEnableGUI.Count; i++)
			_objectsToEnableGUI[i].SetActive(false);
	}
	
	/// <summary>
	/// Train army leads straight to build tower; the saved state jumps from village to buildTower
	/// and skips rechargeMana.
	/// </summary>
	public void onFinishTrainArmy()
	{
		hideAll();

		_villageTrainArmy.enabled = false;
		// The list moves from step to step through getGUIObjects and setGUIObjects, so each step
		// sees the objects hidden so far.
		_villageBuildTower.setGUIObjects(_villageTrainArmy.getGUIObjects());
		
		TutorialEventModel TTstart = TutorialEventModel.FindByName("Village old guy 4 build tower");
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), TTstart.StartDelay, new InvokeTimeFinish(new Battle(_villageBuildTower.startBuildTower)), TTstart.StartDelay);

		// Saves use LocalGoogleCloud mode, while Start and getState read with Local mode.
		SaveSys.setString("TUTURIAL_STEPS", ((int)TutorialStates.buildTower).ToString(), SaveSys.Mode.LocalGoogleCloud);
		CustomEventsSystem.sendEvent_tutorial_step04_trainArmy();
	}

	/// <summary>
	/// hideAll runs first, so a call while the step is disabled only clears the overlay and
	/// returns.
	/// </summary>
	public void onFinishRechargeMana() {
		hideAll();

		if(_villageRechargeMana.enabled==false)
			return;
		
		_villageRechargeMana.enabled = false;
		_villageBuildTower.setGUIObjects(_villageRechargeMana.getGUIObjects());
		
		TutorialEventModel TTstart = TutorialEventModel.FindByName("Village old guy 4 build tower");
		// Uses the same event and delay as onFinishTrainArmy, so both paths reach build tower the
		// same way.
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), TTstart.StartDelay, new InvokeTimeFinish(new Battle(_villageBuildTower.startBuildTower)), TTstart.StartDelay);
		
		SaveSys.setString("TUTURIAL_STEPS", ((int)TutorialStates.buildTower).ToString(), SaveSys.Mode.LocalGoogleCloud);
	}

	public void onFinishBuildTower() {
		_villageBuildTower.enabled = false;
		// Unforced hide, unlike the forced hide in onFinishTrainArmy.
		hideAll(false);

		_villageSetName.enabled = false;
		_villageSetName.setGUIObjects(_villageBuildTower.getGUIObjects());
		
		// The set name step starts after the StartDelay of the "Finish tutorial 1" event.
		TutorialEventModel TTstart = TutorialEventModel.FindByName("Finish tutorial 1");
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), TTstart.StartDelay, new InvokeTimeFinish(new Battle(_villageSetName.startSetName)), TTstart.StartDelay);
		
		SaveSys.setString("TUTURIAL_STEPS", ((int)TutorialStates.setName).ToString(), SaveSys.Mode.LocalGoogleCloud);
		CustomEventsSystem.sendEvent_tutorial_step05_buildTower();
	}

	/// <summary>
	/// The name comes from the input field's Text child. It is sent to the server, set on the local
	/// player, and shown by the ExpCounter before the state moves to achievement.
	/// </summary>
	public void onFinishSetName() {
		_villageSetName.enabled = false;
		_villageAchievement.enabled = false;
		
		_villageAchievement.setGUIObjects(_villageSetName.getGUIObjects());

        // No length check here; checkCorrectNameAndContinue is the place that checks the 3 to 12
        // range.
        GarnoVik.Game.Client.sendCmd(GarnoVik.Game.CMD.ChangeName, _userName.text);
		DataPersistent.Instance.getMainPlayer().getPlayerInfo().setPlayerName(_userName.text);
		// Throws if no active "ExpCounter" object with a PlayerExpCounter is found.
		GameObject.Find("ExpCounter").GetComponent<PlayerExpCounter>().updateData();
		
		// Saved before the achievement step is scheduled, so a restart during the delay resumes at
		// achievement.
		SaveSys.setString("TUTURIAL_STEPS", ((int)TutorialStates.achievement).ToString(), SaveSys.Mode.LocalGoogleCloud);
		
		TutorialEventModel TTstart = TutorialEventModel.FindByName("Finish tutorial 1");
		// Reuses the "Finish tutorial 1" delay to start the achievement step.
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), TTstart.StartDelay, new InvokeTimeFinish(new Battle(_villageAchievement.startAchievement)), TTstart.StartDelay);

		CustomEventsSystem.sendEvent_tutorial_step06_playerName();
	}

	public void onFinishAchievement() {
		// The analytics event is sent before the step is disabled and the whole tutorial closes.
		CustomEventsSystem.sendEvent_tutorial_step07_achievement();
		_villageAchievement.enabled = false;

		finishAllTutorial();
	}

	/// <summary>
	/// Unforced hide, then the final cleanup runs straight away in the same frame.
	/// </summary>
	public void finishAllTutorial() {
		hideAll(false);
		finishAllTutorialDelayed();
	}

	public void finishAllTutorialDelayed() {
		// Cleared first so later calls in this method see the tutorial as over.
		Singleton<GameInfo>.Instance.playingTutorial = false;

		// Throws if no active "BuildingsButtons" object with that component is found.
		GUIBuildingButtonsManager buildingButtons = GameObject.Find("BuildingsButtons").GetComponent<GUIBuildingButtonsManager>();
		buildingButtons.showButtonsForAllBuildings(true);
		buildingButtons.enableAllButtonFuncionality(true);
		
        List<GameObject> gameObjects = _objectsToEnableGUI;
		// Walks the list backward and decides per object whether to show it again. Objects without
		// GUISceneActivation are shown. For those with it, sceneLoaded runs, and since
		// isActiveAndEnabled needs an active GameObject, an object hidden earlier returns only if
		// sceneLoaded activated it.
		for (int i = gameObjects.Count - 1; i >= 0; --i)
        {
            GameObject go = gameObjects[i];
			GUISceneActivation guiSceneActivation = go.GetComponent<GUISceneActivation>();
			bool enable = true;
			if(guiSceneActivation == null) {
				enable = true;
			}
			else {
				guiSceneActivation.sceneLoaded();
				enable = guiSceneActivation.isActiveAndEnabled;
			}
			// The quest-available button stays hidden whatever the checks above decided.
			if(go.name.CompareTo("QuestAvaliableButton") == 0) {
				enable = false;
			}
            go.SetActive(enable);
        }
		
		// Each step component runs its own end-of-tutorial cleanup.
		_villageTrainArmy.finishAllTutorial();
		_villageRechargeMana.finishAllTutorial();
		_villageBuildTower.finishAllTutorials();
		
		// Refreshes the chat's own data now that the chat object is back in the HUD.
		GameObject.Find("Chat").GetComponent<GUIChat>().getChatSys().fillMyData();
		
		// Saving Finish makes later runs skip every step, since no initStep case matches it.
		SaveSys.setString("TUTURIAL_STEPS", ((int)TutorialStates.Finish).ToString(), SaveSys.Mode.LocalGoogleCloud);
		// Destroys the whole tutorial root, this object and its GUI included, two seconds later.
		Destroy(transform.parent.gameObject, 2.0f);

       Singleton<SceneManager>.instance.OnBattleMapSceneWasLoaded -= onStartTutorial;
	}

	public TutorialSetNameDialog getTutorialSetNameDialog() {
		return _setNameDialog;
	}

	/// <summary>
	/// Scales the x and y of each authored offset by RX and RY and keeps z. Example: (100, 50, 0)
	/// with RX 2 and RY 1.5 becomes (200, 75, 0). It runs once from Start; a second call would
	/// scale twice.
	/// </summary>
	private void modAllPublicVars()
	{
		Vector3 oldPos;
		
//		BATTLE
		oldPos = _battle._arrowPosOnBarbarianIcon;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_battle._arrowPosOnBarbarianIcon = oldPos;
		
		oldPos = _battle._arrowMovOnBarbarianIcon;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_battle._arrowMovOnBarbarianIcon = oldPos;
		
		oldPos = _battle._arrowPosOnLightingSpell;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_battle._arrowPosOnLightingSpell = oldPos;
		
		oldPos = _battle._arrowMovOnLightingSpell;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_battle._arrowMovOnLightingSpell = oldPos;

//		BIGMAP
		oldPos = _bigMap._offsetHomeArrow;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_bigMap._offsetHomeArrow = oldPos;

//		VILLAGE TRAIN ARMY
		oldPos = _villageTrainArmy._arrowPosOnBarbarianButton;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_villageTrainArmy._arrowPosOnBarbarianButton = oldPos;
		
		oldPos = _villageTrainArmy._arrowPosOnFinishNowButton;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_villageTrainArmy._arrowPosOnFinishNowButton = oldPos;

		oldPos = _villageTrainArmy._posTextBarbarianButtonOffset;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_villageTrainArmy._posTextBarbarianButtonOffset = oldPos;

		oldPos = _villageTrainArmy._handScreenOffsetOnBarrackOffset;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_villageTrainArmy._handScreenOffsetOnBarrackOffset = oldPos;
		
//		VILLAGE RECHARGE MANA
		oldPos = _villageRechargeMana._arrowRechargeManaPosOffset;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_villageRechargeMana._arrowRechargeManaPosOffset = oldPos;

		oldPos = _villageRechargeMana._arrowRechargeManaMovOffset;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_villageRechargeMana._arrowRechargeManaMovOffset = oldPos;
		
//		VILLAGE BUILD TOWER
		oldPos = _villageBuildTower._arrowShopButtonPosOffset;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_villageBuildTower._arrowShopButtonPosOffset = oldPos;
		
		oldPos = _villageBuildTower._arrowShopButtonMovOffset;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_villageBuildTower._arrowShopButtonMovOffset = oldPos;
		
		oldPos = _villageBuildTower._arrowDefenseButtonPosOffset;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_villageBuildTower._arrowDefenseButtonPosOffset = oldPos;
		
		oldPos = _villageBuildTower._arrowDefenseButtonMovOffset;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_villageBuildTower._arrowDefenseButtonMovOffset = oldPos;

		oldPos = _villageBuildTower._arrowTowerButtonPosOffset;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_villageBuildTower._arrowTowerButtonPosOffset = oldPos;
		
		oldPos = _villageBuildTower._arrowTowerButtonMovOffset;
		oldPos.Set((oldPos.x * RX), (oldPos.y * RY), oldPos.z);
		_villageBuildTower._arrowTowerButtonMovOffset = oldPos;

	}

	void OnDestroy(){
		// Nothing is reset while the game reloads or quits.
		if (GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting) {
			return;
		}

		if(Singleton<GameInfo>.Instance.playingTutorial != true)
		  	return;

		// Clears the flag when the director is destroyed with the tutorial still running, so the
		// rest of the game does not treat it as active.
		Singleton<GameInfo>.Instance.playingTutorial = false;
	}

	public void setCaravanLoot(Dictionary<EResource, int> dictionary) {
		_dictionary = dictionary;
	}

	/// <summary>
	/// Accepts 3 to 12 characters inclusive. Otherwise it shows a red message and returns false:
	/// null, empty or under 3 gives the too-short text (e.g. "Al"), and over 12 gives the too-long
	/// text (e.g. 13 letters).
	/// </summary>
	public bool checkCorrectNameAndContinue(string text) {
		string tid;
		
		if(text != null && text.Length >= 3 && text.Length <= 12) {
			return true;
		}
		if(text == null || string.Empty.Equals(text)) {
			tid = TextModel.findByNameAndReplaceLbs(TID.TID_SET_NAME_LESS_THAN_3_CHAR);
			Singleton<BothGUIManager>.instance.showMessage(tid, Color.red);
		}
		else {
			if(text.Length < 3) {
				tid = TextModel.findByNameAndReplaceLbs(TID.TID_SET_NAME_LESS_THAN_3_CHAR);
				Singleton<BothGUIManager>.instance.showMessage(tid, Color.red);
			}
			else if(text.Length > 12) {
				tid = TextModel.findByNameAndReplaceLbs(TID.TID_SET_NAME_MORE_THAN_12_CHAR);
				Singleton<BothGUIManager>.instance.showMessage(tid, Color.red);
			}
		}

		return false;
	}
}
