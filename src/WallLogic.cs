/// <summary>
/// Which sides of a wall join another wall: a side is extended when the cell one wall-size away in
/// that direction holds a wall. Asked live, so it follows walls being moved, built or removed.
/// </summary>
public class WallLogic
{
    private readonly Wall _wall;

    public WallLogic(Wall wall)
    {
        _wall = wall;
    }

    public bool isTopExtended() { return hasWallAt(Point.Top() * _wall.getHeight()); }
    public bool isBottomExtended() { return hasWallAt(Point.Bottom() * _wall.getHeight()); }
    public bool isRightExtended() { return hasWallAt(Point.Right() * _wall.getWidth()); }
    public bool isLeftExtended() { return hasWallAt(Point.Left() * _wall.getWidth()); }

    private bool hasWallAt(Point offset)
    {
        Building other = Singleton<BattleMap>.Instance.getBuildingAtCell(_wall.getCenterCell() + offset);
        return other is Wall && other != _wall && !other.isDestroyed();
    }
}
