using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A clan as the server describes it (RequestClanInfo's "c", SearchClan's "c" list) and as the game state keeps
/// the player's own clan. Keys: ci id, cn name, ct tag, cd description, cco country (index in Countries), crc
/// crowns needed to join, ch honor, cbc banner colour, cic symbol, cicc symbol colour (ClanFlagModel IDs), ccr
/// crowns, cnm number of members, m members. Without ccr/cnm the crowns and count come from the members.
/// </summary>
public class ClanInfo
{
    /// <summary>A member: i id, n name, r role (ClanRoleModel RoleID, 4 the leader), cr crowns, h honor, l level.</summary>
    public class ClanMemberInfo
    {
        public string id;
        public string name;
        public int role;
        public int crowns;
        public int honor;
        public int level;

        public ClanMemberInfo(JSONNode node)
        {
            id = node["i"].Value;
            name = node["n"].Value;
            role = node["r"].AsInt;
            crowns = node["cr"].AsInt;
            honor = node["h"].AsInt;
            level = node["l"].AsInt;
        }
    }

    public const int LEADER_ROLE = 4;

    public string id;
    public string name;
    public string tag;
    public string description;
    public int country;
    public int reqCrowns;
    public int honor;
    public int crowns;
    public int numMembers;
    public int iconBannerColor;
    public int iconSymbol;
    public int iconSymbolColor;
    public List<ClanMemberInfo> members = new List<ClanMemberInfo>();

    public ClanInfo()
    {
    }

    public ClanInfo(JSONNode node)
    {
        id = node["ci"].Value;
        name = node["cn"].Value;
        tag = node["ct"].Value;
        description = node["cd"].Value;
        country = node["cco"].AsInt;
        reqCrowns = node["crc"].AsInt;
        honor = node["ch"].AsInt;
        iconBannerColor = node["cbc"].AsInt;
        iconSymbol = node["cic"].AsInt;
        iconSymbolColor = node["cicc"].AsInt;
        int memberCrowns = 0;
        foreach (JSONNode m in node["m"].Children)
        {
            ClanMemberInfo member = new ClanMemberInfo(m);
            members.Add(member);
            memberCrowns += member.crowns;
        }
        numMembers = node["cnm"] != null ? node["cnm"].AsInt : members.Count;
        crowns = node["ccr"] != null ? node["ccr"].AsInt : memberCrowns;
    }

    /// <summary>
    /// Whether a member may be given this role: it must be a known role, and the leader's role only while the
    /// clan has no leader (a clan has one leader; the other roles have no limit here).
    /// </summary>
    public bool canPromote(int role)
    {
        if (ClanRoleModel.getRoleByID(role) == null)
        {
            return false;
        }
        return role != LEADER_ROLE || !members.Exists(m => m.role == LEADER_ROLE);
    }
}
