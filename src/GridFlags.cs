/// <summary>
/// What a grid cell holds, read from its value (see Grid.flagsOf). The grids hold TIDs: 0 (TID_NONE)
/// is free ground, TID_BLOCKED no ground, ANY_UNIT_STATIC / ANY_UNIT_DYNAMIC a unit standing or
/// walking, TID_HIGHT_COST ground that is slow to cross, range codes (hierarchy grid) ground in reach
/// of buildings, and the TID of a building, wall, trap or environment piece the cell it covers.
/// A set of kinds is their sum.
/// </summary>
[System.Flags]
public enum GridFlags
{
    Free = 1,
    Blocked = 2,
    Unit = 4,
    HighCost = 8,
    Range = 16,
    Building = 32,
    Wall = 64,
    Trap = 128,
    Environment = 256,

    /// <summary>Ground a unit may walk over (walls aside, which only attackers break through).</summary>
    Walkable = Free | Unit | HighCost | Range | Trap
}
