/// <summary>
/// A grid cell (x column, y row). Two points are equal when their x and y are, so a Point can key a
/// dictionary. Top, Bottom, Right and Left are the unit steps to the neighbouring cells.
/// </summary>
public class Point
{
    public int x;
    public int y;

    public Point() { }

    public Point(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public void set(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>Squared distance in cells, e.g. (0,0) to (3,4) gives 25.</summary>
    public int distSq(Point other)
    {
        int dx = other.x - x;
        int dy = other.y - y;
        return dx * dx + dy * dy;
    }

    /// <summary>Centres the world map's view on this cell (BigMapExtensions.moveToCell).</summary>
    public void moveToCell()
    {
        BigMapExtensions.moveToCell(this);
    }

    /// <summary>
    /// The cell of the world-map node nearest to this cell that the main player's quest targets (its
    /// quest badge shows), or a copy of this cell when the map knows none.
    /// </summary>
    public Point getClossestCellTo()
    {
        Point best = null;
        foreach (BigMapGraphNode node in Singleton<BigMap>.Instance.getGraph().getNodes())
        {
            if (!node.isQuestBadgeTarget())
                continue;
            Point c = node.getBigMapNodeInfo().cell;
            if (best == null || distSq(c) < distSq(best))
                best = c;
        }
        return best == null ? new Point(x, y) : new Point(best.x, best.y);
    }

    public static Point Zero() { return new Point(0, 0); }
    public static Point Top() { return new Point(0, 1); }
    public static Point Bottom() { return new Point(0, -1); }
    public static Point Right() { return new Point(1, 0); }
    public static Point Left() { return new Point(-1, 0); }

    public static Point operator +(Point a, Point b) { return new Point(a.x + b.x, a.y + b.y); }
    public static Point operator -(Point a, Point b) { return new Point(a.x - b.x, a.y - b.y); }
    public static Point operator *(Point a, int k) { return new Point(a.x * k, a.y * k); }

    public static bool operator ==(Point a, Point b)
    {
        if (ReferenceEquals(a, b)) return true;
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Point a, Point b) { return !(a == b); }

    public override bool Equals(object obj) { return obj is Point p && p.x == x && p.y == y; }

    public override int GetHashCode() { return x * 73856093 ^ y * 19349663; }

    public override string ToString() { return "(" + x + ", " + y + ")"; }
}
