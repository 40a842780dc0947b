/*
 * A Unity component that runs an in-game chat panel with two channels, global and clan, and three
 * states: hidden, half-open with a few recent lines, and full-open with a scrolling history. Start
 * subscribes to scene and player-load events, and init finds the child objects and creates a
 * ChatSystem whose connect and message events feed the scroll views, but only for the channel that
 * _globalChat selects. Outgoing text goes through sendMsg, which escapes it before ChatSystem
 * sends it. Each state change queues tweens on CCActionManager and schedules a GlobalTimePlanner
 * callback after _timeAnimation that deactivates whatever faded out. Helper methods build
 * localized clan status and donation messages and send them on the clan channel.
 */
using System;
using System.Collections.Generic;
using Cocos2D;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Chat GUI system.
/// </summary>
public class GUIChat : MonoBehaviour
{
	/// <summary>
	/// Values stored under the "LAST_CHAT_OPENEND" save key to remember the last selected tab;
	/// setTabFirstTimeOpen compares the saved value against CHAT_CLAN.
	/// </summary>
	private const string CHAT_CLAN = "CLAN";
	private const string CHAT_GLOBAL = "GLOBAL";
	private int _test=0;
    /// <summary>
    /// Hex colour strings with an alpha byte, public and static so they can be read without an
    /// instance of this component.
    /// </summary>
    public static string CHAT_PLAYER_COLOR = "#00AAFFFF"; //when tid replacing something with the color player need this dumbshit way
    public static string CHAT_CLAN_COLOR = "#B87BCBFF";
    public static string CHAT_CLAN_STATUS_COLOR = "#D7C82FFF";
    public static string CHAT_CLAN_DONATION_COLOR = "#B87BCBFF";

    /// <summary>
    /// Current panel state. openFull, openHalf and hideAll set it before their animations finish,
    /// so later checks see the target state at once.
    /// </summary>
    public EChatStatus _chatStatus;

	/// <summary>
	/// Target heights in UI units. openFull grows _chatFull to _fullSize and the background to
	/// _fullSize + 120, and openHalf shrinks the background to _halfSize and the full list to
	/// _halfSize - 100; for example _fullSize 600 gives a 720 background.
	/// </summary>
	public int _fullSize;
	public int _halfSize;

	/************************** Unity variables *************************/
	private GameObject _content;
	private GameObject _contentBG;
	private Image _closeButton;

	private RectTransform _chatSmall;
	private UIInfiniteScroll _chatSmallScroll;

	private RectTransform _chatFull;
	private UIInfiniteScroll _chatFullScroll;

    private UIInfiniteScroll _currentChat;

	private RectTransform _chatBG;
	private InputField _textInput;
	private Image _sendButton;

	private GameObject _enableArea;

	[Header("Movement Vars")]
	public int _maxInputCharacter = 150;

	/// <summary>
	/// Rows shown by the half chat; initChat gives the small scroll one extra element, so 7 here
	/// means 8 elements.
	/// </summary>
	private int _numMsgsSmallChat = 7;

	private TextFilter _textFilter;

	[Header("Movement Vars")]
	public float _timeAnimation = 0.2f;
	/// <summary>
	/// Vertical distance the content slides on hide and show, multiplied by the content's
	/// lossyScale.y so it stays proportional under scaling.
	/// </summary>
	public float _distanceGoingDown = 0.2f;
	public float _charBoxMoveUp = 0.2f;

	private ChatSystem _chatSystem;

	private GUIChatBubble _chatBubble;

	/************************* Clan Vars **************************/
	private Image _tabGlobal;
	private Image _tabClan;
	/// <summary>
	/// True while the global tab is selected; it picks which message list is read and which
	/// channel's connect and receive callbacks are handled.
	/// </summary>
	private bool _globalChat = true;

    /// <summary>
    /// Set by init so later calls return early and objects and event handlers are not created
    /// twice.
    /// </summary>
    public bool _init;

	/// <summary>
	/// While false, tab switches are not saved. onBattleMapLoaded clears it for a moment so tab
	/// changes caused by reloading player data do not overwrite the saved choice.
	/// </summary>
	private bool _openFirtsTime = false;

	// Use this for initialization
    public void Start()
    {
        // init is hooked here and removes itself, and onPlayerLoad calls init too, so whichever
        // event comes first builds the panel.
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += init;
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += onBattleMapLoaded;
        Singleton<DataPersistent>.Instance.OnPlayerWasLoaded += onPlayerLoad;
        // If the main player was already loaded before Start, the event has fired already, so it
        // is handled directly.
        if (Singleton<DataPersistent>.Instance.getMainPlayer() != null)
        {
            onPlayerLoad(Singleton<DataPersistent>.Instance.getMainPlayer(), true);
        }
        Singleton<GUIManager>.Instance.setGUIChat(this);
    }

