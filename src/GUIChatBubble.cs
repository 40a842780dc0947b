/*
 * A popup of action buttons anchored to a clicked chat message. init caches the child buttons and
 * ends with a hide. updateData places the bubble at the message, chooses which of view-clan,
 * donate and up to three position buttons to show, then fades it in. hide fades the canvas out and
 * schedules hideDelayed through GlobalTimePlanner to deactivate the object afterwards; show
 * cancels that pending call. Click handlers forward to GUIChat only while _canClick is set, and
 * every click clears it.
 */
using System.Collections.Generic;
using Cocos2D;
using UnityEngine;
using TMPro;

public class GUIChatBubble : MonoBehaviour
{
	private GameObject _viewInMapButton;
	private GameObject _viewClanButton;
	private GameObject _donateButton;
	private GameObject _pos1Button;
	private GameObject _pos2Button;
	private GameObject _pos3Button;

	private CanvasGroup _canvas;

	/// <summary>
	/// Id of the planner that hide registers, kept so show can unregister it if the bubble is
	/// reopened during the fade.
	/// </summary>
	private int _invokeIdHide = 0;

	/// <summary>
	/// Set by hide and cleared by hideDelayed, or by show when it cancels the pending deactivation.
	/// </summary>
	private bool _fading = false;

	public float _timeAnimation = 0.2f;

	private GUIChat _chat;

	private GUIChatFullMessage _messageClicked;

	private bool _canClick = false;

	public void init(GUIChat chat)
	{
		_chat = chat;

		_canvas = GetComponent<CanvasGroup>();

		_viewInMapButton = transform.Find("ViewInMap").gameObject;
		_viewClanButton = transform.Find("ViewClan").gameObject;
		_donateButton = transform.Find("Donate").gameObject;

		_pos1Button = transform.Find("Position1").gameObject;
		_pos2Button = transform.Find("Position2").gameObject;
		_pos3Button = transform.Find("Position3").gameObject;

		// Besides fading out, this schedules hideDelayed after _timeAnimation, which deactivates
		// the bubble and its position buttons.
		hide();
	}

	public void updateData(GUIChatFullMessage messageClicked)
	{
		_messageClicked = messageClicked;

		updatePos();

		// The view-clan button appears only when the player's level reaches the clan unlock level
		// and the message carries a clan id.
		int minLevelForClans = BaseModel<GlobalsModel>.FindByName("TID_UNLOCK_CLANS_LEVEL", 1).NumberValue;

		if (Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerLevel() >= minLevelForClans)
		{
			if (string.IsNullOrEmpty(messageClicked.getMessage().clanId))
			{
				_viewClanButton.SetActive(false);
			}
			else
			{
				_viewClanButton.SetActive(true);
			}
		}
		else
		{
			_viewClanButton.SetActive(false);
		}

		var canBeDonatedClan = false;
		var playerId = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
		// Donate is offered only on another player's message whose clan belongs to the player's
		// clan; the player's own messages never show it.
		if (messageClicked.getMessage().playerId != playerId)
		{
			canBeDonatedClan = Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().belongsToMyClan(messageClicked.getMessage().clanId);
		}

		_donateButton.SetActive(canBeDonatedClan);

		// Position buttons follow the points parsed from the message, and only the first three are
		// used. For example, two points show Position1 and Position2 and hide Position3.
		var listPositions = messageClicked.getAllPoints();
		if (listPositions.Count > 0)
		{
			_pos1Button.SetActive(true);

			// The label fills the <current> placeholder with the point as "x,y", e.g. "12,34".
			KeyValuePair<string, string> keyValuePair = new KeyValuePair<string, string>("<current>", listPositions[0].x + "," + listPositions[0].y);
			string finalText = TextModel.findByNameAndReplaceLbs(TID.TID_CHAT_BUBBLE_GO_BUTTON, new KeyValuePair<string, string>[] { keyValuePair });

			_pos1Button.GetComponentInChildren<TextMeshProUGUI>(true).text = finalText;

			if (listPositions.Count > 1)
			{
				_pos2Button.SetActive(true);
				keyValuePair = new KeyValuePair<string, string>("<current>", listPositions[1].x + "," + listPositions[1].y);
				finalText = TextModel.findByNameAndReplaceLbs(TID.TID_CHAT_BUBBLE_GO_BUTTON, new KeyValuePair<string, string>[] { keyValuePair });
				_pos2Button.GetComponentInChildren<TextMeshProUGUI>(true).text = finalText;

				if (listPositions.Count > 2)
				{
					_pos3Button.SetActive(true);
					keyValuePair = new KeyValuePair<string, string>("<current>", listPositions[2].x + "," + listPositions[2].y);
					finalText = TextModel.findByNameAndReplaceLbs(TID.TID_CHAT_BUBBLE_GO_BUTTON, new KeyValuePair<string, string>[] { keyValuePair });
					_pos3Button.GetComponentInChildren<TextMeshProUGUI>(true).text = finalText;
				}
				else
				{
					_pos3Button.SetActive(false);
				}
			}
			else
			{
				_pos2Button.SetActive(false);
				_pos3Button.SetActive(false);
			}
		}
		else
		{
			_pos1Button.SetActive(false);
			_pos2Button.SetActive(false);
			_pos3Button.SetActive(false);
		}

		show();
	}

