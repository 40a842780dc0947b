/*
 * Shows one clan's details and member list, fetched from the server, and runs the join, leave,
 * promote, demote, kick, donate and view-on-map actions for it. init caches the widgets and the
 * pooled member rows. setClanIdRequesting may choose a clan before updateData; otherwise
 * updateData falls back to the player's own clan. updateData then shows the loading view and,
 * after a short timer, requests the clan info. onClanAnswer stores the reply in _clanInfo, sorts
 * the members and derives the join flags that updateTopInfo, updatePlayerListInfo and
 * clickInJoinClan read. The join, leave and kick answer handlers clear the parent dialog's
 * requesting flag whether or not the call succeeded.
 */
using System;
using System.Collections.Generic;
using GarnoVik.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIClanInfoTab : MonoBehaviour
{
	private const int LEADER_BOARD_CAPACITY = 100;

	private GUIClanDialog _clanDialog;

	private Image _clanHonorImage;

	private Image _clanIconBg;

	private Image _clanIconSymbol;

	private TextMeshProUGUI _clanTagAndName;

	private TextMeshProUGUI _honorAmountText;

	private TextMeshProUGUI _totalCrownsText;

	private TextMeshProUGUI _countryText;

	private TextMeshProUGUI _crownsReqText;

	private TextMeshProUGUI _numMembersText;

	private TextMeshProUGUI _descriptionText;

	private GameObject _clanSettingsButton;

	private GameObject _clanJoinButton;

	private GameObject _clanLeaveButton;

	private List<GUIClanUserInfo> _allUserInfo;

	private UIInfiniteScroll _scroll;

	private GameObject _data;

	private GameObject _botData;

	private LoadingImg _noData;

	private GUIPlayerInfoMenu _playerInfoMenu;

	/// <summary>
	/// Id of the clan to show. hide empties it, so a caller that wants a clan other than the
	/// player's own must call setClanIdRequesting after hide and before updateData.
	/// </summary>
	private string _clanIdRequesting;

	private ClanInfo _clanInfo;

	private Countries _countries;

	private List<ClanInfo.ClanMemberInfo> _clanMembers;

	private ClanRoleModel _myRole;

	/// <summary>
	/// Member picked in clickInKickOut. confirmKickOut and onAnswerKickOut read it later, once the
	/// confirmation is accepted.
	/// </summary>
	private ClanInfo.ClanMemberInfo _clanMemberTemp;

	private bool _showBackButton;

	/// <summary>
	/// These three flags are set in onClanAnswer. updateTopInfo uses them to grey the join button,
	/// and clickInJoinClan uses them to pick the refusal message.
	/// </summary>
	private bool _hasClan;

	private bool _enoughCrowns;

	private bool _clanFull;

	/// <summary>
	/// Seconds that updateData waits, through the time planner, before finishFadeIn sends the
	/// request.
	/// </summary>
	private float _delay = 0.2f;

	/// <summary>
	/// Row chosen for the leader handover in clickInPromote. confirmChangeLeader reads it when that
	/// confirmation is accepted.
	/// </summary>
	private GUIClanUserInfo _userInfoToPromote;

	private string _myId;

	public void init(GUIClanDialog clanDialog)
	{
		_clanDialog = clanDialog;
		_clanTagAndName = base.transform.Find("Top/Data/ClanName").GetComponent<TextMeshProUGUI>();
		_clanHonorImage = base.transform.Find("Top/Data/ClanIcon/ClanHonorIcon").GetComponent<Image>();
		_clanIconBg = base.transform.Find("Top/Data/ClanIcon/ClanIconBackground").GetComponent<Image>();
		_clanIconSymbol = base.transform.Find("Top/Data/ClanIcon/ClanIconSymbol").GetComponent<Image>();
		_honorAmountText = base.transform.Find("Top/Data/Rank/Honor/HonorAmount").GetComponent<TextMeshProUGUI>();
		_totalCrownsText = base.transform.Find("Top/Data/Rank/Crowns/CrownsAmount").GetComponent<TextMeshProUGUI>();
		_countryText = base.transform.Find("Top/Data/Rank/Country/CountryAmount").GetComponent<TextMeshProUGUI>();
		_crownsReqText = base.transform.Find("Top/Data/Rank/CrownsReq/CrownsReqAmount").GetComponent<TextMeshProUGUI>();
		_numMembersText = base.transform.Find("Top/Data/Rank/Members/MembersAmount").GetComponent<TextMeshProUGUI>();
		_descriptionText = base.transform.Find("Top/Data/DescAndButtons/Description").GetComponent<TextMeshProUGUI>();
		_clanSettingsButton = base.transform.Find("Top/Data/DescAndButtons/ClanSettingButton").gameObject;
		_clanJoinButton = base.transform.Find("Top/Data/DescAndButtons/JoinButton").gameObject;
		_clanLeaveButton = base.transform.Find("Top/Data/DescAndButtons/LeaveButton").gameObject;
		_scroll = base.transform.Find("Bot/Scroll").GetComponent<UIInfiniteScroll>();
		_playerInfoMenu = base.transform.Find("Bot/PlayerInfoMenu").GetComponent<GUIPlayerInfoMenu>();
		_playerInfoMenu.init(this);
		_data = base.transform.Find("Top/Data").gameObject;
		_botData = base.transform.Find("Bot").gameObject;
		_noData = base.transform.Find("Top/NoData").GetComponent<LoadingImg>();
		_countries = new Countries();
		initClanUserInfo();
	}

	/// <summary>
	/// Every child of the scroll content is expected to carry a GUIClanUserInfo. Each one is
	/// initialized once and kept in child order as the row pool that updatePlayerListInfo fills.
	/// </summary>
	public void initClanUserInfo()
	{
		_allUserInfo = new List<GUIClanUserInfo>();
		foreach (Transform item in _scroll.content.transform)
		{
			GUIClanUserInfo component = item.GetComponent<GUIClanUserInfo>();
			component.init();
			_allUserInfo.Add(component);
		}
	}

	/// <summary>
	/// Shows the loading view at once and defers the server call, so the request goes out _delay
	/// seconds later in finishFadeIn.
	/// </summary>
	public void updateData()
	{
		_myId = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
		setLoading(true);
		// An empty id means no clan was chosen with setClanIdRequesting, so the player's own clan
		// is requested.
		if (string.IsNullOrEmpty(_clanIdRequesting))
		{
			_clanIdRequesting = Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().getClanInfo().id;
		}
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _delay, new InvokeTimeFinish(finishFadeIn), 0.2f);
	}

	private void finishFadeIn()
	{
		// If the id is still empty, only an error is logged and no request is sent.
		if (!string.IsNullOrEmpty(_clanIdRequesting))
		{
			Client.sendCmd(CMD.RequestClanInfo, onClanAnswer, _clanIdRequesting);
		}
		else
		{
			Debug.LogError("not clan id setted");
		}
	}

	private void onClanAnswer(ClientAction clientAction)
	{
		// A failed answer returns before setLoading(false), so the loading view set by updateData
		// remains.
		if (!clientAction.success())
		{
			return;
		}
		setLoading(false);
		SimpleJSON.JSONNode response = clientAction.getResponse();
		_clanInfo = new ClanInfo(response["c"]);
		// When the shown clan is the player's own, the fresh data also replaces the player's
		// cached clan info.
		if (Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().hasClan() && _clanInfo.id == Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().getClanInfo().id)
		{
			Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().setClanInfo(_clanInfo);
		}
		_clanMembers = _clanInfo.members;
		_clanMembers.Sort(sortByRoleAndCrown);
		_hasClan = Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().hasClan();
		// Equal counts pass: 1000 required and 1000 owned gives true. The clan counts as full once
		// numMembers reaches CLAN_MAX_MEMBERS.
		_enoughCrowns = _clanInfo.reqCrowns <= Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getCrowns();
		_clanFull = _clanInfo.numMembers >= BaseModel<GlobalsModel>.FindByName("CLAN_MAX_MEMBERS").NumberValue;
		updateTopInfo();
		updatePlayerListInfo();
	}

	/// <summary>
	/// Comparison for List.Sort that puts the higher role first, then more crowns, and returns 0
	/// when both are equal. For example, (role 2, 300), (role 4, 100) and (role 2, 500) sort to the
	/// role 4 member, then role 2 with 500, then role 2 with 300.
	/// </summary>
	private int sortByRoleAndCrown(ClanInfo.ClanMemberInfo u1, ClanInfo.ClanMemberInfo u2)
	{
		if (u1.role > u2.role)
		{
			return -1;
		}
		if (u2.role > u1.role)
		{
			return 1;
		}
		if (u1.crowns > u2.crowns)
		{
			return -1;
		}
		if (u2.crowns > u1.crowns)
		{
			return 1;
		}
		return 0;
	}

	private void updateTopInfo()
	{
		ClanHonorModel honorModel = ClanHonorModel.getHonorModel(_clanInfo.honor);
		if (honorModel != null)
		{
			_clanHonorImage.gameObject.SetActive(true);
			_clanHonorImage.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(honorModel.LevelBadgeExportName);
			_clanHonorImage.SetNativeSize();
			_clanHonorImage.rectTransform.sizeDelta *= 2f;
			// The badge is moved up by the model's OffsetY times its world y-scale, divided by the
			// parent's local y-scale. The badge, flag background and symbol are all drawn at twice
			// their native size.
			_clanHonorImage.transform.localPosition = Vector3.up * honorModel.OffsetY * _clanHonorImage.transform.lossyScale.y / _clanHonorImage.transform.parent.localScale.y;
		}
		else
		{
			_clanHonorImage.gameObject.SetActive(false);
		}
		_clanIconBg.color = ClanFlagModel.getColor(_clanInfo.iconBannerColor);
		_clanIconBg.SetNativeSize();
		_clanIconBg.rectTransform.sizeDelta *= 2f;
		_clanIconSymbol.sprite = ClanFlagModel.getIconUI(_clanInfo.iconSymbol);
		_clanIconSymbol.color = ClanFlagModel.getColor(_clanInfo.iconSymbolColor);
		_clanIconSymbol.SetNativeSize();
		_clanIconSymbol.rectTransform.sizeDelta *= 2f;
		_clanTagAndName.text = "<color=#CB95FFFF>[" + _clanInfo.tag + "]</color> " + _clanInfo.name;
		_honorAmountText.text = _clanInfo.honor.ToString();
		_totalCrownsText.text = _clanInfo.crowns.ToString();
		_countryText.text = _countries.getCountries()[_clanInfo.country];
		_crownsReqText.text = _clanInfo.reqCrowns.ToString();
		int maxMembers = BaseModel<GlobalsModel>.FindByName("CLAN_MAX_MEMBERS").NumberValue;
		_numMembersText.text = _clanInfo.numMembers + "/" + maxMembers;
		_descriptionText.text = _clanInfo.description;
		string playerID = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
		int role;
		// For a listed member, the leave button replaces the join button. Leave is greyed for role
		// value 4 while other members remain, which is the same case clickInLeaveClan refuses.
		// Settings appear only if the role can modify them.
		if (isInClan(playerID, _clanInfo.members, out role))
		{
			_myRole = ClanRoleModel.getRoleByID(role);
			if (!_clanLeaveButton.activeSelf)
			{
				_clanLeaveButton.SetActive(true);
			}
			if (_clanInfo.numMembers > 1 && role == 4)
			{
				_clanLeaveButton.GetComponent<Image>().color = Color.grey;
			}
			else
			{
				_clanLeaveButton.GetComponent<Image>().color = Color.white;
			}
			if (_clanJoinButton.activeSelf)
			{
				_clanJoinButton.SetActive(false);
			}
			if (_myRole.CanModifySettings)
			{
				if (!_clanSettingsButton.activeSelf)
				{
					_clanSettingsButton.SetActive(true);
				}
			}
			else if (_clanSettingsButton.activeSelf)
			{
				_clanSettingsButton.SetActive(false);
			}
		}
		else
		{
			// For a non-member _myRole is null. clickInLeaveClan checks for that, and
			// clickInClanUserInfo passes it to the player menu.
			_myRole = null;
			if (_clanSettingsButton.activeSelf)
			{
				_clanSettingsButton.SetActive(false);
			}
			if (_clanLeaveButton.activeSelf)
			{
				_clanLeaveButton.SetActive(false);
			}
			if (!_clanJoinButton.activeSelf)
			{
				_clanJoinButton.SetActive(true);
			}
			// Grey is only a hint and the button stays clickable. clickInJoinClan tests the same
			// three conditions to show why joining is refused.
			if (_hasClan || !_enoughCrowns || _clanFull)
			{
				_clanJoinButton.GetComponent<Image>().color = Color.gray;
			}
			else
			{
				_clanJoinButton.GetComponent<Image>().color = Color.white;
			}
		}
	}

	/// <summary>
	/// Searches from the end of the list and reports the first id match found there. role stays -1
	/// when the player is not listed.
	/// </summary>
	private bool isInClan(string playerId, List<ClanInfo.ClanMemberInfo> members, out int role)
	{
		role = -1;
		for (int i = members.Count - 1; i >= 0; i--)
		{
			if (members[i].id == playerId)
			{
				role = members[i].role;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Activates one pooled row per member, in sorted order, and deactivates the rest. For example,
	/// 3 members with 10 pooled rows leave rows 3 to 9 hidden.
	/// </summary>
	private void updatePlayerListInfo()
	{
		for (int i = 0; i < _allUserInfo.Count; i++)
		{
			if (i < _clanMembers.Count)
			{
				if (!_allUserInfo[i].gameObject.activeSelf)
				{
					_allUserInfo[i].gameObject.SetActive(true);
				}
				updateUserInfo(_allUserInfo[i].gameObject, i);
			}
			else if (_allUserInfo[i].gameObject.activeSelf)
			{
				_allUserInfo[i].gameObject.SetActive(false);
			}
		}
		int lastIndex = _clanMembers.Count - 1;
		// The scroll gets the member count, since lastIndex + 1 equals _clanMembers.Count; with no
		// members it is 0.
		_scroll.SetNumElements(lastIndex + 1);
		_scroll.moveTop();
	}

	/// <summary>
	/// Fills a row for any data index into _clanInfo.members and hides the row when the index is
	/// past the end. The row receives its 1-based rank (posData + 1) and whether that member is the
	/// player.
	/// </summary>
	public void updateUserInfo(GameObject userInfo, int posData)
	{
		if (_clanInfo.members.Count > posData)
		{
			if (!userInfo.gameObject.activeSelf)
			{
				userInfo.gameObject.SetActive(true);
			}
			userInfo.GetComponent<GUIClanUserInfo>().updateData(this, _clanInfo.members[posData], posData + 1, _myId == _clanInfo.members[posData].id);
		}
		else if (userInfo.gameObject.activeSelf)
		{
			userInfo.gameObject.SetActive(false);
		}
	}

	public void hide()
	{
		_noData.hide();
		_playerInfoMenu.hide();
		_showBackButton = true;
		// Clearing the id makes the next updateData fall back to the player's own clan.
		_clanIdRequesting = string.Empty;
		base.gameObject.SetActive(false);
	}

	public void onDisable()
	{
		_scroll.verticalNormalizedPosition = 1f;
	}

	public void clickInBack()
	{
		hide();
	}

	public void clickInClanSettings()
	{
		_clanDialog.clickInClanSettings();
	}

	public void clickInJoinClan()
	{
		// The checks run in order, so an existing clan membership is reported before missing
		// crowns or a full clan.
		if (_hasClan || !_enoughCrowns || _clanFull)
		{
			if (_hasClan)
			{
				Singleton<BothGUIManager>.Instance.showMessage(TID.TID_TEXT_LEAVE_CLAN_FIRST, Color.red);
			}
			else if (!_enoughCrowns)
			{
				Singleton<BothGUIManager>.Instance.showMessage(TID.TID_TEXT_CLAN_NOT_ENOUGH_CROWN, Color.red);
			}
			else if (_clanFull)
			{
				Singleton<BothGUIManager>.Instance.showMessage(TID.TID_MESSAGE_CLAN_FULL, Color.red);
			}
		}
		else
		{
			// The click is ignored while the parent dialog has a request in flight, so repeated
			// clicks send only one join.
			if (_clanDialog.isRequesting())
			{
				return;
			}
			setLoading(false);
			// The join sends the clan id plus the player's id, name, crowns, honor and level, all
			// as strings.
			Client.sendCmd(CMD.JoinClan, onJoinClan, _clanInfo.id, Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID(), Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerName(), Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getCrowns().ToString(), Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getHonor().ToString(), Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerLevel().ToString());
			_clanDialog.setRequesting(true);
		}
	}

	private void onJoinClan(ClientAction cl)
	{
		if (cl.success())
		{
			// On success the clan info fetched for this tab becomes the player's clan locally. The
			// experience counter and the dialog are then refreshed, and the chat gets a join
			// message.
			Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().setClanInfo(_clanInfo);
			GameObject.Find("ExpCounter").GetComponent<PlayerExpCounter>().updateData();
			_clanDialog.updateData();
			Singleton<BothGUIManager>.Instance.showMessage(TID.TID_CLAN_CONFIRMATION_JOIN, Color.white, "<current>", _clanInfo.name);
			Singleton<GUIManager>.Instance.getChat().specialMsgJoinToClan();
			Singleton<GUIManager>.Instance.getChat().openHalf();
			Singleton<GUIManager>.Instance.getChat().clickInClanChat(false);
		}
		// The flag is cleared on failure too, so joining can be tried again.
		_clanDialog.setRequesting(false);
	}

	public void clickInLeaveClan()
	{
		// The same condition greys the leave button in updateTopInfo. A player with no role in
		// this clan is never refused here.
		if (_clanInfo.numMembers > 1 && _myRole != null && _myRole.RoleID == 4)
		{
			Singleton<BothGUIManager>.Instance.showMessage(TID.TID_CLAN_LEADER_LEAVE_MESSAGE, Color.red);
			return;
		}
		GUIConfirmationDialogInfo gUIConfirmationDialogInfo = new GUIConfirmationDialogInfo();
		gUIConfirmationDialogInfo.headerText = TID.TID_LEAVE_CLAN_CONFIRMATION_HEADER;
		gUIConfirmationDialogInfo.mainText = TID.TID_LEAVE_CLAN_CONFIRMATION;
		gUIConfirmationDialogInfo.acceptMethod = leaveClanConfirmation;
		gUIConfirmationDialogInfo.oneButton = false;
		GUIConfirmationDialogInfo confirmationDialogInfo = gUIConfirmationDialogInfo;
		Singleton<BothGUIManager>.Instance.showConfirmationDialog(confirmationDialogInfo);
	}

	/// <summary>
	/// Runs only when the confirmation is accepted. The leaving flag stays set until onLeaveClan
	/// gets its answer, which clears it even on failure.
	/// </summary>
	private void leaveClanConfirmation()
	{
		Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().setLeavingClan(true);
		string playerID = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
		Client.sendCmd(CMD.LeaveClan, onLeaveClan, _clanInfo.id, playerID);
		_clanDialog.setRequesting(true);
		_playerInfoMenu.hide();
	}

	private void onLeaveClan(ClientAction cl)
	{
		if (cl.success())
		{
			Singleton<GUIManager>.Instance.getChat().specialMsgLeftToClan();
			Singleton<BothGUIManager>.Instance.showMessage(TID.TID_CLAN_CONFIRMATION_LEAVE, Color.white, "<current>", _clanInfo.name);
			// Success clears the player's clan info before the dialog refresh, so the refresh sees
			// no clan.
			Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().setClanInfo(null);
			GameObject.Find("ExpCounter").GetComponent<PlayerExpCounter>().updateData();
			_clanDialog.updateData();
		}
		_clanDialog.setRequesting(false);
		Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().setLeavingClan(false);
	}

	public void clickInViewInMap(GUIClanUserInfo userInfo)
	{
		_playerInfoMenu.hide();
		// This tab and a visible rank dialog close at once. The whole clan dialog closes only when
		// the move reports success through onSuccessfulMoveTo.
		BigMapExtensions.idToCellThenMove(userInfo.getUserInfo().id, onSuccessfulMoveTo);
		hide();
		GUIElement gUIElementyByName = Singleton<GUIManager>.Instance.getGUIElementyByName(GUIManager.Dialogs.RankDialog);
		if (gUIElementyByName.isVisible())
		{
			gUIElementyByName.hide();
		}
	}

	private void onSuccessfulMoveTo(Point obj)
	{
		_clanDialog.hide();
	}

	public void clickInDonate(GUIClanUserInfo userInfo)
	{
		GUIElement gUIElementyByName = Singleton<GUIManager>.Instance.getGUIElementyByName(GUIManager.Dialogs.DonateTroopDialog);
		// If the donate dialog is not found, nothing opens, but the player menu still closes.
		if (gUIElementyByName != null)
		{
			gUIElementyByName.GetComponent<GUIDonateTroopDialog>().setPlayerNameAndIdToRequest(userInfo.getUserInfo().name, userInfo.getUserInfo().id);
			Singleton<GUIManager>.Instance.openDialog(GUIManager.Dialogs.DonateTroopDialog);
		}
		_playerInfoMenu.hide();
	}

	public void clickInPromote(GUIClanUserInfo userInfo)
	{
		_playerInfoMenu.hide();
		// Promotion is one step up. Reaching ClanInfo.LEADER_ROLE asks for a handover
		// confirmation. Otherwise, if canPromote accepts the role, the change is sent without an
		// answer handler and the row is updated at once; else a max-reached message is shown.
		int newRole = userInfo.getUserInfo().role + 1;
		if (newRole == ClanInfo.LEADER_ROLE)
		{
			replaceLeaderConfirmation();
			// Stored right after the dialog is shown; confirmChangeLeader reads it only on accept.
			_userInfoToPromote = userInfo;
		}
		else if (_clanInfo.canPromote(newRole))
		{
			Singleton<GUIManager>.Instance.getChat().specialMsgPromotedClan(userInfo.getUserInfo().name, ClanRoleModel.getRoleByID(newRole).ClanRoleName);
			Client.sendCmd(CMD.ChangeClanRole, _clanInfo.id, userInfo.getUserInfo().id, newRole.ToString());
			userInfo.updateRole(newRole);
			Singleton<BothGUIManager>.Instance.showMessage(TID.TID_CLAN_CONFIRMATION_PROMOTE, Color.white, "<current>", userInfo.getUserInfo().name, "<count>", ClanRoleModel.getRoleByID(newRole).Name);
		}
		else
		{
			Singleton<BothGUIManager>.Instance.showMessage(TID.TID_CLAN_REACH_MAX_THIS_ROLE, Color.white);
		}
	}

	private void replaceLeaderConfirmation()
	{
		GUIConfirmationDialogInfo gUIConfirmationDialogInfo = new GUIConfirmationDialogInfo();
		gUIConfirmationDialogInfo.headerText = TID.TID_CONFIRMATION_PROMOTE_LEADER_HEADER;
		gUIConfirmationDialogInfo.mainText = TID.TID_CONFIRMATION_PROMOTE_LEADER_MAIN;
		gUIConfirmationDialogInfo.oneButton = false;
		gUIConfirmationDialogInfo.acceptMethod = confirmChangeLeader;
		GUIConfirmationDialogInfo confirmationDialogInfo = gUIConfirmationDialogInfo;
		Singleton<BothGUIManager>.Instance.showConfirmationDialog(confirmationDialogInfo);
	}

	private void confirmChangeLeader()
	{
		// The handover sends two role changes, neither with an answer handler: the chosen member
		// to role value 4 and the player to role value 3. The dialog is then refreshed.
		Singleton<GUIManager>.Instance.getChat().specialMsgPromotedClan(_userInfoToPromote.getUserInfo().name, ClanRoleModel.getRoleByID(4).ClanRoleName);
		Client.sendCmd(CMD.ChangeClanRole, _clanInfo.id, _userInfoToPromote.getUserInfo().id, 4.ToString());
		string playerID = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
		Client.sendCmd(CMD.ChangeClanRole, _clanInfo.id, playerID, 3.ToString());
		_clanDialog.updateData();
		Singleton<BothGUIManager>.Instance.showMessage(TID.TID_CLAN_CONFIRMATION_PROMOTE, Color.white, "<current>", _userInfoToPromote.getUserInfo().name, "<count>", ClanRoleModel.getRoleByID(4).Name);
	}

	public void clickInDemote(GUIClanUserInfo userInfo)
	{
		_playerInfoMenu.hide();
		// Demotion steps down one role, then keeps stepping down while canPromote rejects the
		// role. The post-decrement allows at most five extra steps: the triesLeft checks of 4, 3,
		// 2, 1 and 0 pass, and -1 stops the loop. For example, role 3, with 2 and 1 rejected and 0
		// accepted, ends at 0.
		int newRole = userInfo.getUserInfo().role - 1;
		int triesLeft = 4;
		while (!_clanInfo.canPromote(newRole) && triesLeft-- >= 0)
		{
			newRole--;
		}
		Singleton<GUIManager>.Instance.getChat().specialMsgDemotedClan(userInfo.getUserInfo().name, ClanRoleModel.getRoleByID(newRole).ClanRoleName);
		Client.sendCmd(CMD.ChangeClanRole, _clanInfo.id, userInfo.getUserInfo().id, newRole.ToString());
		userInfo.updateRole(newRole);
		Singleton<BothGUIManager>.Instance.showMessage(TID.TID_CLAN_CONFIRMATION_DEMOTE, Color.white, "<current>", userInfo.getUserInfo().name, "<count>", ClanRoleModel.getRoleByID(newRole).Name);
	}

	public void clickInKickOut(GUIClanUserInfo userInfo)
	{
		_clanMemberTemp = userInfo.getUserInfo();
		_playerInfoMenu.hide();
		GUIConfirmationDialogInfo gUIConfirmationDialogInfo = new GUIConfirmationDialogInfo();
		gUIConfirmationDialogInfo.headerText = TID.TID_KICK_OUT_CLAN_CONFIRMATION_HEADER;
		gUIConfirmationDialogInfo.mainText = TID.TID_KICK_OUT_CLAN_CONFIRMATION;
		gUIConfirmationDialogInfo.oneButton = false;
		gUIConfirmationDialogInfo.acceptMethod = confirmKickOut;
		GUIConfirmationDialogInfo confirmationDialogInfo = gUIConfirmationDialogInfo;
		Singleton<BothGUIManager>.Instance.showConfirmationDialog(confirmationDialogInfo);
	}

	public void confirmKickOut()
	{
		// Kicking reuses the leave command with the member's id. The kick message is shown as soon
		// as the request is sent, before the answer arrives.
		Client.sendCmd(CMD.LeaveClan, onAnswerKickOut, _clanInfo.id, _clanMemberTemp.id);
		_clanDialog.setRequesting(true);
		Singleton<BothGUIManager>.Instance.showMessage(TID.TID_CLAN_CONFIRMATION_KICK, Color.white, "<current>", _clanMemberTemp.name);
		_playerInfoMenu.hide();
	}

	private void onAnswerKickOut(ClientAction cl)
	{
		if (cl.success())
		{
			Singleton<GUIManager>.Instance.getChat().specialMsgKickOutClan(_clanMemberTemp.name);
			_clanDialog.updateData();
		}
		_clanDialog.setRequesting(false);
	}

	public void onScrollMove(Vector2 scroll)
	{
		// Only a vertical speed above 1 in either direction closes the open player menu. A menu
		// that is already hiding is left alone.
		if (_scroll.velocity.y < -1f || _scroll.velocity.y > 1f)
		{
			if (_playerInfoMenu.isVisible() && !_playerInfoMenu.isHidding())
			{
				_playerInfoMenu.hide();
			}
		}
	}

	public void clickInClanUserInfo(GUIClanUserInfo infoUser)
	{
		// The menu gets the player's own role, which is null for non-members, together with the
		// clicked row.
		_playerInfoMenu.show();
		_playerInfoMenu.updateData(_myRole, infoUser);
	}

	public void setClanIdRequesting(string clanId)
	{
		_clanIdRequesting = clanId;
	}

	public void setShowBackButton(bool showBackButton)
	{
		_showBackButton = showBackButton;
	}

	/// <summary>
	/// true disables the join button and swaps the data and member panels for the loader; false
	/// reverses each of those steps. The player menu is hidden either way.
	/// </summary>
	private void setLoading(bool loading)
	{
		if (loading)
		{
			(_clanJoinButton.GetComponent<UIButton>() as Selectable).interactable = false;
			_playerInfoMenu.hide();
			_data.SetActive(false);
			_noData.show();
			_noData.gameObject.SetActive(true);
			_botData.SetActive(false);
		}
		else
		{
			(_clanJoinButton.GetComponent<UIButton>() as Selectable).interactable = true;
			_playerInfoMenu.hide();
			_data.SetActive(true);
			_noData.hide();
			_noData.gameObject.SetActive(false);
			_botData.SetActive(true);
		}
	}

	public ClanInfo getClanInfo()
	{
		return _clanInfo;
	}
}
