using System;
using UnityEngine;

/// <summary>
/// Moves between grid cells, world positions and the cells of other grids (see GridSpace).
/// </summary>
public static class GridExtensions
{
    public static Vector2 gridSpaceToWorldSpace(this Point cell, GridSpace space)
    {
        return gridSpaceToWorldSpace(cell.x, cell.y, space);
    }

    public static Vector2 gridSpaceToWorldSpace(int x, int y, GridSpace space)
    {
        return space.origin + space.xStep * x + space.yStep * y;
    }

    /// <summary>The cell that holds the world position.</summary>
    public static Point worldSpaceToGridSpace(Vector2 pos, GridSpace space)
    {
        double dx = pos.x - space.origin.x, dy = pos.y - space.origin.y;
        double det = (double)space.xStep.x * space.yStep.y - (double)space.xStep.y * space.yStep.x;
        double gx = (dx * space.yStep.y - dy * space.yStep.x) / det;
        double gy = (dy * space.xStep.x - dx * space.xStep.y) / det;
        // The small margin keeps a cell's own corner in that cell despite float rounding.
        return new Point((int)Math.Floor(gx + 1e-4), (int)Math.Floor(gy + 1e-4));
    }

    /// <summary>The cell of grid "to" that holds the corner of the cell of grid "from".</summary>
    public static Point gridSpaceToGridSpace(this Point cell, GridSpace from, GridSpace to)
    {
        return worldSpaceToGridSpace(gridSpaceToWorldSpace(cell, from), to);
    }

    /// <summary>Row-major index of the cell, e.g. (2,1) in a 37-column grid gives 39.</summary>
    public static int cellToIndx(this Point cell, GridSpace space)
    {
        return cell.y * space.numCols + cell.x;
    }

    public static bool validCell(int x, int y, int numCols, int numRows)
    {
        return x >= 0 && y >= 0 && x < numCols && y < numRows;
    }

    public static bool validCell(int x, int y, GridSpace space)
    {
        return validCell(x, y, space.numCols, space.numRows);
    }

    /// <summary>
    /// Moves cell to the nearest cell (in growing square rings) where a footprint of cellsCollW by
    /// cellsCollH lies on walkable ground inside the grid with no cell holding tidImAvoiding (a TID or an
    /// ANY_* pattern). The cell is left as it is when it already fits or no cell fits.
    /// </summary>
    public static void fixCellGivenSizeAndPos(Grid navGrid, ref Point cell, int cellsCollH, int cellsCollW, TID tidImAvoiding)
    {
        int maxRing = Math.Max(navGrid.numCols, navGrid.numRows);
        for (int ring = 0; ring <= maxRing; ring++)
        {
            for (int y = cell.y - ring; y <= cell.y + ring; y++)
            {
                for (int x = cell.x - ring; x <= cell.x + ring; x++)
                {
                    bool onRing = Math.Abs(x - cell.x) == ring || Math.Abs(y - cell.y) == ring;
                    if (onRing && fits(navGrid, x, y, cellsCollW, cellsCollH, tidImAvoiding))
                    {
                        cell = new Point(x, y);
                        return;
                    }
                }
            }
        }
    }

    private static bool fits(Grid navGrid, int x, int y, int width, int height, TID tidImAvoiding)
    {
        for (int j = y; j < y + height; j++)
        {
            for (int i = x; i < x + width; i++)
            {
                if (!navGrid.isValid(i, j) || !navGrid.isValue(i, j, GridFlags.Walkable) ||
                    tidImAvoiding != TID.TID_NONE && PathFinderExtensions.isTid((TID)navGrid.getValue(i, j), tidImAvoiding))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Writes value (a unit's mark: ANY_UNIT_STATIC, ANY_UNIT_DYNAMIC, or 0 to clear it) on the width
    /// by height cells from (x, y). Cells of buildings, walls, traps, environment pieces or no ground
    /// keep their value, so a unit standing by them never erases them; cells outside the grid are skipped.
    /// </summary>
    public static void setValuesAtCells(Grid navGrid, int x, int y, int width, int height, int value)
    {
        for (int j = y; j < y + height; j++)
        {
            for (int i = x; i < x + width; i++)
            {
                if (navGrid.isValue(i, j, GridFlags.Free | GridFlags.Unit))
                {
                    navGrid.setValue(i, j, value);
                }
            }
        }
    }

    /// <summary>
    /// The side(s) of the wall's footprint that the cell lies on (e.g. left of it gives Side.left, off
    /// its corner two sides); all_sides when the cell is on the wall itself.
    /// </summary>
    public static Side getWallSideDependingOfPos(this Point cell, Building wall)
    {
        Side side = GridUtility.sideOf(cell, 1, 1, wall.getBlockingPivotCell(), wall.cellsCollW, wall.cellsCollH);
        return side == Side.no_side ? Side.all_sides : side;
    }

    /// <summary>Units spawn off the map's outer ring of cells, so every spawn cell has all its neighbours.</summary>
    public static bool validSpawnCell(int x, int y, int numCols, int numRows)
    {
        return x >= 1 && y >= 1 && x < numCols - 1 && y < numRows - 1;
    }
}
