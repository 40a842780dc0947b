using UnityEngine;

/// <summary>
/// Grid conversions for callers that name them as GridUtility (the same as GridExtensions), and the
/// search for a cell a unit can stand on to attack a building.
/// </summary>
public static class GridUtility
{
    public static Point gridSpaceToGridSpace(Point cell, GridSpace from, GridSpace to)
    {
        return GridExtensions.gridSpaceToGridSpace(cell, from, to);
    }

    public static Vector2 gridSpaceToWorldSpace(Point cell, GridSpace space)
    {
        return GridExtensions.gridSpaceToWorldSpace(cell, space);
    }

    /// <summary>
    /// The side(s) of the footprint (lower-left corner, width, height) that a footprint of unitW by
    /// unitH at cell lies on: left and right along x, bottom and top along y, e.g. a cell just left of
    /// and above the footprint's corner gives left | top. Overlapping the footprint gives no_side.
    /// </summary>
    public static Side sideOf(Point cell, int unitW, int unitH, Point lowerLeft, int width, int height)
    {
        Side side = Side.no_side;
        if (cell.x + unitW - 1 < lowerLeft.x) side |= Side.left;
        else if (cell.x > lowerLeft.x + width - 1) side |= Side.right;
        if (cell.y + unitH - 1 < lowerLeft.y) side |= Side.bottom;
        else if (cell.y > lowerLeft.y + height - 1) side |= Side.top;
        return side;
    }

    /// <summary>
    /// A cell where a unit of unitW by unitH, with the combat range given, stands on free ground (units
    /// count as ground unless unitsBlock) on one of sides of the building and can attack it. With
    /// nearestTo it is the nearest such cell to that cell, else the first found. Null when there is none.
    /// </summary>
    public static Point findAttackCell(Grid navGrid, Building building, int unitH, int unitW, bool unitsBlock, Side sides,
        CombatRangeBehavior range, Point nearestTo)
    {
        if (range == null || building == null)
        {
            return null;
        }
        Point lowerLeft = building.getBlockingPivotCell();
        int width = building.cellsCollW, height = building.cellsCollH;
        int reach = range.getAttackRange() + Mathf.Max(unitW, unitH) + 1;
        GridFlags ground = unitsBlock ? GridFlags.Free | GridFlags.Trap : GridFlags.Free | GridFlags.Unit | GridFlags.Trap;
        Point best = null, cell = new Point();
        int bestDist = int.MaxValue;
        for (int y = lowerLeft.y - reach; y <= lowerLeft.y + height - 1 + reach; y++)
        {
            for (int x = lowerLeft.x - reach; x <= lowerLeft.x + width - 1 + reach; x++)
            {
                cell.set(x, y);
                Side side = sideOf(cell, unitW, unitH, lowerLeft, width, height);
                if ((side & sides) == 0 || !isGround(navGrid, x, y, unitW, unitH, ground) ||
                    !range.isTargetAttackable(cell, unitW, unitH, lowerLeft, width, height))
                {
                    continue;
                }
                if (nearestTo == null)
                {
                    return new Point(x, y);
                }
                int dist = nearestTo.distSq(cell);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = new Point(x, y);
                }
            }
        }
        return best;
    }

    /// <summary>True when every cell of the unitW by unitH footprint at (x, y) is of a kind in ground.</summary>
    public static bool isGround(Grid grid, int x, int y, int unitW, int unitH, GridFlags ground)
    {
        for (int j = y; j < y + unitH; j++)
        {
            for (int i = x; i < x + unitW; i++)
            {
                if (!grid.isValid(i, j) || !grid.isValue(i, j, ground))
                {
                    return false;
                }
            }
        }
        return true;
    }
}
