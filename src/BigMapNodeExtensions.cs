using UnityEngine;

/// <summary>
/// Measures between world-map cells, and whether a cell has nodes around it.
/// </summary>
public static class BigMapNodeExtensions
{
    /// <summary>Straight distance between the cells, in cells, times scale (e.g. (0,0) to (3,4) with scale 1 gives 5).</summary>
    public static float distance(Point from, Point to, float scale)
    {
        float dx = to.x - from.x, dy = to.y - from.y;
        return Mathf.Sqrt(dx * dx + dy * dy) * scale;
    }

    /// <summary>The unit direction from one cell to the other; zero for the same cell.</summary>
    public static Vector2 dir(Point from, Point to)
    {
        Vector2 d = new Vector2(to.x - from.x, to.y - from.y);
        float len = d.magnitude;
        return len > 0 ? d / len : Vector2.zero;
    }

    /// <summary>
    /// True when a node of the map stands on cell or on one of its 8 neighbours, leaving out the node
    /// on exceptCell (e.g. the player's own base) and the move-base marker and flag.
    /// </summary>
    public static bool isThereAnyNeighbourNodeAt(Point cell, Point exceptCell)
    {
        foreach (BigMapGraphNode node in Singleton<BigMap>.Instance.getGraph().getNodes())
        {
            BigMapNodeInfo info = node.getBigMapNodeInfo();
            if (info.cell == exceptCell || info.ID.StartsWith("-"))
                continue;
            if (Mathf.Abs(info.cell.x - cell.x) <= 1 && Mathf.Abs(info.cell.y - cell.y) <= 1)
                return true;
        }
        return false;
    }
}
