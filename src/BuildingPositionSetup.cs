using UnityEngine;

/// <summary>
/// Where a building picked in the shop first appears: right after the last wall placed, a wall goes
/// next to it; anything else goes to the free spot nearest the middle of the camera's view, searched
/// in growing square rings one tile (4 cells) apart.
/// </summary>
public class BuildingPositionSetup
{
    private const int STEP = 4;
    private Point _lastWall;

    public void lastWallConstructedAt(Point cell)
    {
        _lastWall = new Point(cell.x, cell.y);
    }

    public Point getAvaliableCell(ICommonModel model)
    {
        Point size = model.getTotalSize();
        BuildingManager manager = Singleton<BuildingManager>.Instance;
        if (model.getTID() == TID.TID_BUILDING_WALL && _lastWall != null)
        {
            Point[] sides = { Point.Right(), Point.Top(), Point.Left(), Point.Bottom() };
            foreach (Point side in sides)
            {
                Point next = _lastWall + new Point(side.x * size.x, side.y * size.y);
                if (manager.checkIfCanBuild(next, size))
                    return next;
            }
        }
        Vector2 view = Camera.main.transform.position;
        Point center = GridExtensions.worldSpaceToGridSpace(view, Constants.BATTLE_MAP_GRID_SPACE);
        center = new Point(center.x / STEP * STEP - size.x / 2 / STEP * STEP, center.y / STEP * STEP - size.y / 2 / STEP * STEP);
        int maxRing = Constants.BATTLE_MAP_GRID_SPACE.numRows / STEP;
        for (int ring = 0; ring <= maxRing; ++ring)
        {
            for (int dy = -ring; dy <= ring; ++dy)
            {
                for (int dx = -ring; dx <= ring; ++dx)
                {
                    if (Mathf.Abs(dx) != ring && Mathf.Abs(dy) != ring)
                        continue;
                    Point cell = new Point(center.x + dx * STEP, center.y + dy * STEP);
                    if (manager.checkIfCanBuild(cell, size))
                        return cell;
                }
            }
        }
        return center;
    }
}
