/// <summary>
/// A grid of int values, one a cell, nodes[y, x] (row y, column x). The battle map keeps two: the
/// navigation grid (one value a battle cell) and the hierarchy grid (one a block of 4 by 4 battle
/// cells) that path searches run over. Values are TIDs and codes (see GridFlags). Outside the grid
/// reads as TID_BLOCKED, and writes outside it are dropped.
/// </summary>
public class Grid
{
    public readonly int[,] nodes;
    public readonly int numCols;
    public readonly int numRows;

    public Grid(int numCols, int numRows)
    {
        this.numCols = numCols;
        this.numRows = numRows;
        nodes = new int[numRows, numCols];
    }

    public bool isValid(int x, int y)
    {
        return x >= 0 && y >= 0 && x < numCols && y < numRows;
    }

    public int getValue(int x, int y)
    {
        return isValid(x, y) ? nodes[y, x] : (int)TID.TID_BLOCKED;
    }

    public void setValue(int x, int y, int value)
    {
        if (isValid(x, y))
        {
            nodes[y, x] = value;
        }
    }

    /// <summary>True when the cell's kind is one of flags, e.g. isValue(x, y, GridFlags.Free).</summary>
    public bool isValue(int x, int y, GridFlags flags)
    {
        return (flagsOf(getValue(x, y)) & flags) != 0;
    }

    /// <summary>The kind of a cell value, e.g. 0 gives Free and 10010 (TID_BUILDING_WALL) Wall.</summary>
    public static GridFlags flagsOf(int value)
    {
        TID tid = (TID)value;
        if (tid == TID.TID_NONE) return GridFlags.Free;
        if (tid == TID.TID_BLOCKED) return GridFlags.Blocked;
        if (tid == TID.ANY_UNIT_STATIC || tid == TID.ANY_UNIT_DYNAMIC) return GridFlags.Unit;
        if (tid == TID.TID_HIGHT_COST) return GridFlags.HighCost;
        if (TIDExtensions.isRangeCode(value)) return GridFlags.Range;
        if (tid == TID.TID_BUILDING_WALL) return GridFlags.Wall;
        if (PathFinderExtensions.isAnyBuilding(tid)) return GridFlags.Building;
        if (PathFinderExtensions.isAnyTrap(tid)) return GridFlags.Trap;
        if (PathFinderExtensions.isAnyEnvironment(tid)) return GridFlags.Environment;
        return GridFlags.Blocked;
    }

    /// <summary>
    /// True when a footprint of width by height cells, now at (cx, cy), may move to (tx, ty): every cell
    /// it would cover is in the grid and is either its own now or walkable ground, and none holds
    /// tidImAvoiding (a TID or an ANY_* pattern; TID_NONE avoids nothing). Standing units block; walking
    /// units block only when dynamicUnitsBlock is set.
    /// </summary>
    public bool canMoveToTargetCell(int cy, int cx, int ty, int tx, int height, int width, int tidImAvoiding, bool dynamicUnitsBlock)
    {
        for (int y = ty; y < ty + height; y++)
        {
            for (int x = tx; x < tx + width; x++)
            {
                if (!isValid(x, y))
                {
                    return false;
                }
                if (x >= cx && x < cx + width && y >= cy && y < cy + height)
                {
                    continue;
                }
                int value = nodes[y, x];
                if (tidImAvoiding != (int)TID.TID_NONE && PathFinderExtensions.isTid((TID)value, (TID)tidImAvoiding))
                {
                    return false;
                }
                if ((flagsOf(value) & GridFlags.Walkable) == 0 || value == (int)TID.ANY_UNIT_STATIC ||
                    dynamicUnitsBlock && value == (int)TID.ANY_UNIT_DYNAMIC)
                {
                    return false;
                }
            }
        }
        return true;
    }
}
