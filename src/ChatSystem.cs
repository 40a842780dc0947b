using System.Collections.Generic;
using GarnoVik.Game;
using SimpleJSON;
using SocketIO;
using UnityEngine;

/// <summary>
/// The chat, over the game's socket (GameClientSocket): the global channel and the player's clan channel, each
/// with its list of messages (oldest first, at most MAX_MESSAGES). Socket events:
///   client "ChatJoin" {}            -> server "ChatHistory" {"m":[messages]} and "ClanChatHistory" {"m":[messages
///                                      of the player's clan, none without a clan]}
///   client "ChatMessage" {message}  -> server "ChatMessage" {message + "t"} to every player
///   client "ClanChatMessage" {..}   -> server "ClanChatMessage" {message + "t"} to the members of the message's clan
///                                      ("ci") and the sender
/// The client joins when the socket is authenticated, and again when the main player or its clan changes.
/// Messages are ChatMessageInfo's JSON: the sender's data (fillMyData) plus tx and ty.
/// </summary>
public class ChatSystem
{
    public const string EV_JOIN = "ChatJoin";
    public const string EV_HISTORY = "ChatHistory";
    public const string EV_CLAN_HISTORY = "ClanChatHistory";
    public const string EV_MESSAGE = "ChatMessage";
    public const string EV_CLAN_MESSAGE = "ClanChatMessage";
    public const int MAX_MESSAGES = 100;

    public delegate void ChatConnected(List<ChatMessageInfo> listMessages);
    public delegate void ChatMessageReceived(ChatMessageInfo message);

    public event ChatConnected OnChatConnected;
    public event ChatMessageReceived OnChatMessageReceived;
    public event ChatConnected OnClanChatConnected;
    public event ChatMessageReceived OnClanChatMessageReceived;

    private List<ChatMessageInfo> _messages = new List<ChatMessageInfo>();
    private List<ChatMessageInfo> _clanMessages = new List<ChatMessageInfo>();

    private GameClientSocket _socket;
    private JSONClass _myData = new JSONClass();
    private ClanSys _clanSys;
    private string _clanId = string.Empty;

    public ChatSystem()
    {
        _socket = Object.FindObjectOfType<GameClientSocket>();
        Singleton<DataPersistent>.Instance.OnPlayerWasLoaded += onPlayerWasLoaded;
        if (_socket == null)
        {
            Debug.LogWarning("Chat: no GameClientSocket, the chat stays offline");
            return;
        }
        _socket.On(EV_HISTORY, onHistory);
        _socket.On(EV_CLAN_HISTORY, onClanHistory);
        _socket.On(EV_MESSAGE, onMessage);
        _socket.On(EV_CLAN_MESSAGE, onClanMessage);
        _socket.OnSocketConnectStateChanged += onSocketConnectStateChanged;
        if (_socket.isOpened())
        {
            join();
        }
    }

    public List<ChatMessageInfo> getAllMessages()
    {
        return _messages;
    }

    public List<ChatMessageInfo> getAllClanMessages()
    {
        return _clanMessages;
    }

    /// <summary>
    /// Sends a message to the global channel, or to the clan's (needs a clan). msg goes into the JSON text as it
    /// is, so its backslashes and quotes must come escaped (GUIChat.sendMsg does it).
    /// </summary>
    public void sendMessage(string msg, bool clanMsg, TID typeMsg)
    {
        if (_socket == null || !_socket.isOpened())
        {
            Debug.Log("Chat: not connected, message not sent");
            return;
        }
        fillMyData();
        if (clanMsg && string.IsNullOrEmpty(_clanId))
        {
            return;
        }
        string json = _myData.ToString();
        json = json.Substring(0, json.Length - 1) + (_myData.Count > 0 ? "," : "") + "\"tx\":\"" + msg + "\",\"ty\":\"" + typeMsg + "\"}";
        _socket.Emit(clanMsg ? EV_CLAN_MESSAGE : EV_MESSAGE, json);
    }

