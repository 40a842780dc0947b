/*
 * Lets the player pick troops from their own army and donate them to another player's support
 * housing. setPlayerNameAndIdToRequest must run before the dialog is shown. updateData then lists
 * the player's units and asks the server for the target's map cell and support capacity, revealing
 * the donation panel only after both answers succeed. Clicks move units between the available and
 * selected lists, while counters track units per type and total housing space. Sending repeats
 * both requests and cancels if the cell changed or space ran out; otherwise it hands the units to
 * the support system. hide destroys every icon and clears the state.
 */
using System.Collections.Generic;
using GarnoVik.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIDonateTroopDialog : GUIDialog {

	/// <summary>
	/// Per-type selection state shared by both icon lists. number is how many units are selected,
	/// maxNumber how many the player owns, and level is passed on when sending.
	/// </summary>
	public class UnitCounter {
		public TID tid;
		public int number;
		public int maxNumber;
		public int level;
		public UnitCounter(TID newTid, int newNumber, int newLevel, int newMaxNumber) {
			tid = newTid;
			number = newNumber;
			level = newLevel;
			maxNumber = newMaxNumber;
		}
	}

	// Public
	public GUIDonateDialogElemnt _prefabUnitAvailable;
	public GUIDonateDialogElemntSelected _prefabUnitDonated;

	// Private
	private UIList _unitAvailableContainer;
	private UIList _unitDonatedContainer;

	/// <summary>
	/// These three dictionaries share the same TID keys, and hide clears all three.
	/// </summary>
	private Dictionary<TID, UnitCounter> _unitData;
	private Dictionary<TID, GUIDonateDialogElemnt> _unitAvailableObjects;
	private Dictionary<TID, GUIDonateDialogElemntSelected> _unitSelectedObjects;

	/// <summary>
	/// Built by calculateUnitsToSend from the selected counts and read again once the send answers
	/// arrive.
	/// </summary>
	private UnitProfiles _unitsToSend;
	
	private TextMeshProUGUI _headerText;
	private TextMeshProUGUI _noArmyText;

	private LoadingImg _noData;

	private GameObject _blackBg;
	private TextMeshProUGUI _noHousingText;
	private GameObject _donationDataObj;
	private TextMeshProUGUI _currentSelected;
	private TextMeshProUGUI _timeText;
	private TextMeshProUGUI _positionText;

	/// <summary>
	/// These are housing space, not unit counts: space already occupied at the target, space
	/// selected here, and the target's total.
	/// </summary>
	private int _initialValueToDonate;
	private int _currentToDonate;
	private int _maxToDonate;

	private Image _sendButton;
	/// <summary>
	/// Tracks whether the send button is already white, so its color changes only when the
	/// selection goes from zero to a positive amount.
	/// </summary>
	private bool _alreadySet;

	private string _playerName;
	private string _playerIdRequesting;
	/// <summary>
	/// Outstanding server answers. Each request pair sets this to 2 and each successful answer
	/// decrements it, so the follow-up step runs only after both have arrived.
	/// </summary>
	private int _requestWaiting;

	/// <summary>
	/// Target cell from the opening IdToCell answer. It is used for the travel time and compared
	/// with the cell returned when sending.
	/// </summary>
	private Point _playerCell;

	private int _playerCurrentSupport;
	private int _playerMaxSupport;

	/// <summary>
	/// Set by cancelRequest so that the other pending send answer stops without a second message.
	/// </summary>
	private bool _cancelSend;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake() {
		base.Awake();

		_noArmyText = transform.Find("Dialog/Content/Top/NoArmyText").GetComponent<TextMeshProUGUI>();
		_unitAvailableContainer = transform.Find("Dialog/Content/Top/Scroll/UIList").GetComponent<UIList>();
		_unitDonatedContainer = transform.Find("Dialog/Content/Bot/Scroll/UIList").GetComponent<UIList>();

		_headerText = transform.Find("Dialog/Header/Text").GetComponent<TextMeshProUGUI>();

		_noHousingText = transform.Find("Dialog/Content/Bot/NoHousing").GetComponent<TextMeshProUGUI>();

		_noData = transform.Find("Dialog/Content/Bot/NoData").GetComponent<LoadingImg>();

		_blackBg = transform.Find("Dialog/Content/Bot/BlackBg").gameObject;
		_blackBg.SetActive(false);

		_donationDataObj = transform.Find("Dialog/Content/Bot/DonationData").gameObject;
		_currentSelected = transform.Find("Dialog/Content/Bot/DonationData/DonationCounter").GetComponent<TextMeshProUGUI>();
		_timeText = transform.Find("Dialog/Content/Bot/DonationData/Time/TimeText").GetComponent<TextMeshProUGUI>();
		_positionText = transform.Find("Dialog/Content/Bot/DonationData/Position/PositionText").GetComponent<TextMeshProUGUI>();
		_sendButton = transform.Find("Dialog/Content/Bot/DonationData/SendButton").GetComponent<Image>();

		_unitAvailableObjects = new Dictionary<TID, GUIDonateDialogElemnt>();
		_unitData = new Dictionary<TID, UnitCounter>();
		_unitSelectedObjects = new Dictionary<TID, GUIDonateDialogElemntSelected>();
	}

	/// <summary>
	/// Override this method and put all update data thinks here
	/// </summary>
	public override void updateData() {
		// hide empties _playerIdRequesting, so it must be set again before every show.
		if(string.IsNullOrEmpty(_playerIdRequesting)) {
			Debug.LogError("need set player ID before open");
			return;
		}

		KeyValuePair<string, string>[] parameters = new KeyValuePair<string, string>[1];
		parameters[0] = new KeyValuePair<string, string>("<target>", _playerName);
		_headerText.text = TextModel.findByNameAndReplaceLbs(TID.TID_DONATE_TROOP_DIALOG_HEADER, parameters);

		// Needs _unitAvailableObjects to be empty, which hide ensures; Dictionary.Add throws for a
		// TID that is already present.
		generateAvailableUnitList();

		_donationDataObj.SetActive(false);
		// The loading indicator stays until both answers succeed. A failed or invalid answer
		// leaves it shown.
		_noData.show(0.0f);
		_requestWaiting = 2;
		Client.sendCmd(CMD.IdToCell, onAnswerPlayerPos, _playerIdRequesting);
		Client.sendCmd(CMD.RequestSupportDetails, onAnswerSupportDetails, _playerIdRequesting);

		// An empty army shows the no-army text, judged by the container's child count after the
		// list is generated.
		_noArmyText.gameObject.SetActive(_unitAvailableContainer.transform.childCount <= 0);
	}

	/// <summary>
	/// Raises the answer support details event.
	/// </summary>
	/// <param name="cl">Cl.</param>
	private void onAnswerSupportDetails(ClientAction cl) {
		if(cl.success()) {
			// occupied and total are housing space at the target, and the selection restarts at
			// zero.
			_initialValueToDonate = cl.getResponse()["occupied"].AsInt;
			_currentToDonate = 0;
			_maxToDonate = cl.getResponse()["total"].AsInt;
			updateCurrentDonation();

			_requestWaiting--;
			if(_requestWaiting <= 0) {
				_donationDataObj.SetActive(true);
				_noData.hide();
			}

			// A total of zero or less means the target has no support housing.
			if(_maxToDonate <= 0) {
				_noHousingText.gameObject.SetActive(true);
			}
			else {
				_noHousingText.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Raises the answer player position event.
	/// </summary>
	/// <param name="cl">Cl.</param>
	private void onAnswerPlayerPos(ClientAction cl) {
		if(cl.success()) {
			BigMapExtensions.getCellFromRequest(ref _playerCell, cl);
			// An invalid cell logs an error and returns without decrementing _requestWaiting, so
			// the donation panel stays hidden.
			if(_playerCell.x == -1 || _playerCell.y == -1) {
				Debug.LogError("invalid pos");
				return;
			}
			// The coordinate text puts x into "<current>" and y into "<count>".
			KeyValuePair<string, string> paramX = new KeyValuePair<string, string>("<current>", _playerCell.x.ToString());
			KeyValuePair<string, string> paramY = new KeyValuePair<string, string>("<count>", _playerCell.y.ToString());
			_positionText.text = TextModel.findByNameAndReplaceLbs(TID.TID_BIG_MAP_COORDINATES, paramX, paramY);

			_requestWaiting--;
			if(_requestWaiting <= 0) {
				_donationDataObj.SetActive(true);
				_noData.hide();
			}
		}
	}

	/// <summary>
	/// Generates the available unit list.
	/// </summary>
	public void generateAvailableUnitList() {
		List<UnitProfiles.UnitP> myUnits = Singleton<DataPersistent>.Instance.getMainPlayer().getAttackSys().getUnitProfiles().getUnitPrototypes();
		_unitData = new Dictionary<TID, UnitCounter>();
		UnitCounter unitCounter;
		GUIDonateDialogElemnt newItem;
		for(int i = 0; i < myUnits.Count; i++) {
			// Each owned type starts with zero selected and its owned count as the maximum.
			unitCounter = new UnitCounter(myUnits[i].tid, 0, myUnits[i].level, myUnits[i].count);
			newItem = generateAvailableUnitIcon(unitCounter);
			newItem.init(this, unitCounter);
			_unitAvailableObjects.Add(myUnits[i].tid, newItem);
			_unitData.Add(myUnits[i].tid, unitCounter);
		}

		_unitAvailableContainer.Reposition(false);
		_unitAvailableContainer.resize(0.0f, 0.0f);
		// Scrolling is turned off when the resized list is narrower than its parent viewport.
		if(_unitAvailableContainer.GetComponent<RectTransform>().sizeDelta.x < _unitAvailableContainer.transform.parent.GetComponent<RectTransform>().sizeDelta.x) {
			_unitAvailableContainer.transform.parent.GetComponent<ScrollRect>().enabled = false;
		}
		else {
			_unitAvailableContainer.transform.parent.GetComponent<ScrollRect>().enabled = true;
		}

		// Runs after Reposition, so it adjusts the tiles that were just laid out.
		changePivotDelayed();
	}

	/// <summary>
	/// Changes the delayed.
	/// (This method will change the position, pivot and so...)
	/// </summary>
	private void changePivotDelayed() {
		RectTransform tilePosition;
		foreach(Transform item in _unitAvailableContainer.transform) {
			tilePosition = item.GetComponent<RectTransform>();
			// Moves each tile's pivot to its center and shifts the tile by half its size right and
			// down. For a tile pivoted at its top-left this keeps it in place; for example, a 100
			// by 100 tile at (0,0) moves to (50,-50).
			tilePosition.pivot = Vector2.one * 0.5f;
			tilePosition.anchoredPosition = new Vector2(tilePosition.anchoredPosition.x + tilePosition.sizeDelta.x * 0.5f, tilePosition.anchoredPosition.y - tilePosition.sizeDelta.y * 0.5f);
		}
	}
	
	/// <summary>
	/// Generates the unit icon.
	/// </summary>
	/// <returns>The unit icon.</returns>
	/// <param name="unitCounter">Unit counter.</param>
	public GUIDonateDialogElemnt generateAvailableUnitIcon(UnitCounter unitCounter) {
		GUIDonateDialogElemnt newItem = Instantiate(_prefabUnitAvailable);
		// Only creates and parents the icon. generateAvailableUnitList runs init and the layout
		// pass.
		newItem.transform.SetParent(_unitAvailableContainer.transform);
		newItem.transform.localScale = Vector3.one;

		return newItem;
	}

	/// <summary>
	/// Reposition the containers
	/// </summary>
	public GUIDonateDialogElemntSelected generateSelectedUnitIcon(UnitCounter unitCounter) {
		GUIDonateDialogElemntSelected newItem = Instantiate(_prefabUnitDonated);
		newItem.transform.SetParent(_unitDonatedContainer.transform);
		newItem.transform.localScale = Vector3.one;

		// Unlike the available list, the donated list is laid out again on every new icon, using
		// the same narrower-than-viewport scroll rule.
		_unitDonatedContainer.Reposition(true);
		_unitDonatedContainer.resize(0.0f, 0.0f);
		if(_unitDonatedContainer.GetComponent<RectTransform>().sizeDelta.x < _unitDonatedContainer.transform.parent.GetComponent<RectTransform>().sizeDelta.x) {
			_unitDonatedContainer.transform.parent.GetComponent<ScrollRect>().enabled = false;
		}
		else {
			_unitDonatedContainer.transform.parent.GetComponent<ScrollRect>().enabled = true;
		}

		return newItem;
	}

	/// <summary>
	/// Adds the unit.
	/// The method called if the user click top the addUnits zone
	/// </summary>
	/// <param name="tid">Tid.</param>
	/// <param name="number">Number.</param>
	public void addUnit(TID tid, int number, int level) {
		// number is the unit's housing space, so _currentToDonate grows by space while the counter
		// grows by one unit. For example, two picks of a 5-space unit give _currentToDonate 10 and
		// number 2.
		_currentToDonate += number;
		_unitData[tid].number++;
		if(_unitSelectedObjects.ContainsKey(tid)) {
			_unitSelectedObjects[tid].updateNumberUnit(_unitData[tid].number);
		}
		else {
			UnitCounter unitCounter = _unitData[tid];
			GUIDonateDialogElemntSelected newItem = generateSelectedUnitIcon(unitCounter);
			newItem.init(this, unitCounter);
			_unitSelectedObjects.Add(tid, newItem);
		}
		// The available icon shows owned minus selected; for example, 6 owned and 2 selected shows
		// 4.
		_unitAvailableObjects[tid].updateNumberUnits(_unitData[tid].maxNumber - _unitData[tid].number);
		updateCurrentDonation();
	}

	/// <summary>
	/// Removes the unit.
	/// </summary>
	/// <param name="tid">Tid.</param>
	/// <param name="number">Number.</param>
	public void removeUnit(TID tid, int number, int level) {
		_currentToDonate -= number;
		_unitData[tid].number--;

		if(_unitSelectedObjects.ContainsKey(tid)) {
			if(_unitData[tid].number <= 0) {
				// Detaching matters because Destroy is deferred to the end of the frame. Without
				// it, the Reposition below would still lay out the removed icon.
				_unitSelectedObjects[tid].transform.SetParent(null);
				Destroy(_unitSelectedObjects[tid].gameObject);
				_unitSelectedObjects.Remove(tid);

				_unitDonatedContainer.Reposition(true);
				_unitDonatedContainer.resize(0.0f, 0.0f);
				if(_unitDonatedContainer.GetComponent<RectTransform>().sizeDelta.x < _unitDonatedContainer.transform.parent.GetComponent<RectTransform>().sizeDelta.x) {
					_unitDonatedContainer.transform.parent.GetComponent<ScrollRect>().enabled = false;
				}
				else {
					_unitDonatedContainer.transform.parent.GetComponent<ScrollRect>().enabled = true;
				}
			}
			else {
				_unitSelectedObjects[tid].updateNumberUnit(_unitData[tid].number);
			}
		}
		_unitAvailableObjects[tid].updateNumberUnits(_unitData[tid].maxNumber - _unitData[tid].number);
		updateCurrentDonation();
	}

	/// <summary>
	/// Updates the current donation.
	/// </summary>
	public void updateCurrentDonation() {
		// Shows occupied plus selected space over the total; for example, 20 occupied, 10 selected
		// and a total of 35 gives "30/35".
		_currentSelected.text = (_initialValueToDonate + _currentToDonate) + "/" + _maxToDonate;
		if(_currentToDonate <= 0) {
			_sendButton.GetComponent<Image>().color = Color.gray;
			_alreadySet = false;
		}
		else if(!_alreadySet) {
			_sendButton.GetComponent<Image>().color = Color.white;
			_alreadySet = true;
		}
		updateTime();
	}

	/// <summary>
	/// Updates the time.
	/// </summary>
	public void updateTime() {
		float timeEnd = 0;
		// With nothing selected the time is zero. Otherwise getDuration uses the support research
		// level, both cells and the selected space.
		if(_currentToDonate > 0) {
			Player player = Singleton<DataPersistent>.Instance.getMainPlayer();
			Point playerCell = player.getPlayerInfo().getMapCell();
			int researchLevel = player.getReserachInfo().getLevel(TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT);
			
			timeEnd = BigMapExtensions.getDuration(TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT, researchLevel, playerCell, _playerCell, _currentToDonate);
		}
		_timeText.text = TimeUtils.getTimeString(timeEnd);
	}

	/// <summary>
	/// Raises the click in unit event.
	/// </summary>
	/// <param name="info">Info.</param>
	public void clickInUnit(UnitModel info) {
		// Types that cannot be donated are refused with a red message before any count is checked.
		bool canDonate = BaseModel<UnitModel>.getByTID(info.TID).CanDonate;
		if(!canDonate) {
			string title = TextModel.findByNameAndReplaceLbs(TID.TID_CANNOT_DONATE_THIS_UNITS);
			Singleton<BothGUIManager>.Instance.showMessage(title, Color.red);
			return;
		}
		
		// Two limits apply. The selected count must stay below the owned count, or the click is
		// ignored. Occupied plus selected plus this unit's space must also fit the total: with 20
		// occupied, 10 selected, space 5 and a total of 35, the unit fits exactly, but the next
		// one would need 40 and is refused.
		if(_unitData[info.TID].number < _unitData[info.TID].maxNumber) {
			if((_currentToDonate + _initialValueToDonate + info.HousingSpace) <= _maxToDonate) {
				addUnit(info.TID, info.HousingSpace, info.Level);
			}
			else {
				string title = TextModel.findByNameAndReplaceLbs(TID.TID_CANNOT_DONATE_MORE_UNITS);
				Singleton<BothGUIManager>.Instance.showMessage(title, Color.red);
			}
		}
	}
	
	/// <summary>
	/// Raises the click in remove unit event.
	/// </summary>
	/// <param name="info">Info.</param>
	public void clickInRemoveUnit(UnitModel info) {
		removeUnit(info.TID, info.HousingSpace, info.Level);
	}

	/// <summary>
	/// Raises the click in send event.
	/// </summary>
	public void clickInSend() {
		if(_currentToDonate > 0) {
			// Only one support movement of the main player may be moving at a time.
			if(!checkIfCanDoMovement()) {
				Singleton<BothGUIManager>.Instance.showMessage(TID.TID_ALREADY_HAS_ANOTHER_SUPPORT_MOVEMENT, Color.red);
				return;
			}
			calculateUnitsToSend();
			// Both details are requested again, so the send checks the target's current cell and
			// capacity rather than the values from opening.
			_requestWaiting = 2;
			_noData.show(0.0f);
			// The black background and loader cover the panel until sendUnits or cancelRequest
			// removes them.
			_blackBg.SetActive(true);
			_cancelSend = false;
			Client.sendCmd(CMD.IdToCell, onAnswerPlayerPosToSend, _playerIdRequesting);
			Client.sendCmd(CMD.RequestSupportDetails, onAnswerSupportDetailsToSend, _playerIdRequesting);
		}
	}

	/// <summary>
	/// Checks if can do movement.
	/// </summary>
	/// <returns><c>true</c>, if can do movement was checked, <c>false</c> otherwise.</returns>
	private bool checkIfCanDoMovement() {
		IList<MovableItem> movables = Singleton<BigMap>.Instance.getMovableItems();
		for(int i = movables.Count - 1; i >= 0; i--) {
			if(movables[i].getMoveInfo().isMainPlayer() && movables[i].getMoveInfo().moveTID == TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT && movables[i].getMoveInfo().isMoving()) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Raises the answer player position to send event.
	/// </summary>
	/// <param name="cl">Cl.</param>
	private void onAnswerPlayerPosToSend(ClientAction cl) {
		// If the other answer already cancelled, this one only hides the loader again, without a
		// second message.
		if(_cancelSend) {
			cancelRequest(true, false);
			return;
		}
		if(cl.success()) {
			Point newCell = new Point();
			BigMapExtensions.getCellFromRequest(ref newCell, cl);
			// The target must still be on the cell shown when the dialog opened. Otherwise the
			// send is cancelled, whichever answer came first.
			if(newCell.x == -1 || newCell.y == -1 || newCell.x != _playerCell.x || newCell.y != _playerCell.y) {
				cancelRequest(true);
			}
			else {
				_requestWaiting--;
				if(_requestWaiting <= 0) {
					sendUnits();
				}
			}
		}
		else {
			cancelRequest(true);
		}
	}

	/// <summary>
	/// Raises the answer support details to send event.
	/// </summary>
	/// <param name="cl">Cl.</param>
	private void onAnswerSupportDetailsToSend(ClientAction cl) {
		if(_cancelSend) {
			cancelRequest(false, false);
			return;
		}
		if(cl.success()) {
			int currentSupport = cl.getResponse()["occupied"].AsInt;
			int maxSupport = cl.getResponse()["total"].AsInt;
			// Refreshes the shown total. occupied is used only for the check below and is not
			// stored.
			_maxToDonate = maxSupport;
			updateCurrentDonation();

			// Compares the selected space with the free space now. For example, a total of 35 with
			// 25 occupied leaves 10, so a 15-space selection cancels with the storage message.
			if(_unitsToSend.getHousingSpace() > maxSupport - currentSupport) {
				cancelRequest(false);
				return;
			}
			_requestWaiting--;
			if(_requestWaiting <= 0) {
				sendUnits();
			}
		}
		else {
			cancelRequest(false);
		}
	}

	/// <summary>
	/// Cancels the request.
	/// This method is only called if the units has no be deployed
	/// </summary>
	/// <param name="cancelBecauseDifferentCells">If set to <c>true</c> cancel because different cells.</param>
	/// <param name="showMsg">If set to <c>true</c> show message.</param>
	private void cancelRequest(bool cancelBecauseDifferentCells, bool showMsg = true) {
		TID message;
		if(cancelBecauseDifferentCells) {
			message = TID.TID_DONATION_ERROR_DIFFERENT_CELLS;
		}
		else {
			message = TID.TID_DONATION_ERROR_CANNOT_STORAGE;
		}
		// _requestWaiting is left above zero here, so sendUnits cannot run for this attempt.
		_cancelSend = true;
		if(showMsg) {
			Singleton<BothGUIManager>.Instance.showMessage(message, Color.red);
		}

		_noData.hide();
		_blackBg.SetActive(false);
	}

	/// <summary>
	/// Calculates the units to send.
	/// </summary>
	private void calculateUnitsToSend() {
		_unitsToSend = new UnitProfiles();
		foreach(KeyValuePair<TID, UnitCounter> _data in _unitData) {
			// Only types with at least one selected unit are added, with their level and selected
			// count.
			if(_data.Value.number > 0) {
				_unitsToSend.addUnits(_data.Value.tid, _data.Value.level, _data.Value.number);
			}
		}
	}

	/// <summary>
	/// Sends the units.
	/// </summary>
	private void sendUnits() {
		_blackBg.SetActive(false);
		_noData.hide();
		_cancelSend = false;
		TID msg = TID.TID_DONATION_SUCCESSFUL;
		Singleton<BothGUIManager>.Instance.showMessage(msg, Color.white);

		// Passes the target cell, the target id, the chosen units and the player's attack system
		// to the support system, then hands the target name and units to the chat.
		Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys().sendUnitsToAndRemoveThemFromSystem(_playerCell, _playerIdRequesting, _unitsToSend, Singleton<DataPersistent>.Instance.getMainPlayer().getAttackSys());
		Singleton<GUIManager>.Instance.getChat().openHalf();
		Singleton<GUIManager>.Instance.getChat().specialMsgDonationDone(_playerName, _unitsToSend);
		hide();
	}

	/// <summary>
	/// Sets the name of the player and id to request.
	/// </summary>
	/// <param name="playerName">Player name.</param>
	/// <param name="playerId">Player identifier.</param>
	public void setPlayerNameAndIdToRequest(string playerName, string playerId) {
		_playerName = playerName;
		_playerIdRequesting = playerId;
	}

	/// <summary>
	/// Hide this dialog
	/// </summary>
	public override void hide() {
		// Clears the target id first, so updateData refuses to run until
		// setPlayerNameAndIdToRequest is called again.
		_playerIdRequesting = string.Empty;
		base.hide();
		// Destroys every icon in both lists and empties all three dictionaries, ready for the next
		// generateAvailableUnitList.
		_unitData.Clear();
		foreach(KeyValuePair<TID, GUIDonateDialogElemnt> dialog in _unitAvailableObjects) {
			Destroy(dialog.Value.gameObject);
		}
		_unitAvailableObjects.Clear();

		foreach(KeyValuePair<TID, GUIDonateDialogElemntSelected> dialog in _unitSelectedObjects) {
			Destroy(dialog.Value.gameObject);
		}
		_unitSelectedObjects.Clear();
	}
}
