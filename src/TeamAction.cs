/// <summary>
/// The side a team plays in a battle, as TIDs so it compares with the TIDs the battle modes use
/// (TID_BIG_MAP_TEAM_ACTION_ATTACK). Attack and attacker name the same side; the defender is the
/// side that does not attack.
/// </summary>
public static class TeamAction
{
    public const TID attack = TID.TID_BIG_MAP_TEAM_ACTION_ATTACK;
    public const TID attacker = TID.TID_BIG_MAP_TEAM_ACTION_ATTACK;
    public const TID defender = TID.TID_NONE;
}