	public void init()
	{
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= init;
        if (_init)
        {
            return;
        }
        _init = true;
		// These paths must match the prefab hierarchy; if one is renamed, Find returns null and
		// the following gameObject or GetComponent access throws.
		_content = transform.Find("Content").gameObject;
		_contentBG = transform.Find("BG").gameObject;
		_chatBG = transform.Find("Content/ChatBg").GetComponent<RectTransform>();
        _closeButton = transform.Find("Content/ChatBg/ReduceChat/ReduceChatGraphic/Arrow").GetComponent<Image>();
		_textInput = transform.Find("Content/InputField").GetComponent<InputField>();
		_textInput.characterLimit = _maxInputCharacter;
        _textInput.shouldHideMobileInput = true;
		_sendButton = transform.Find("Content/SendButton").GetComponent<Image>();

		_chatSmall = transform.Find("Content/ChatContentSmall").GetComponent<RectTransform>();
		_chatSmallScroll = _chatSmall.GetComponent<UIInfiniteScroll>();

		_chatFull = transform.Find("Content/ChatContentFull").GetComponent<RectTransform>();
		_chatFullScroll = _chatFull.GetComponent<UIInfiniteScroll>();

		_enableArea = transform.Find("Content/EnableArea").gameObject;

		_textFilter = new TextFilter();

        _chatSystem = new ChatSystem();
		// Each panel owns its own ChatSystem; the global handlers added here are removed in
		// OnDestroy.
		_chatSystem.OnChatMessageReceived += onMessageReceive;
		_chatSystem.OnChatConnected += onChatConnected;

		_chatBubble = transform.Find("Content/GUIChatBubble").GetComponent<GUIChatBubble>();
		_chatBubble.init(this);

		_chatSystem.OnClanChatMessageReceived += onClanMessageReceive;
		_chatSystem.OnClanChatConnected += onClanChatConnected;

		_tabGlobal = transform.Find("Content/ChatBg/GlobalChat/Graphic").GetComponent<Image>();
		_tabClan = transform.Find("Content/ChatBg/ClanChat/Graphic").GetComponent<Image>();
		// The clan tab starts grey because _globalChat starts true.
		_tabClan.color = Color.grey;

		// Gives every pooled full-chat row a reference back to this panel before anything is
		// shown.
		initAllChatMsgs();

		// init always ends in the hidden state: content slides down and hideAllDelayed later
		// deactivates both lists and the tabs.
		hideAll();
	}

	private void onBattleMapLoaded()
	{
		// Only the big map and village scenes refresh the chat here.
		if (Singleton<SceneManager>.Instance.isBigMapScene() || Singleton<SceneManager>.Instance.isVillage())
		{
			// The flag is saved and cleared so that any tab switch caused by onPlayerLoad and
			// onClanInfoChange is not persisted, and it is restored afterwards.
			bool firtTimeOpen = _openFirtsTime;
			_openFirtsTime = false;

			if (Singleton<DataPersistent>.Instance.getMainPlayer() != null)
			{
				onPlayerLoad(Singleton<DataPersistent>.Instance.getMainPlayer(), true);
			}

			_openFirtsTime = firtTimeOpen;

			// When the panel is already half open, the saved tab is applied again.
			if (_chatStatus == EChatStatus.OPEN_HALF)
			{
				setTabFirstTimeOpen();
			}
		}
	}

	private void onPlayerLoad(Player p, bool mainP)
	{
		if (mainP)
		{
			// Safe to call again because init returns early once _init is set.
			init();
			// Removing before adding keeps a single registration of the handler even when this
			// runs more than once.
			Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().OnClanInfoChangeEvent -= onClanInfoChange;
			Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().OnClanInfoChangeEvent += onClanInfoChange;
			onClanInfoChange(Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().getClanInfo());

			// During the tutorial the subscription stays so later player loads are still handled;
			// otherwise it is dropped after the first main-player load.
			if (!Singleton<GameInfo>.Instance.playingTutorial)
			{
				Singleton<DataPersistent>.Instance.OnPlayerWasLoaded -= onPlayerLoad;
			}

			// A second update using the clan info of the loaded player p, only when that player
			// has a clan.
			if (p.getClanSys().hasClan())
			{
				onClanInfoChange(p.getClanSys().getClanInfo());
			}
		}
	}

