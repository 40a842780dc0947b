/// <summary>
/// When a unit's search for a building may end: on a building (the unit has room next to it to attack
/// it) or on a cell in reach of buildings (only for units that attack from a range), and the cell the
/// unit then stands on to attack.
/// </summary>
public interface IUnitSearchTerminationPolices
{
    /// <summary>
    /// True when a unit of unitW by unitH has a cell on one of sides of the building to stand on and
    /// attack it (standing units taking room only when unitsBlock).
    /// </summary>
    bool satisfiesBuilding(Grid navGrid, Building building, int unitH, int unitW, bool unitsBlock, Side sides);

    /// <summary>True when a hierarchy block range blocks from buildings (a range code's range) is near enough to attack them from.</summary>
    bool satisfiesRange(int range);

    /// <summary>The nearest cell to "from" that the unit can stand on to attack the building; null when there is none.</summary>
    Point getAttackCell(Grid navGrid, Building building, int unitH, int unitW, Point from);
}
