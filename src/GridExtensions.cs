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

    /// <summary>Units spawn off the map's outer ring of cells, so every spawn cell has all its neighbours.</summary>
    public static bool validSpawnCell(int x, int y, int numCols, int numRows)
    {
        return x >= 1 && y >= 1 && x < numCols - 1 && y < numRows - 1;
    }
}