	private void onClanInfoChange(ClanInfo clanInfo)
	{
		// Null clan info means no clan: both tabs are hidden and the global channel is selected.
		if (clanInfo == null)
		{
			_tabClan.transform.parent.gameObject.SetActive(false);
			_tabGlobal.transform.parent.gameObject.SetActive(false);
			clickInGlobalChat();
		}
		else
		{
			// Tabs fade in and the clan channel is selected only while the panel is visible and
			// the clan tab is not already shown; when hidden, openHalf shows the tabs later.
			if (_chatStatus != EChatStatus.HIDE && !_tabClan.transform.parent.gameObject.activeSelf)
			{
				_tabClan.transform.parent.gameObject.SetActive(true);
				Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeInCanvasGroup(_timeAnimation, 0f, 1f), _tabClan.GetComponent<CanvasGroup>());
				
				_tabGlobal.transform.parent.gameObject.SetActive(true);
				Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeInCanvasGroup(_timeAnimation, 0f, 1f), _tabGlobal.GetComponent<CanvasGroup>());
				
				clickInClanChat();
			}
		}
	}

	private void initAllChatMsgs()
	{
		// Walks the pooled rows that are direct children of the full scroll content.
		foreach (Transform t in _chatFullScroll.content)
		{
			t.GetComponent<GUIChatFullMessage>().init(this);
		}
	}

	public void clickInSend()
	{
		// Empty input is ignored; whitespace-only text is still sent.
		if (String.IsNullOrEmpty(_textInput.text))
		{
			return;
		}

		// The clan channel is used whenever the global tab is not selected.
		sendMsg(_textInput.text,!_globalChat);
		_textInput.text = string.Empty;
		_textInput.DeactivateInputField();
		activateInput();
	}

	public void sendMsg(string msg, bool clanMsg = false, TID typeMsg = TID.TID_TYPE_CHAT_MSG_NORMAL)
	{
		// Scroll to the newest message so the sender sees their own line arrive.
		_chatFullScroll.moveBot();

		string parsedMsg = msg;
		// Backslashes are escaped before quotes so the backslashes added for quotes are not
		// doubled. For a"b\ the first step gives a"b\\ and the second gives a\"b\\.
		parsedMsg = parsedMsg.Replace("\\", "\\\\");
		parsedMsg = parsedMsg.Replace("\"", "\\\"");

		_chatSystem.sendMessage(parsedMsg, clanMsg, typeMsg);
		_chatBubble.hide();
	}

	/**************************** INIT *****************************/


	// Init Whole Chat when connected to server
	private void initChat(List<ChatMessageInfo> listMessages)
	{
		// The full list is sized to the whole history, while the small list keeps a fixed row
		// count.
		_chatFullScroll.SetNumElements(listMessages.Count);
		_chatSmallScroll.SetNumElements(_numMsgsSmallChat + 1); // one more to add initial margin
	}

	private void initClanChat(List<ChatMessageInfo> listMessages)
	{
		initChat(listMessages);
		// Forced so the clan tab is selected and refreshed even if it is already marked as
		// selected.
		clickInClanChat(true);
	}

	/****************************** Single Msg Receive ******************************/

	//Chat receive one single messages
	public void messageReceive(ChatMessageInfo message)
	{
		// In half mode the top row, the oldest, is moved to the bottom and refilled, so the small
		// list acts as a ring with the newest message last.
		if (_chatStatus == EChatStatus.OPEN_HALF)
		{
			Transform t = _chatSmallScroll.content.GetChild(0);
			t.SetAsLastSibling();

			if (!t.gameObject.activeSelf)
			{
				t.gameObject.SetActive(true);
			}

			t.GetComponent<GUIChatSimpleMessage>().updateData(message);
		}
		else if (_chatStatus == EChatStatus.OPEN_FULL)
		{
			//if i have scroll to bottom , when new message arrived i have to update
			if (_chatFullScroll.isInBotBorder())
			{
				//make sure no bubble open anymore moveBot not working well
				double idBubble = 0;

				// The bubble's message is remembered by its timeMsg because moveBot reassigns
				// messages to rows.
				if (_chatBubble.isOpen())
				{
					idBubble = _chatBubble.getChatMessage().getMessage().timeMsg;
				}

				_chatFullScroll.moveBot();

				if (_chatBubble.isOpen())
				{
					GUIChatFullMessage fullMessage;
					// Searches from the bottom for the row showing the bubble's message. At the
					// first match the bubble follows that row if its anchored y is below -800 and
					// is hidden otherwise, and the method returns.
					for (int i = _chatFullScroll.content.childCount - 1; i >= 0; i--)
					{
						fullMessage = _chatFullScroll.content.GetChild(i).GetComponent<GUIChatFullMessage>();

						if (fullMessage.getMessage().timeMsg == idBubble)
						{
							Debug.Log(fullMessage.GetComponent<RectTransform>().anchoredPosition.y);

							if (fullMessage.GetComponent<RectTransform>().anchoredPosition.y < -800)
							{
								_chatBubble.updateData(fullMessage);
							}
							else
							{
								_chatBubble.hide();
							}
							return;
						}
					}
				}
			}
		}
	}

	//half chat , when enter chat scroll to last msgs
	private void updateAllSingleMsgs()
	{
		double actualTime = SingletonEntity<GlobalTimePlanner>.Instance.nowSec();
		List<ChatMessageInfo> listMessage = _globalChat ? _chatSystem.getAllMessages() : _chatSystem.getAllClanMessages();
		int maxMsgSmall = _numMsgsSmallChat;
		// Index of the newest message, filled into the bottom row.
		int maxMsg = listMessage != null ? listMessage.Count - 1 : 0;
		int i;
		if (listMessage == null)
		{
			return;
		}

		// Row childCount - 1 - i gets message maxMsg - i, so the newest is at the bottom. With 3
		// messages and 8 rows, rows 7, 6 and 5 get messages 2, 1 and 0, rows 4 to 1 are hidden and
		// row 0, the margin row, is left alone.
		for (i = 0; i < maxMsgSmall; i++)
		{
			if (i < listMessage.Count)
			{
				_chatSmallScroll.content.GetChild(_chatSmallScroll.content.childCount - i - 1).gameObject.SetActive(true);
				GUIChatSimpleMessage message = _chatSmallScroll.content.GetChild(_chatSmallScroll.content.childCount - i - 1).GetComponent<GUIChatSimpleMessage>();
				message.updateData(listMessage[maxMsg - i]);
			}
			else
			{
				_chatSmallScroll.content.GetChild(_chatSmallScroll.content.childCount - i - 1).gameObject.SetActive(false);
			}
		}

		if (i < maxMsgSmall)
		{
			Debug.Log("less " + (maxMsgSmall - i));
		}
	}

	private void updateAllFullMsgs()
	{
		List<ChatMessageInfo> listMessage = _globalChat ? _chatSystem.getAllMessages() : _chatSystem.getAllClanMessages();
		if (listMessage != null)
		{
			// Hides rows past the message count, counting from the bottom, before the list is
			// resized and moved to its newest entry.
			for (int i = 0; i < _chatFullScroll.content.childCount; i++)
			{
				if (i >= listMessage.Count)
				{
					_chatFullScroll.content.GetChild(_chatFullScroll.content.childCount - i - 1).gameObject.SetActive(false);
				}
			}


			_chatFullScroll.SetNumElements(listMessage.Count);
			_chatFullScroll.moveBot();
		}
	}

	/// <summary>
	/// Fills a pooled row with the message at index pos in the selected channel's list, or
	/// deactivates the row when pos is past the end of that list.
	/// </summary>
	public void moveScroll(GameObject message, int pos)
	{
		List<ChatMessageInfo> listMessage = _globalChat ? _chatSystem.getAllMessages() : _chatSystem.getAllClanMessages();
		if (listMessage.Count > pos)
		{
			if (!message.activeSelf)
			{
				message.SetActive(true);
			}
			message.GetComponent<GUIChatFullMessage>().updateData(listMessage[pos], _textFilter);
		}
		else
		{
			if (message.activeSelf)
			{
				message.SetActive(false);
			}
		}
	}

	/************************* Transition Functions *************************/

	public void activateInput()
	{
	}

	/// <summary>
	/// Expands from half to full. Sizes grow, the background overlay appears, the click area that
	/// opens the full view is turned off, full-chat parts fade in and the small list fades out.
	/// </summary>
	public void openFull()
	{
		_chatBG.GetComponent<Image>().enabled = true;
		// Both resizes only grow: the list only when shorter than _fullSize, the background only
		// when shorter than _fullSize + 100, with a target of _fullSize + 120.
		if (_chatFull.sizeDelta.y < _fullSize)
		{
			Singleton<CCActionManager>.Instance.AddAction(new CCResizeTo(_timeAnimation,
				_chatFull.sizeDelta.x,
				_fullSize), _chatFull);
		}

		if (!_contentBG.activeSelf)
		{
			_contentBG.SetActive(true);
		}

		if (_enableArea.activeSelf)
		{
			_enableArea.SetActive(false);
		}

		if (_chatBG.sizeDelta.y < (_fullSize + 100))
		{
			Singleton<CCActionManager>.Instance.AddAction(new CCResizeTo(_timeAnimation,
				_chatBG.sizeDelta.x,
				_fullSize + 120), _chatBG);
		}

		if (!_chatFull.gameObject.activeSelf)
		{
			_chatFull.gameObject.SetActive(true);
		}

		// Alpha is reset to 0 so the fade starts from invisible even if an earlier fade stopped
		// partway.
		_chatFull.GetComponent<CanvasGroup>().alpha = 0.0f;
		Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeInCanvasGroup(_timeAnimation, 0.0f, 1.0f),
			_chatFull.GetComponent<CanvasGroup>());

		foreach (Transform t in _chatFullScroll.content)
		{
			Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeInCanvasGroup(_timeAnimation, 0.0f, 1.0f),
				t.GetComponent<CanvasGroup>());
		}

		// The small list only fades here; openFullDelayed deactivates it once the animation time
		// has passed.
		Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeOutCanvasGroup(_timeAnimation, 1.0f, 0.0f),
			_chatSmall.GetComponent<CanvasGroup>());

		Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeInCanvasGroup(_timeAnimation, 0.0f, 1.0f),
			_textInput.GetComponent<CanvasGroup>());

		Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeInCanvasGroup(_timeAnimation, 0.0f, 1.0f),
			_sendButton.GetComponent<CanvasGroup>());

		activateInput();

		// Marks a popup as open while the full chat is shown; openHalf clears the mark.
		Singleton<GUIManager>.Instance.setSomePopUpOpen(true);

		//update wait until move to closed begin
		_chatStatus = EChatStatus.OPEN_FULL;

		// Schedules openFullDelayed after _timeAnimation, the same length as the fades just
		// queued.
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _timeAnimation, new InvokeTimeFinish(openFullDelayed), _timeAnimation);
		// Refreshed after the status is set so the full list is filled and moved to its newest
		// entry.
		updateAllFullMsgs();

	}

	private void openFullDelayed()
	{
		if (_chatSmall.gameObject.activeSelf)
		{
			_chatSmall.gameObject.SetActive(false);
		}
	}


	public void openHalf()
	{
		// The first half-open restores the tab saved in SaveSys.
		if (!_openFirtsTime)
		{
			setTabFirstTimeOpen();
		}

		_chatBG.GetComponent<Image>().enabled = true;
		// Coming from hidden, content slides up by the same scaled distance hideAll moves it down
		// and the arrow sprite returns; coming from full, the full-chat parts fade out instead.
		if (_chatStatus == EChatStatus.HIDE)
		{
			Singleton<CCActionManager>.Instance.AddAction(new CCMoveBy(_timeAnimation,
				Vector2.up * _distanceGoingDown * _content.transform.lossyScale.y),
				_content.transform);
			_closeButton.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite("gui_chat_arrow");
		}
		else
		{
			if (_contentBG.activeSelf)
			{
				_contentBG.SetActive(false);
			}

			Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeOutCanvasGroup(_timeAnimation, 1.0f, 0.0f),
				_chatFull.GetComponent<CanvasGroup>());

			foreach (Transform t in _chatFullScroll.content)
			{
				Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeOutCanvasGroup(_timeAnimation, 1.0f, 0.0f),
					t.GetComponent<CanvasGroup>());
			}

			Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeOutCanvasGroup(_timeAnimation, 1.0f, 0.0f),
				_textInput.GetComponent<CanvasGroup>());

			Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeOutCanvasGroup(_timeAnimation, 1.0f, 0.0f),
				_sendButton.GetComponent<CanvasGroup>());
		}

		// Shrinks only when more than 100 units above the half height, which skips the resize when
		// already at half size.
		if (_chatBG.sizeDelta.y > (_halfSize + 100))
		{
			Singleton<CCActionManager>.Instance.AddAction(new CCResizeTo(_timeAnimation,
				_chatBG.sizeDelta.x,
				_halfSize), _chatBG);
		}


		if (_chatFull.sizeDelta.y > (_halfSize + 100))
		{
			Singleton<CCActionManager>.Instance.AddAction(new CCResizeTo(_timeAnimation,
				_chatFull.sizeDelta.x,
				_halfSize - 100), _chatFull);
		}


		// The small list is activated before its fade-in because hideAllDelayed and
		// openFullDelayed deactivate it.
		if (!_chatSmall.gameObject.activeSelf)
		{
			_chatSmall.gameObject.SetActive(true);
		}

		_chatSmall.GetComponent<CanvasGroup>().alpha = 0.0f;
		Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeInCanvasGroup(_timeAnimation, 0.0f, 1.0f),
			_chatSmall.GetComponent<CanvasGroup>());

		// Turns on the click area that clickInHalfArea uses to go from half to full.
		if (!_enableArea.activeSelf)
		{
			_enableArea.SetActive(true);
		}

		Singleton<GUIManager>.Instance.setSomePopUpOpen(false);

		//update wait until move to closed begin
		_chatStatus = EChatStatus.OPEN_HALF;

		// openHalfDelayed deactivates the full list once its fade-out has had time to end.
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _timeAnimation, new InvokeTimeFinish(openHalfDelayed), _timeAnimation);

		_chatFullScroll.verticalNormalizedPosition = 0;

		// Refills the small rows from the selected channel's history.
		updateAllSingleMsgs();

		if(!_chatBubble.isFading() && !_chatBubble.isHidden())
		{
			_chatBubble.hide();
		}

		// Tabs are shown only when the main player has a clan; the main player must be loaded
		// here.
		if (Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().hasClan())
		{
			_tabClan.transform.parent.gameObject.SetActive(true);
			Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeInCanvasGroup(_timeAnimation, 0f, 1f), _tabClan.GetComponent<CanvasGroup>());
			
			_tabGlobal.transform.parent.gameObject.SetActive(true);
			Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeInCanvasGroup(_timeAnimation, 0f, 1f), _tabGlobal.GetComponent<CanvasGroup>());
		}
	}

	private void openHalfDelayed()
	{
		if (_chatFull.gameObject.activeSelf)
		{
			_chatFull.gameObject.SetActive(false);
		}
	}

	public void hideAll()
	{
		// Content slides down by the scaled distance that openHalf slides it up.
		Singleton<CCActionManager>.Instance.AddAction(new CCMoveBy(_timeAnimation,
			-Vector2.up * _distanceGoingDown * _content.transform.lossyScale.y),
			_content.transform);

		if (_contentBG.activeSelf)
		{
			_contentBG.SetActive(false);
		}

		if (_enableArea.activeSelf)
		{
			_enableArea.SetActive(false);
		}

		// The status changes at once, while the background, arrow sprite, lists and tabs are
		// turned off only in hideAllDelayed.
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _timeAnimation, new InvokeTimeFinish(hideAllDelayed), _timeAnimation);
		_chatStatus = EChatStatus.HIDE;

		if (!_chatBubble.isFading() && !_chatBubble.isHidden())
		{
			_chatBubble.hide();
		}
		 
		Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeOutCanvasGroup(_timeAnimation, 1f, 0f), _tabGlobal.GetComponent<CanvasGroup>());
		Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeOutCanvasGroup(_timeAnimation, 1f, 0f), _tabClan.GetComponent<CanvasGroup>());
	}

	private void hideAllDelayed()
	{
		_chatBG.GetComponent<Image>().enabled = false;
       // In the hidden state the toggle button shows the chat bubble icon instead of the arrow.
       _closeButton.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite("gui_chat_bubble_icon");
        _chatFull.gameObject.SetActive(false);
		_chatSmall.gameObject.SetActive(false);

		_tabClan.transform.parent.gameObject.SetActive(false);
		_tabGlobal.transform.parent.gameObject.SetActive(false);
	}

	/*************************** Clan and Global Tabs ***************************/

	private void setTabFirstTimeOpen()
	{
		// Set first, so the tab click below also writes the save key.
		_openFirtsTime = true;
		// Defaults to global when nothing is saved; the clan tab is restored only if the player is
		// still in a clan.
		string actualTab = SaveSys.getString("LAST_CHAT_OPENEND", CHAT_GLOBAL);

		if (actualTab == CHAT_CLAN && Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().hasClan())
		{
			clickInClanChat();
		}
		else
		{ 
			clickInGlobalChat();
		}
	}

	//when user click with open half chat go to full
	public void clickInHalfArea()
	{
		// Only the half state opens the full view; clicks in other states do nothing.
		if (_chatStatus == EChatStatus.OPEN_HALF)
		{
			openFull();
		}
	}

    /// <summary>
    /// Cycles hidden to half, full to half and half to hidden.
    /// </summary>
    public void clickInDownArrowButton()
    {
		if (_chatStatus == EChatStatus.HIDE)
		{
			openHalf();
		}
		else if (_chatStatus == EChatStatus.OPEN_FULL)
		{
			openHalf();
		}
		else if (_chatStatus == EChatStatus.OPEN_HALF)
		{
			hideAll();
		}
    }

	//when player click on one chat msg , open a little bubble , only if TYPE_NORMAL
	public void clickInChatElement(GUIChatFullMessage messageClicked)
	{
		if (canOpenBubble(messageClicked.getMessage()))
		{
			_chatBubble.updateData(messageClicked);
		}
	}

	/// <summary>
	/// Only normal player messages get a bubble; clan status and donation messages do not.
	/// </summary>
	public bool canOpenBubble(ChatMessageInfo message)
	{
		return message.type == TID.TID_TYPE_CHAT_MSG_NORMAL;
	}


	public void onScrollMove(Vector2 move)
	{
		// Movement within ±0.001 is ignored so tiny scroll jitter does not close the bubble.
		if (move.y > 0.001f || move.y < -0.001f)
		{
			if (!_chatBubble.isFading() && !_chatBubble.isHidden())
			{
				//only cancel when chat not hide or activating
				_chatBubble.hide();
			}
		}
	}


    private void OnDestroy()
    {
        // Cleanup is skipped during a reload or quit.
        if (GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting)
        {
            return;
        }
        // The chat system is finished before its handlers are removed.
        _chatSystem.onGameFinish();
		_chatSystem.OnChatMessageReceived -= onMessageReceive;
		_chatSystem.OnChatConnected -= onChatConnected;

		if (Singleton<SceneManager>.Instance != null)
		{
			Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= onBattleMapLoaded;
		}

		if (Singleton<DataPersistent>.Instance != null)
		{
			Singleton<DataPersistent>.Instance.OnPlayerWasLoaded -= onPlayerLoad;
			if (Singleton<DataPersistent>.Instance.getMainPlayer() != null)
			{
				Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().OnClanInfoChangeEvent -= onClanInfoChange;
			}
		}
	}

	public TextFilter getTextFilter()
	{
		return _textFilter;
	}

	public void clickInViewInMap(string id)
	{
		// The string is passed to idToCellThenMove, and the chat returns to half size if the move
		// succeeds.
		id.idToCellThenMove(onSuccessfulMoveTo);
	}

	private void onSuccessfulMoveTo(Point obj)
	{
		openHalf();
	}

	public void clickInPos(Point cell)
	{
		Singleton<TouchController>.Instance.getTouchOnBigMap().selectNodeAt( cell );
       
		// From the village or quest scenes the target cell is stored and the big map is loaded;
		// elsewhere the map moves to the cell directly.
		if ((Singleton<SceneManager>.Instance.isVillage() || Singleton<SceneManager>.Instance.isQuestGuy()) )
		{
			Singleton<BigMap>.Instance.gotoCellWhenBigMapOpens(cell);
			Singleton<SceneManager>.Instance.loadBigMapScene();
		}
		else
		{
			cell.moveToCell();
		}
        
		openHalf();
	}

	public void clickInViewClan(string clanId)
	{
		// If the dialog cannot be found it is not opened, but the chat still drops to half size.
		GUIElement clanDialog = Singleton<GUIManager>.Instance.getGUIElementyByName(GUIManager.Dialogs.ClanDialog);
		if (clanDialog != null)
		{
			clanDialog.GetComponent<GUIClanDialog>().setClanIdToRequest(clanId);
			Singleton<GUIManager>.Instance.openDialog(GUIManager.Dialogs.ClanDialog);
		}
		openHalf();
	}

	public void clickInDonate(string playerName, string playerId)
	{
		GUIElement clanDialog = Singleton<GUIManager>.Instance.getGUIElementyByName(GUIManager.Dialogs.DonateTroopDialog);
		if (clanDialog != null)
		{
			clanDialog.GetComponent<GUIDonateTroopDialog>().setPlayerNameAndIdToRequest(playerName, playerId);
			Singleton<GUIManager>.Instance.openDialog(GUIManager.Dialogs.DonateTroopDialog);
		}

		_chatBubble.hide();
	}

	/********************************** Chat General Event CallBacks ********************/
	public void clickInGlobalChat(bool force = false)
	{
		// A no-op when global is already selected unless forced; unlike the clan tab, it refreshes
		// the lists even while hidden.
		if (!force && _globalChat)
		{
			return;
		}

		_tabGlobal.color = Color.white;
		_tabClan.color = Color.grey;
		_globalChat = true;

		updateAllSingleMsgs();
		updateAllFullMsgs();

		if (!_chatBubble.isFading() && !_chatBubble.isHidden())
		{
			_chatBubble.hide();
		}

		// The choice is saved only after the first tab restore, or outside onBattleMapLoaded's
		// reload.
		if (_openFirtsTime)
		{
			SaveSys.setString("LAST_CHAT_OPENEND", CHAT_GLOBAL);
		}
	}

	public void clickInClanChat(bool force = false)
	{
		if (!force && !_globalChat)
		{
			return;
		}

		_tabGlobal.color = Color.grey;
		_tabClan.color = Color.white;
		_globalChat = false;

		//just update chat if it is visible
		if (_chatStatus != EChatStatus.HIDE)
		{
			updateAllSingleMsgs();
			updateAllFullMsgs();
		}

		if (!_chatBubble.isFading() && !_chatBubble.isHidden())
		{
			_chatBubble.hide();
		}

		if (_openFirtsTime)
		{
			SaveSys.setString("LAST_CHAT_OPENEND", CHAT_CLAN);
		}
	}

	private void onChatConnected(List<ChatMessageInfo> listMessages)
	{
		// Global connect events are ignored while the clan tab is selected.
		if (!_globalChat)
		{
			return;
		}

		initChat(listMessages);
	}

	public void onMessageReceive(ChatMessageInfo message)
	{
		if (!_globalChat)
		{
			return;
		}

		// The full list size is updated before messageReceive so scrolling to the bottom includes
		// the new message.
		_chatFullScroll.SetNumElements(_chatSystem.getAllMessages().Count);
		messageReceive(message);
	}

	/***************************** Chat Clan Events CallBacks ***************************/

	private void onClanChatConnected(List<ChatMessageInfo> listMessages)
	{
		if (_globalChat)
		{
			return;
		}

		initClanChat(listMessages);
	}

	public void onClanMessageReceive(ChatMessageInfo message)
	{
		if (_globalChat)
		{
			return;
		}

		// Same order as the global handler: the row count from the clan history, then the display
		// update.
		_chatFullScroll.SetNumElements(_chatSystem.getAllClanMessages().Count);

		messageReceive(message);
	}

	public ChatSystem getChatSys()
	{
		return _chatSystem;
	}

	/// <summary>
	/// The three panel states; each of openFull, openHalf and hideAll sets one of them.
	/// </summary>
	public enum EChatStatus
	{
		OPEN_FULL,
		OPEN_HALF,
		HIDE
	}

	public void specialMsgRequestDonation()
	{
		// Asks the clan for troops, filling <current> with used housing space and <count> with the
		// maximum, for example 12 of 20.
		SupportSys playerSupport = Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys();
		int usedHousingSpace = playerSupport.getHousingSpaceAllUnits();
		int maxHousingSpace = playerSupport.getMaxHousingSpace();

        var current = new KeyValuePair<string, string>("<current>", usedHousingSpace.ToString());
		var count = new KeyValuePair<string, string>("<count>", maxHousingSpace.ToString());

		string msg = TextModel.findByNameAndReplaceLbs(TID.TID_CHAT_MSG_UNIT_GOT, current, count);
		sendMsg(msg, true, TID.TID_TYPE_CHAT_MSG_NORMAL);
	}

	public void specialMsgDonationDone(string playerName, UnitProfiles units)
	{
		var mainPName = new KeyValuePair<string, string>("<name>", Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerName());
		var player = new KeyValuePair<string, string>("<name1>", playerName);

		string msg = TextModel.findByNameAndReplaceLbs(TID.TID_CHAT_MSG_UNIT_DONATED_HEADER, mainPName, player);
        msg += " ";
		// Builds the header, then one fragment per unit type. The counter starts at the number of
		// types and drops each pass, so commas go only between fragments: two types give "header
		// A, B".
		var count = new KeyValuePair<string, string>();
		var unit = new KeyValuePair<string, string>();
		var level = new KeyValuePair<string, string>();
        int numUnitPrototypes = units.getUnitPrototypesCount();
		foreach (UnitProfiles.UnitP u in units.getUnitPrototypes())
		{
			count = new KeyValuePair<string, string>("<count>", u.count.ToString());
            // The unit's display name is looked up by its tid and level and localized before
            // substitution.
            string v = BaseModel<UnitModel>.getByTID(u.tid, u.level).getNameTID().findByNameAndReplaceLbs();
            unit = new KeyValuePair<string, string>("<current>", v);
			level = new KeyValuePair<string, string>("<level>", u.level.ToString());
			msg += TID.TID_CHAT_MSG_UNIT_DONATED.findByNameAndReplaceLbs(count, unit, level);
			numUnitPrototypes--;
			if (numUnitPrototypes > 0)
			{
				msg += ", ";
			}
		}

		sendMsg(msg, true, TID.TID_TYPE_CHAT_MSG_CLAN_DONATION);
	}

	public void specialMsgJoinToClan()
	{
		var player = new KeyValuePair<string, string>("<name>", Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerName());

		string msg = TextModel.findByNameAndReplaceLbs(TID.TID_CHAT_MSG_JOIN_CLAN, player);
		sendMsg(msg, true, TID.TID_TYPE_CHAT_MSG_CLAN_STATUS);
	}

	public void specialMsgLeftToClan()
	{
		var player = new KeyValuePair<string, string>("<name>", Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerName());

		string msg = TextModel.findByNameAndReplaceLbs(TID.TID_CHAT_MSG_LEFT_CLAN, player);
		sendMsg(msg, true, TID.TID_TYPE_CHAT_MSG_CLAN_STATUS);
	}

	/// <summary>
	/// &lt;name&gt; is the kicked player and &lt;name1&gt; the main player who did it.
	/// </summary>
	public void specialMsgKickOutClan(string playerName)
	{
		var playerK = new KeyValuePair<string, string>("<name>", playerName);
		var player = new KeyValuePair<string, string>("<name1>", Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerName());

		string msg = TextModel.findByNameAndReplaceLbs(TID.TID_CHAT_MSG_KICKED_OUT_CLAN, playerK, player);
		sendMsg(msg, true, TID.TID_TYPE_CHAT_MSG_CLAN_STATUS);
	}

	public void specialMsgPromotedClan(string playerName, string newRoleTID)
	{
		var playerK = new KeyValuePair<string, string>("<name>", playerName);
		// The new role's text id is localized before it fills <current>; demotion below builds the
		// same three pairs.
		var played = new KeyValuePair<string, string>("<current>", TextModel.findByNameAndReplaceLbs(newRoleTID));
		var player = new KeyValuePair<string, string>("<name1>", Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerName());

		string msg = TextModel.findByNameAndReplaceLbs(TID.TID_CHAT_MSG_PROMOTED_CLAN, playerK, played, player);
		sendMsg(msg, true, TID.TID_TYPE_CHAT_MSG_CLAN_STATUS);
	}

	public void specialMsgDemotedClan(string playerName, string newRoleTID)
	{
		var playerK = new KeyValuePair<string, string>("<name>", playerName);
		var played = new KeyValuePair<string, string>("<current>", TextModel.findByNameAndReplaceLbs(newRoleTID));
		var player = new KeyValuePair<string, string>("<name1>", Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerName());

		string msg = TextModel.findByNameAndReplaceLbs(TID.TID_CHAT_MSG_DEMOTED_CLAN, playerK, played, player);
		sendMsg(msg, true, TID.TID_TYPE_CHAT_MSG_CLAN_STATUS);
	}

	public void specialMsgOnlineClan()
	{
		// Online and offline notices fill only <name> with the main player's name and go to the
		// clan channel as status messages.
		var player = new KeyValuePair<string, string>("<name>", Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerName());
		string msg = TextModel.findByNameAndReplaceLbs(TID.TID_CHAT_MSG_ONLINE_CLAN, player);
		sendMsg(msg, true, TID.TID_TYPE_CHAT_MSG_CLAN_STATUS);
	}

	public void specialMsgOfflineClan()
	{
		var player = new KeyValuePair<string, string>("<name>", Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerName());
		string msg = TextModel.findByNameAndReplaceLbs(TID.TID_CHAT_MSG_OFFLINE_CLAN, player);
		sendMsg(msg, true, TID.TID_TYPE_CHAT_MSG_CLAN_STATUS);
	}
}
