/*
 * Renders one chat message in the full layout: league icon, honor badge, level, clan banner and
 * tag, title, name, text and time ago. init caches the children by path and must run before
 * updateData. updateData picks a layout by message kind (special, normal, clan status or donation)
 * and then refreshes the time. For normal messages, coordinate pairs in the text are found with a
 * regex, underlined and coloured, and collected into _positions, which GUIChatBubble reads through
 * getAllPoints. clickInPosButton takes an "x,y" string and selects that node on the big map. It
 * then either loads the big map scene or moves to the cell.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUIChatFullMessage : MonoBehaviour
{
	private GUIChat _chat;

	private UIButton _button;

	private UnityEngine.UI.Image _leagueIconImage;
	private UnityEngine.UI.Image _levelBadgeImage;
	private TextMeshProUGUI _levelText;

	private GameObject _clanIcon;
	private UnityEngine.UI.Image _clanHonorImage;
	private UnityEngine.UI.Image _clanBgImage;
	private UnityEngine.UI.Image _clanSymbolImage;
	private TextMeshProUGUI _clanNameText;

	private TextMeshProUGUI _titleText;
	private TextMeshProUGUI _playerNameText;

	private TextMeshProUGUI _mainText;

	private TextMeshProUGUI _timeAgoText;

	private Transform _rightSizeTrans;

	/// <summary>
	/// Replaced by a new list on each setNormalMsg and filled only with coordinates that pass the
	/// map bounds check.
	/// </summary>
	private List<Point> _positions;

	private ChatMessageInfo _message;

	private bool _clickable;

	/// <summary>
	/// Matches one to four digits, one separator (comma, dot, x, X or whitespace), then one to four
	/// digits. For example it matches "12,34", "5x6" and "100 200".
	/// </summary>
	private Regex _positionRegularExp = new Regex(@"\d{1,4}[,\.xX\s]\d{1,4}");

	public bool _setTime = false;

	/// <summary>
	/// _lastIndex marks the end of the last highlighted match in _mainText.text; everything before
	/// it has already been copied into _tempText.
	/// </summary>
	private int _lastIndex = 0;
	private int _modIndex = 0;

	/// <summary>
	/// Accumulates the rebuilt text while matches are highlighted; it is reset at the start of each
	/// normal message.
	/// </summary>
	private string _tempText = string.Empty;

	public void init(GUIChat chat)
	{
		_chat = chat;

		_button = GetComponent<UIButton>();

		_leagueIconImage = transform.Find("LeftSize/LeagueIcon").GetComponent<UnityEngine.UI.Image>();
		_levelBadgeImage = transform.Find("LeftSize/LevelBadge").GetComponent<UnityEngine.UI.Image>();
		_levelText = transform.Find("LeftSize/LevelBadge/LevelText").GetComponent<TextMeshProUGUI>();

		_clanIcon = transform.Find("RightSize/ClanAndName/ClanImage").gameObject;
		_clanHonorImage = transform.Find("RightSize/ClanAndName/ClanImage/ClanHonorBg").GetComponent<UnityEngine.UI.Image>();
		_clanBgImage = transform.Find("RightSize/ClanAndName/ClanImage/ClanBanner").GetComponent<UnityEngine.UI.Image>();
		_clanSymbolImage = transform.Find("RightSize/ClanAndName/ClanImage/ClanSymbol").GetComponent<UnityEngine.UI.Image>();
		_clanNameText = transform.Find("RightSize/ClanAndName/ClanName").GetComponent<TextMeshProUGUI>();
	
		_titleText = transform.Find("RightSize/ClanAndName/PlayerTitle").GetComponent<TextMeshProUGUI>();
		_playerNameText = transform.Find("RightSize/ClanAndName/PlayerName").GetComponent<TextMeshProUGUI>();

		_mainText = transform.Find("RightSize/Text").GetComponent<TextMeshProUGUI>();

		_timeAgoText = transform.Find("RightSize/TimeAgo").GetComponent<TextMeshProUGUI>();

		_rightSizeTrans = transform.Find("RightSize");

		_positions = new List<Point>();
	}

	public void updateData(ChatMessageInfo message, TextFilter filter)
	{
		_message = message;

		setMsg(filter);

		updateTime();
	}

	private void setMsg(TextFilter filter)
	{
		// Special messages are checked before the type. A type matching none of the cases leaves
		// the view as the previous message set it.
		if (_message.isSpecial())
		{
			setSpecialMessage();
		}
		else
		{
			switch (_message.type)
			{
				case TID.TID_TYPE_CHAT_MSG_NORMAL: { setNormalMsg(filter); }break;
				case TID.TID_TYPE_CHAT_MSG_CLAN_STATUS: { setClanStatusMsg(filter); }break;
				case TID.TID_TYPE_CHAT_MSG_CLAN_DONATION: { setClanDonationMsg(filter); }break;
			}
		}
	}

	private void setNormalMsg(TextFilter filter)
	{
		if (!_leagueIconImage.gameObject.activeSelf){ _leagueIconImage.gameObject.SetActive(true); }
		// The league icon is chosen from the message's crown count, and the level badge from its
		// honor value.
		_leagueIconImage.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(LeaguesModel.getByCrowns(_message.crown).ExportName);

		HonorModel honorModel = HonorModel.getHonorModel(_message.honor);
		if (!_levelBadgeImage.gameObject.activeSelf){ _levelBadgeImage.gameObject.SetActive(true); }
		_levelBadgeImage.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(honorModel.LevelBadgeExportName);

		if (!_levelText.gameObject.activeSelf){ _levelText.gameObject.SetActive(true); }
		_levelText.text = _message.level.ToString();

		if (!string.IsNullOrEmpty(_message.clanId))
		{
			if (!_clanIcon.gameObject.activeSelf){ _clanIcon.gameObject.SetActive(true); }

			_clanBgImage.color = ClanFlagModel.getColor(_message.clanBannerColor);
			_clanBgImage.SetNativeSize();
			// SetNativeSize comes first so that doubling starts from the native size each time.
			// Without it, reusing this view would double the size again on every update.
			_clanBgImage.rectTransform.sizeDelta *= 2f;

			_clanSymbolImage.sprite = ClanFlagModel.getIconUI(_message.clanIcon);
			_clanSymbolImage.color = ClanFlagModel.getColor(_message.clanColor);
			_clanSymbolImage.SetNativeSize();
			_clanSymbolImage.rectTransform.sizeDelta *= 2f;

			if (!_clanNameText.gameObject.activeSelf){ _clanNameText.gameObject.SetActive(true); }
			// The clan tag goes through TID_TAG_TEXT and is wrapped in a fixed colour tag.
			string finalText = "<color=#B77AC9FF>";
			
			KeyValuePair<string, string> keyValuePairJump = new KeyValuePair<string, string>("<current>", _message.clanTag);
			finalText += TextModel.findByNameAndReplaceLbs(TID.TID_TAG_TEXT, new KeyValuePair<string, string>[] { keyValuePairJump });
			finalText += "</color>";

			_clanNameText.text = finalText;
		}
		else
		{
			if (_clanIcon.gameObject.activeSelf){ _clanIcon.gameObject.SetActive(false); }
			if (_clanNameText.gameObject.activeSelf){ _clanNameText.gameObject.SetActive(false); }
		}

		if (!string.IsNullOrEmpty(honorModel.TitleText))
		{
			if (!_titleText.gameObject.activeSelf){ _titleText.gameObject.SetActive(true); }
			_titleText.text = TextModel.findByNameAndReplaceLbs(honorModel.TitleText);
			// Honor colour channels are 0 to 255 and are scaled to Unity's 0 to 1 range, so 255
			// becomes 1.
			_titleText.color = new Color(honorModel.RedColor / 255f, honorModel.GreenColor / 255f, honorModel.BlueColor / 255f);
		}
		else
		{
			if (_titleText.gameObject.activeSelf){ _titleText.gameObject.SetActive(false); }
		}

		if (!_playerNameText.gameObject.activeSelf){ _playerNameText.gameObject.SetActive(true); }
		_playerNameText.text = _message.playerName;

		// The filter is optional; with null the raw text is shown.
		if (filter != null)
		{
			_mainText.text = filter.replaceBadWordsIfNecesary(_message.text);
		}
		else
		{
			_mainText.text = _message.text;
		}

		// Rebuilds the text with coordinates underlined and coloured. Matching runs on the
		// displayed text, so the highlighted output keeps the bad-word filtering.
		bool allTextUsed = true;

		_modIndex = 0;
		_tempText = string.Empty;
		_lastIndex = 0;

		_positions = new List<Point>();

		foreach (Match _match in _positionRegularExp.Matches(_mainText.text))
		{
			// allTextUsed stays true only while no match has been highlighted; one in-bounds
			// coordinate makes it false.
			allTextUsed &= !replaceWithPositionButton(_match);
		}

		if (allTextUsed)
		{
			//we can leave it as it is right now, there are no position included in the message
		}
		else
		{
			//we need to add the last part of the text
			_tempText += _mainText.text.Substring(_lastIndex, _mainText.text.Length - _lastIndex);
			_mainText.text = _tempText;
		}

		try
		{
			// Normal messages are the only kind made interactable; any exception raised while
			// setting this is swallowed.
			_button.interactable = true;
		}
		catch(Exception) {}
	}

	private void setClanStatusMsg(TextFilter filter)
	{
		if (_leagueIconImage.gameObject.activeSelf){ _leagueIconImage.gameObject.SetActive(false); }
		if (_levelBadgeImage.gameObject.activeSelf){ _levelBadgeImage.gameObject.SetActive(false); }
		if (_levelText.gameObject.activeSelf){ _levelText.gameObject.SetActive(false); }
		if (_clanIcon.gameObject.activeSelf){ _clanIcon.gameObject.SetActive(false); }
		if (_clanNameText.gameObject.activeSelf){ _clanNameText.gameObject.SetActive(false); }
		if (_titleText.gameObject.activeSelf){ _titleText.gameObject.SetActive(false); }
		if (_playerNameText.gameObject.activeSelf){ _playerNameText.gameObject.SetActive(false); }

		_mainText.text = "<color=" + GUIChat.CHAT_CLAN_STATUS_COLOR + ">" + _message.text;

		// Status and donation lines are not clickable.
		_button.interactable = false;
	}

	private void setClanDonationMsg(TextFilter filter)
	{
		if (_leagueIconImage.gameObject.activeSelf){ _leagueIconImage.gameObject.SetActive(false); }
		if (_levelBadgeImage.gameObject.activeSelf){ _levelBadgeImage.gameObject.SetActive(false); }
		if (_levelText.gameObject.activeSelf){ _levelText.gameObject.SetActive(false); }
		if (_clanIcon.gameObject.activeSelf){ _clanIcon.gameObject.SetActive(false); }
		if (_clanNameText.gameObject.activeSelf){ _clanNameText.gameObject.SetActive(false); }
		if (_titleText.gameObject.activeSelf){ _titleText.gameObject.SetActive(false); }
		if (_playerNameText.gameObject.activeSelf){ _playerNameText.gameObject.SetActive(false); }

		_mainText.text = "<color=" + GUIChat.CHAT_CLAN_DONATION_COLOR + ">" + _message.text;

		_button.interactable = false;
	}

	private bool replaceWithPositionButton(Match match)
	{
		string value = _mainText.text.Substring(match.Index, match.Length);
		// Four-digit groups always fit int.Parse. The separators split here are the same as in
		// the pattern, including any whitespace.
		string[] parts = Regex.Split(value, @"[,\.xX\s]");

		// parts[0] is x and parts[1] is y. For example, "100x200" gives the point (100, 200).
		Point point = new Point(int.Parse(parts[0]), int.Parse(parts[1]));

		// An out-of-bounds pair returns false and leaves _lastIndex unchanged, so its text is
		// copied as plain text by a later match or by the tail.
		if (!GridExtensions.validCell(point.x, point.y, Constants.BIG_MAP_LIMIT_SPACE))
		{
			return false;
		}

		_positions.Add(point);

		// Copies the plain text between the previous match and this one, then the match wrapped in
		// underline and colour tags.
		_tempText += _mainText.text.Substring(_lastIndex, (match.Index - _lastIndex));
		_tempText += "<u><color=#00F4FFFF>";
		_tempText += _mainText.text.Substring(match.Index, match.Length);
		_tempText += "</color></u>";

		// Later copies resume after this match.
		_lastIndex = match.Index + match.Length;

		return true;
	}

	public void updateTime()
	{
		// The planner's remaining time is negated before formatting. The result fills the
		// <current> placeholder of TID_BATTLE_LOG_TIME_AGO.
		double timeDeltaSec = SingletonEntity<GlobalTimePlanner>.Instance.remainingTimeSec(_message.timeMsg);
		string timeDeltaString = TimeUtils.getTimeString (-timeDeltaSec, false, TimeUtils.SecondsDisplayed.always);

		KeyValuePair<string, string> keyValuePair = new KeyValuePair<string, string>("<current>", timeDeltaString);

		_timeAgoText.text = TextModel.findByNameAndReplaceLbs(TID.TID_BATTLE_LOG_TIME_AGO, new KeyValuePair<string, string>[] { keyValuePair });
	}

	private void setSpecialMessage()
	{
		if (_leagueIconImage.gameObject.activeSelf){ _leagueIconImage.gameObject.SetActive(false); }
		if (_levelBadgeImage.gameObject.activeSelf){ _levelBadgeImage.gameObject.SetActive(false); }
		if (_levelText.gameObject.activeSelf){ _levelText.gameObject.SetActive(false); }
		if (_clanIcon.gameObject.activeSelf){ _clanIcon.gameObject.SetActive(false); }
		if (_clanNameText.gameObject.activeSelf){ _clanNameText.gameObject.SetActive(false); }
		if (_titleText.gameObject.activeSelf){ _titleText.gameObject.SetActive(false); }
		if (_playerNameText.gameObject.activeSelf){ _playerNameText.gameObject.SetActive(false); }

		KeyValuePair<string, string> keyValuePair = new KeyValuePair<string, string>("<current>", _message.playerName);
		// Role-change messages also fill <number> with the translated role name; other special
		// messages fill only <current> with the player name.
		if (_message.getTID()!= TID.TID_CHAT_MSG_CLAN_ROLE_CHANGE)
		{
			_mainText.text = "<color=" + GUIChat.CHAT_CLAN_STATUS_COLOR + ">" + TextModel.findByNameAndReplaceLbs(_message.getTID(), new KeyValuePair<string, string>[] { keyValuePair });
		}
		else
		{
			string roleAdquired = TextModel.findByNameAndReplaceLbs(ClanRoleModel.getRoleByID(_message.clanRole).ClanRoleName);
			KeyValuePair<string, string> keyValuePair2 = new KeyValuePair<string, string>("<number>", roleAdquired);
			string finalText = "<color=" + GUIChat.CHAT_CLAN_STATUS_COLOR + ">" + TextModel.findByNameAndReplaceLbs(_message.getTID(), new KeyValuePair<string, string>[] { keyValuePair, keyValuePair2 });
			_mainText.text = finalText;
		}

		_button.interactable = false;

	}

	/// <summary>
	/// Expects "x,y" split on a comma only, unlike the wider separator set used when highlighting.
	/// </summary>
	public void clickInPosButton(string text)
	{
		_chat.openHalf();

		var parts = text.Split(new char[]{ ',' });
		Point point = new Point(int.Parse(parts[0]), int.Parse(parts[1]));

		Singleton<TouchController>.Instance.getTouchOnBigMap().selectNodeAt(point);

		// In village or quest scenes, the target cell is handed to BigMap and the big map scene is
		// loaded. Otherwise the view moves to the cell directly.
		if (Singleton<SceneManager>.Instance.isVillage() || Singleton<SceneManager>.Instance.isQuestGuy())
		{
			Singleton<BigMap>.Instance.gotoCellWhenBigMapOpens(point);
			Singleton<SceneManager>.Instance.loadBigMapScene();
		}
		else
		{
			point.moveToCell();
		}
		
	}

	public List<Point> getAllPoints()
	{
		return _positions;
	}

	public ChatMessageInfo getMessage()
	{
		return _message;
	}

	public bool isClickable()
	{
		return _clickable;
	}
}
