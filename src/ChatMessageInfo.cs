using System;
using SimpleJSON;

/// <summary>
/// One chat message as the socket carries it. Keys: pi player id, pn name, l level, h honor, cr crowns; the
/// sender's clan: ci id, ct tag, cbc banner colour, cic symbol, cicc symbol colour, cro role; tx text, ty type
/// (TID name: TID_TYPE_CHAT_MSG_NORMAL, _CLAN_STATUS, _CLAN_DONATION, _SYSTEM), t server time (s) of the message,
/// and for a system message tid, the TID name of its text (filled with the player name, and the role's name).
/// </summary>
public class ChatMessageInfo
{
    public string playerId;
    public string playerName;
    public int level;
    public int honor;
    public int crown;
    public string clanId;
    public string clanTag;
    public int clanBannerColor;
    public int clanIcon;
    public int clanColor;
    public int clanRole;
    public string text;
    public TID type;
    public double timeMsg;

    private TID _tid;

    public ChatMessageInfo(JSONNode node)
    {
        playerId = node["pi"].Value;
        playerName = node["pn"].Value;
        level = node["l"].AsInt;
        honor = node["h"].AsInt;
        crown = node["cr"].AsInt;
        clanId = node["ci"].Value;
        clanTag = node["ct"].Value;
        clanBannerColor = node["cbc"].AsInt;
        clanIcon = node["cic"].AsInt;
        clanColor = node["cicc"].AsInt;
        clanRole = node["cro"].AsInt;
        text = node["tx"].Value;
        type = parseTID(node["ty"].Value, TID.TID_TYPE_CHAT_MSG_NORMAL);
        timeMsg = node["t"].AsDouble;
        _tid = parseTID(node["tid"].Value, TID.TID_NONE);
    }

    private static TID parseTID(string name, TID otherwise)
    {
        TID tid;
        return Enum.TryParse(name, out tid) ? tid : otherwise;
    }

    /// <summary>A message the server writes (a member joined, left, got a role): its text is getTID()'s.</summary>
    public bool isSpecial()
    {
        return type == TID.TID_TYPE_CHAT_MSG_SYSTEM && _tid != TID.TID_NONE;
    }

    public TID getTID()
    {
        return _tid;
    }
}
