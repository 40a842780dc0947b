/*
 * Renders a chat message as one rich-text line. A normal message gets an optional clan tag and a
 * player name prefix before the text. Status and donation messages get a colour prefix, and
 * special messages are built from their TID. _msg is cleared and rebuilt on each updateData, then
 * assigned to the text once at the end.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class GUIChatSimpleMessage : MonoBehaviour
{
	private TextMeshProUGUI _text;

	private ChatMessageInfo _message;

	private string _msg;

	public void Awake()
	{
		// updateData depends on this cached child, so it must not be called before Awake.
		_text = transform.Find("Text").GetComponent<TextMeshProUGUI>();
	}

	public void updateData(ChatMessageInfo message)
	{
		_message = message;

		_msg = string.Empty;
		if (!_message.isSpecial())
		{
			switch (message.type)
			{
				// A normal message reads like "[TAG][Name]: hello", with each prefix in its own
				// colour; the tag is omitted when there is no clan id.
				case TID.TID_TYPE_CHAT_MSG_NORMAL: setMsgStarter(); setNormalMsg(); break;
				case TID.TID_TYPE_CHAT_MSG_CLAN_STATUS: setMsgClanStatus(); break;
				case TID.TID_TYPE_CHAT_MSG_CLAN_DONATION: setMsgClanDonation(); break;
			}
		}
		else
		{
			setSpecialMsg();
		}

		_text.text = _msg;
	}

	private void setMsgStarter()
	{
		if (!string.IsNullOrEmpty(_message.clanId))
		{
			_msg += "<color=" + GUIChat.CHAT_CLAN_COLOR + ">" + "[" + _message.clanTag + "]" + "</color>";
		}
		_msg += "<color=" + GUIChat.CHAT_PLAYER_COLOR + ">" + "[" + _message.playerName + "]:" +"</color>";
	}

	private void setNormalMsg()
	{
		_msg += " " + _message.text;
	}

	private void setMsgClanStatus()
	{
		_msg += "<color=" + GUIChat.CHAT_CLAN_STATUS_COLOR + ">" + _message.text;
	}

	private void setMsgClanDonation()
	{
		_msg += "<color=" + GUIChat.CHAT_CLAN_DONATION_COLOR + ">" + _message.text;
	}

	private void setSpecialMsg()
	{
		KeyValuePair<string, string> keyValuePair = new KeyValuePair<string, string>("<current>", _message.playerName);
		if (_message.getTID()!= TID.TID_CHAT_MSG_CLAN_ROLE_CHANGE)
		{
			// Special messages assign _msg instead of appending, and role changes also fill
			// <number> with the translated role name.
			_msg = "<color=" + GUIChat.CHAT_CLAN_STATUS_COLOR + ">" + TextModel.findByNameAndReplaceLbs(_message.getTID(), new KeyValuePair<string, string>[] { keyValuePair });
		}
		else
		{
			string roleAdquired = TextModel.findByNameAndReplaceLbs(ClanRoleModel.getRoleByID(_message.clanRole).ClanRoleName);
			KeyValuePair<string, string> keyValuePair2 = new KeyValuePair<string, string>("<number>", roleAdquired);
			string finalText = "<color=" + GUIChat.CHAT_CLAN_STATUS_COLOR + ">" + TextModel.findByNameAndReplaceLbs(_message.getTID(), new KeyValuePair<string, string>[] { keyValuePair, keyValuePair2 });
			_msg = finalText;
		}
	}

	public void updateTime()
	{

	}

}
