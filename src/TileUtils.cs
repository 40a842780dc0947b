using UnityEngine;

/// <summary>
/// Tests on groups of grid cells. A group is given by its lower-left cell and either its size
/// (cellGroupInCellGroup) or its extent, the offset of its last cell, both ends included (the
/// *Equal tests): a 3x2 footprint has extent 2,1.
/// </summary>
public static class TileUtils
{
    /// <summary>
    /// Sprite sorting order of a cell: rows lower on the grid draw in front of higher ones, and within
    /// a row a larger x draws in front, e.g. with 160 columns (10,0) gives 10 and (10,1) gives -150.
    /// </summary>
    public static int calculateLayerSortingOrder(Point cell, int numCols)
    {
        return cell.x - cell.y * numCols;
    }

    /// <summary>True when the two groups, given by lower-left cell and size, share a cell.</summary>
    public static bool cellGroupInCellGroup(int x1, int y1, int w1, int h1, int x2, int y2, int w2, int h2)
    {
        return x1 < x2 + w2 && x2 < x1 + w1 && y1 < y2 + h2 && y2 < y1 + h1;
    }

    /// <summary>True when the two groups, given by lower-left cell and extent, share a cell.</summary>
    public static bool cellGroupInCellGroupEqual(int x1, int y1, int ex1, int ey1, int x2, int y2, int ex2, int ey2)
    {
        return x1 <= x2 + ex2 && x2 <= x1 + ex1 && y1 <= y2 + ey2 && y2 <= y1 + ey1;
    }

    /// <summary>True when the cell lies in the group given by lower-left cell and extent.</summary>
    public static bool cellInCellGroupEqual(int x, int y, int gx, int gy, int ex, int ey)
    {
        return gx <= x && x <= gx + ex && gy <= y && y <= gy + ey;
    }

    /// <summary>
    /// A random free cell of the area from lowerLeft to topRight (both included), each free cell as
    /// likely; the area's middle cell when none is free.
    /// </summary>
    public static Point getRandEmptyCell(Grid navGrid, Point lowerLeft, Point topRight)
    {
        int free = 0;
        for (int y = lowerLeft.y; y <= topRight.y; y++)
            for (int x = lowerLeft.x; x <= topRight.x; x++)
                if (navGrid.isValue(x, y, GridFlags.Free)) free++;
        if (free == 0)
        {
            return new Point((lowerLeft.x + topRight.x) / 2, (lowerLeft.y + topRight.y) / 2);
        }
        int pick = Random.Range(0, free);
        for (int y = lowerLeft.y; y <= topRight.y; y++)
            for (int x = lowerLeft.x; x <= topRight.x; x++)
                if (navGrid.isValue(x, y, GridFlags.Free) && pick-- == 0) return new Point(x, y);
        return null;
    }

    /// <summary>
    /// True when a cell holding tid lies on the straight line of cells from "from" to "to" (both ends
    /// included, Bresenham's line), e.g. a wall between a unit and its target.
    /// </summary>
    public static bool rayCast(Grid grid, Point from, Point to, TID tid)
    {
        int x = from.x, y = from.y;
        int dx = System.Math.Abs(to.x - x), dy = -System.Math.Abs(to.y - y);
        int sx = x < to.x ? 1 : -1, sy = y < to.y ? 1 : -1;
        int err = dx + dy;
        while (true)
        {
            if (grid.getValue(x, y) == (int)tid) return true;
            if (x == to.x && y == to.y) return false;
            int e2 = 2 * err;
            if (e2 >= dy) { err += dy; x += sx; }
            if (e2 <= dx) { err += dx; y += sy; }
        }
    }

    /// <summary>World size (width, height) of the box around a footprint of cellsH by cellsW battle-map cells; one cell gives (0.275, 0.16375).</summary>
    public static Vector2 convertCellInUnitDist(int cellsH, int cellsW)
    {
        GridSpace space = Constants.BATTLE_MAP_GRID_SPACE;
        return new Vector2(cellsW * Mathf.Abs(space.xStep.x) + cellsH * Mathf.Abs(space.yStep.x),
                           cellsW * Mathf.Abs(space.xStep.y) + cellsH * Mathf.Abs(space.yStep.y));
    }

    /// <summary>
    /// True when the other footprint's centre lies within the ellipse around this footprint's centre
    /// whose half-axes are tileRange plus half of both footprints' widths (heights), e.g. two 1x1
    /// cells 3 apart on x are inside a range of 2.
    /// </summary>
    public static bool insideRangeEllipse(Point lowerLeft, int width, int height, Point otherLowerLeft, int otherWidth, int otherHeight, int tileRange, Comparation comparation)
    {
        float dx = (otherLowerLeft.x + otherWidth / 2f) - (lowerLeft.x + width / 2f);
        float dy = (otherLowerLeft.y + otherHeight / 2f) - (lowerLeft.y + height / 2f);
        float a = tileRange + (width + otherWidth) / 2f;
        float b = tileRange + (height + otherHeight) / 2f;
        float value = (dx * dx) / (a * a) + (dy * dy) / (b * b);
        return comparation == Comparation.lessOrEqual ? value <= 1f : value < 1f;
    }
}
