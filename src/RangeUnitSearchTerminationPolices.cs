/// <summary>
/// Search policy of units that attack from a range: a search also ends on a cell in reach of buildings
/// when that reach is within the unit's attack range, and a building counts while any free cell in
/// range of it is left.
/// </summary>
public class RangeUnitSearchTerminationPolices : MeleeUnitSearchTerminationPolices
{
    private readonly int attackRange;

    public RangeUnitSearchTerminationPolices(Unit unit, int attackRange) : base(unit)
    {
        this.attackRange = attackRange;
    }

    /// <summary>
    /// range is in hierarchy blocks (4 battle cells): a block counts when even its far side, (range + 1)
    /// * 4 - 1 battle cells from the building's blocks, is within the attack range.
    /// </summary>
    public override bool satisfiesRange(int range)
    {
        int ratio = Constants.BATTLE_MAP_GRID_SPACE.numCols / Constants.BATTLE_MAP_HRCHY_GRID_SPACE.numCols;
        return (range + 1) * ratio - 1 <= attackRange;
    }
}
