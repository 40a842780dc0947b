/// <summary>
/// The battle cells a building covers, from lowerLeft to topRight (both included), e.g. the ground of
/// an army camp that its units walk about on.
/// </summary>
public class EntityLocalArea
{
    public Point lowerLeft;
    public Point topRight;

    public EntityLocalArea(Point lowerLeft, Point topRight)
    {
        this.lowerLeft = lowerLeft;
        this.topRight = topRight;
    }

    /// <summary>The whole footprint of the building (its model's Width by Height from its cell).</summary>
    public static EntityLocalArea create(Building building)
    {
        Point cell = building.cell;
        return new EntityLocalArea(new Point(cell.x, cell.y),
            new Point(cell.x + building.buildingModel.Width - 1, cell.y + building.buildingModel.Height - 1));
    }

    public bool contains(Point cell)
    {
        return TileUtils.cellInCellGroupEqual(cell.x, cell.y, lowerLeft.x, lowerLeft.y, topRight.x - lowerLeft.x, topRight.y - lowerLeft.y);
    }
}
