using UnityEngine;

/// <summary>
/// A grid laid on the world: numCols by numRows cells, cell (0,0) at origin, and the world step that
/// one cell along x (xStep) and along y (yStep) makes. A cell's world position is its corner at
/// origin + x * xStep + y * yStep (on a diamond grid, the cell's left corner).
/// </summary>
public class GridSpace
{
    public readonly int numCols;
    public readonly int numRows;
    public readonly Vector2 origin;
    public readonly Vector2 xStep;
    public readonly Vector2 yStep;

    public GridSpace(int numCols, int numRows, Vector2 origin, Vector2 xStep, Vector2 yStep)
    {
        this.numCols = numCols;
        this.numRows = numRows;
        this.origin = origin;
        this.xStep = xStep;
        this.yStep = yStep;
    }
}
