/// <summary>
/// The player's resources, in the order of their TIDs (TID_GEMS, TID_GOLD, ...), then experience and
/// builders. SIZE counts them and also marks "no resource".
/// </summary>
public enum EResource
{
    GEMS,
    GOLD,
    MANA,
    FOOD,
    POBLATION,
    STONES,
    EXPERIENCE,
    BUILDER,
    SIZE
}
