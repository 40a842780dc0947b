/// <summary>
/// What the world map knows of one node (a player's base, a camp, a quest guy, scenery, the move-base
/// marker or flag): its ID (a player's base node has the player's ID), its model (kind and level), its
/// cell, and the times (world seconds) its shield, fire, downtime, online mark, under-attack mark and
/// repair end. The server sends nodes as JSON (GameStateVP400.setBigMapNodeInfoFromJSON).
/// </summary>
public class BigMapNodeInfo
{
    public string ID;
    public BigMapNodeModel model;
    public Point cell;
    public string playerName;
    public string area;
    public int crowns;
    public int honorPoints;
    public double shieldCompleteTime;
    public double fireCompleteTime;
    public double deadCompleteTime;
    public double repairCompleteTime;
    public double online;
    public double underAttack;
    public string capturedId;
    public string capturedName;
    public double freeCt;
    public byte stars;
    public byte lifes;
    public string clanId;
    public string clanTag;
    public int clanHonor;
    public byte clanBannerColor;
    public byte clanIcon;
    public byte clanIconColor;

    public BigMapNodeInfo()
    {
    }

    /// <summary>A copy of other (its cell a copy too, so moving one does not move the other).</summary>
    public BigMapNodeInfo(BigMapNodeInfo other)
    {
        ID = other.ID;
        model = other.model;
        cell = other.cell == null ? null : new Point(other.cell.x, other.cell.y);
        playerName = other.playerName;
        area = other.area;
        crowns = other.crowns;
        honorPoints = other.honorPoints;
        shieldCompleteTime = other.shieldCompleteTime;
        fireCompleteTime = other.fireCompleteTime;
        deadCompleteTime = other.deadCompleteTime;
        repairCompleteTime = other.repairCompleteTime;
        online = other.online;
        underAttack = other.underAttack;
        capturedId = other.capturedId;
        capturedName = other.capturedName;
        freeCt = other.freeCt;
        stars = other.stars;
        lifes = other.lifes;
        clanId = other.clanId;
        clanTag = other.clanTag;
        clanHonor = other.clanHonor;
        clanBannerColor = other.clanBannerColor;
        clanIcon = other.clanIcon;
        clanIconColor = other.clanIconColor;
    }
}
