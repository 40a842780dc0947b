using UnityEngine;

/// <summary>
/// One leg of a path: from a world position to the next, and the battle cell it ends on. A path is a
/// stack of legs (PoolSystem.stacksPool), the first leg on top.
/// </summary>
public class PathEdge
{
    public Vector2 source;
    public Vector2 destination;
    public Point destinationCell;

    public PathEdge(Vector2 source, Vector2 destination, Point destinationCell)
    {
        this.source = source;
        this.destination = destination;
        this.destinationCell = destinationCell;
    }
}