	public void updatePosNextFrame()
	{
		// Schedules updatePos through the time planner with a 0.02 s delay.
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 0.02f, new InvokeTimeFinish(updatePos), 0.02f);
	}

	public void updatePos()
	{
		var newPos = _messageClicked.transform.position;

		transform.position = newPos;

		//place it exactly at the end of the message bubble
		transform.position += (Vector3)(_messageClicked.GetComponent<RectTransform>().sizeDelta) * 0.5f * transform.lossyScale.x;

		// If the bubble's anchored y comes out above 1080, it is hidden instead of shown there.
		if (transform.GetComponent<RectTransform>().anchoredPosition.y > 1080)
		{
			hide();
		}
	}

	public void clickInViewInMap()
	{
		if (_canClick)
		{
			_chat.clickInViewInMap(_messageClicked.getMessage().playerId);
		}
		_canClick = false;
	}

	public void clickInViewClan()
	{
		if (_canClick)
		{
			_chat.clickInViewClan(_messageClicked.getMessage().clanId);
		}
		_canClick = false;
	}

	public void clickInDonate()
	{
		if (_canClick)
		{
			_chat.clickInDonate(_messageClicked.getMessage().playerName, _messageClicked.getMessage().playerId);
		}
		_canClick = false;
	}

	public void clickInPos(int pos)
	{
		if (_canClick)
		{
			// pos is 1-based, so clickInPos(1) uses getAllPoints()[0]. A pos beyond the number of
			// parsed points would index past the list.
			_chat.clickInPos(_messageClicked.getAllPoints()[pos-1]);
		}
		_canClick = false;
	}

	public void show()
	{
		// While a hide is still fading, its pending deactivation is cancelled;
		// the fade-in below still starts immediately.
		if (_fading)
		{
			SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeIdHide);
			_fading = false;
		}

		_canClick = true;
		// Stops any fade still running on the canvas, so the new fade-in does not compete with a
		// fade-out.
		Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(_canvas);
		gameObject.SetActive(true);
		// Alpha starts at 0 so the fade-in begins from invisible even if a fade-out was stopped
		// halfway.
		_canvas.alpha = 0f;

		Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeInCanvasGroup(_timeAnimation, 0f, 1f), _canvas, false);
	}

	public void hide()
	{
		// Clicks stay possible during the fade-out, until one of them clears this flag.
		_canClick = true;
		_fading = true;

		Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(_canvas);
		Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeOutCanvasGroup(_timeAnimation, 1f, 0f), _canvas, false);

		// The id is stored so that show can cancel this deactivation.
		_invokeIdHide = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), this._timeAnimation, new InvokeTimeFinish(hideDelayed), this._timeAnimation).id;
	}

	public void hideDelayed()
	{
		_fading = false;

		gameObject.SetActive(false);

		// Position buttons are switched off here so the next updateData decides afresh which ones
		// to show.
		_pos1Button.SetActive(false);
		_pos2Button.SetActive(false);
		_pos3Button.SetActive(false);
	}

	public bool isHidden()
	{
		return !gameObject.activeSelf;
	}

	public bool isFading()
	{
		return _fading;
	}

	public bool isOpen()
	{
		// A bubble that is fading out counts as not open even though it is still active.
		return gameObject.activeSelf && !isFading() && !isHidden();
	}

	public GUIChatFullMessage getChatMessage()
	{
		return _messageClicked;
	}
}
