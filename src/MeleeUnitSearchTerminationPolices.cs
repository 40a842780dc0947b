/// <summary>
/// Search policy of units that fight hand to hand: a search ends only on a building with a free cell
/// beside it within the unit's (short) attack range; cells in reach of buildings do not count.
/// </summary>
public class MeleeUnitSearchTerminationPolices : IUnitSearchTerminationPolices
{
    protected readonly Unit unit;

    public MeleeUnitSearchTerminationPolices(Unit unit)
    {
        this.unit = unit;
    }

    public bool satisfiesBuilding(Grid navGrid, Building building, int unitH, int unitW, bool unitsBlock, Side sides)
    {
        return GridUtility.findAttackCell(navGrid, building, unitH, unitW, unitsBlock, sides, unit.convatRangeBehavior, null) != null;
    }

    public virtual bool satisfiesRange(int range)
    {
        return false;
    }

    public Point getAttackCell(Grid navGrid, Building building, int unitH, int unitW, Point from)
    {
        return GridUtility.findAttackCell(navGrid, building, unitH, unitW, false, Side.all_sides, unit.convatRangeBehavior, from);
    }
}
