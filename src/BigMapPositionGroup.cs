using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The moves that travel between the same two cells (either way). Each member is drawn beside the
/// line by its place in the group, so items on the same road do not cover each other.
/// </summary>
public class BigMapPositionGroup
{
    /// <summary>World units between two neighbours of a group.</summary>
    public const float SPACING = 0.25f;

    private readonly Point a;
    private readonly Point b;
    private readonly List<BigMapMoveInfo> moves = new List<BigMapMoveInfo>();

    public BigMapPositionGroup(Point a, Point b)
    {
        this.a = a;
        this.b = b;
    }

    /// <summary>True for a move between the group's two cells.</summary>
    public bool holds(Point origin, Point dest)
    {
        return (origin == a && dest == b) || (origin == b && dest == a);
    }

    public void add(BigMapMoveInfo move)
    {
        if (!moves.Contains(move))
            moves.Add(move);
    }

    public void remove(BigMapMoveInfo move)
    {
        moves.Remove(move);
    }

    public bool isEmpty()
    {
        return moves.Count == 0;
    }

    /// <summary>
    /// The member's sideways shift from the line, in world units: 0 for the first, then alternately
    /// right and left (e.g. the second 0.25 to the right, the third 0.25 to the left).
    /// </summary>
    public Vector2 offsetOf(BigMapMoveInfo move)
    {
        int i = moves.IndexOf(move);
        if (i <= 0)
            return Vector2.zero;
        Vector2 dir = BigMapNodeExtensions.dir(a, b);
        Vector2 side = new Vector2(-dir.y, dir.x);
        int step = (i + 1) / 2;
        return side * (i % 2 == 1 ? -step : step) * SPACING;
    }
}