    /// <summary>
    /// Takes the sender's data of the messages from the main player (name, level, honor, crowns, clan and role
    /// in it), and follows its clan: when the clan changes, the clan channel is joined again.
    /// </summary>
    public void fillMyData()
    {
        Player me = Singleton<DataPersistent>.Instance.getMainPlayer();
        if (me == null)
        {
            return;
        }
        Player.PlayerInfo info = me.getPlayerInfo();
        JSONClass data = new JSONClass();
        data["pi"] = info.getPlayerID();
        data["pn"] = info.getPlayerName();
        data["l"] = info.getPlayerLevel().ToString();
        data["h"] = info.getHonor().ToString();
        data["cr"] = info.getCrowns().ToString();
        ClanSys clanSys = me.getClanSys();
        if (clanSys != _clanSys)
        {
            if (_clanSys != null)
            {
                _clanSys.OnClanInfoChangeEvent -= onClanInfoChange;
            }
            _clanSys = clanSys;
            _clanSys.OnClanInfoChangeEvent += onClanInfoChange;
        }
        if (clanSys.hasClan())
        {
            ClanInfo clan = clanSys.getClanInfo();
            data["ci"] = clan.id;
            data["ct"] = clan.tag;
            data["cbc"] = clan.iconBannerColor.ToString();
            data["cic"] = clan.iconSymbol.ToString();
            data["cicc"] = clan.iconSymbolColor.ToString();
            ClanInfo.ClanMemberInfo meInClan = clan.members.Find(m => m.id == info.getPlayerID());
            data["cro"] = (meInClan != null ? meInClan.role : 0).ToString();
        }
        _myData = data;
        _clanId = clanSys.hasClan() ? clanSys.getClanInfo().id : string.Empty;
    }

    /// <summary>Stops listening to the socket and the player (the chat's GUI is gone).</summary>
    public void onGameFinish()
    {
        if (Singleton<DataPersistent>.Instance != null)
        {
            Singleton<DataPersistent>.Instance.OnPlayerWasLoaded -= onPlayerWasLoaded;
        }
        if (_clanSys != null)
        {
            _clanSys.OnClanInfoChangeEvent -= onClanInfoChange;
            _clanSys = null;
        }
        if (_socket != null)
        {
            _socket.Off(EV_HISTORY, onHistory);
            _socket.Off(EV_CLAN_HISTORY, onClanHistory);
            _socket.Off(EV_MESSAGE, onMessage);
            _socket.Off(EV_CLAN_MESSAGE, onClanMessage);
            _socket.OnSocketConnectStateChanged -= onSocketConnectStateChanged;
        }
    }

    private void join()
    {
        fillMyData();
        _socket.Emit(EV_JOIN, "{}");
    }

    private void onSocketConnectStateChanged(bool connected)
    {
        if (connected)
        {
            join();
        }
    }

    private void onPlayerWasLoaded(Player p, bool mainP)
    {
        if (mainP)
        {
            rejoinIfClanChanged();
        }
    }

    private void onClanInfoChange(ClanInfo clanInfo)
    {
        rejoinIfClanChanged();
    }

    private void rejoinIfClanChanged()
    {
        string oldClan = _clanId;
        fillMyData();
        if (oldClan == _clanId)
        {
            return;
        }
        _clanMessages.Clear();
        if (_socket != null && _socket.isOpened())
        {
            _socket.Emit(EV_JOIN, "{}");
        }
    }

    private static List<ChatMessageInfo> readList(SocketIOEvent e)
    {
        List<ChatMessageInfo> list = new List<ChatMessageInfo>();
        if (e.dataNode != null)
        {
            foreach (JSONNode m in e.dataNode["m"].Children)
            {
                list.Add(new ChatMessageInfo(m));
            }
        }
        if (list.Count > MAX_MESSAGES)
        {
            list.RemoveRange(0, list.Count - MAX_MESSAGES);
        }
        return list;
    }

    private static void add(List<ChatMessageInfo> list, ChatMessageInfo message)
    {
        list.Add(message);
        if (list.Count > MAX_MESSAGES)
        {
            list.RemoveAt(0);
        }
    }

    private void onHistory(SocketIOEvent e)
    {
        _messages = readList(e);
        if (OnChatConnected != null)
        {
            OnChatConnected(_messages);
        }
    }

    private void onClanHistory(SocketIOEvent e)
    {
        _clanMessages = readList(e);
        if (OnClanChatConnected != null)
        {
            OnClanChatConnected(_clanMessages);
        }
    }

    private void onMessage(SocketIOEvent e)
    {
        if (e.dataNode == null)
        {
            return;
        }
        ChatMessageInfo message = new ChatMessageInfo(e.dataNode);
        add(_messages, message);
        if (OnChatMessageReceived != null)
        {
            OnChatMessageReceived(message);
        }
    }

    private void onClanMessage(SocketIOEvent e)
    {
        if (e.dataNode == null)
        {
            return;
        }
        ChatMessageInfo message = new ChatMessageInfo(e.dataNode);
        // A message of a clan the player has just left (its own "left" notice) is not kept.
        if (message.clanId != _clanId)
        {
            return;
        }
        add(_clanMessages, message);
        if (OnClanChatMessageReceived != null)
        {
            OnClanChatMessageReceived(message);
        }
    }
}
