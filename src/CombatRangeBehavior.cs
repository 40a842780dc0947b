/// <summary>
/// How far an entity sees and reaches. Distances are in battle cells between footprints: a unit's cell
/// and size, a building's blocking footprint. Seeing (detection) is an ellipse around the footprint
/// (TileUtils.insideRangeEllipse); what is near enough to attack depends on the kind of fighter.
/// </summary>
public abstract class CombatRangeBehavior
{
    protected readonly BattleMap world;
    protected readonly string name;
    protected readonly int aggroRange;
    protected readonly int attackRange;

    protected CombatRangeBehavior(BattleMap world, string name, int aggroRange, int attackRange)
    {
        this.world = world;
        this.name = name;
        this.aggroRange = aggroRange;
        this.attackRange = attackRange;
    }

    public int getAttackRange()
    {
        return attackRange;
    }

    /// <summary>True when the other footprint is within range of this one.</summary>
    public bool isTargetDetectable(Point cell, int width, int height, Point otherCell, int otherWidth, int otherHeight, int range)
    {
        return TileUtils.insideRangeEllipse(cell, width, height, otherCell, otherWidth, otherHeight, range, Comparation.lessOrEqual);
    }

    /// <summary>True when a fighter with the footprint at cell can attack the other footprint.</summary>
    public abstract bool isTargetAttackable(Point cell, int width, int height, Point otherCell, int otherWidth, int otherHeight);

    public bool isTargetAttackable(BattleMapGameEntity owner, BattleMapGameEntity target)
    {
        return isTargetAttackable(footprintCell(owner), owner.cellsCollW, owner.cellsCollH,
            footprintCell(target), target.cellsCollW, target.cellsCollH);
    }

    /// <summary>Lower-left cell of what an entity takes on the map: a building's blocking footprint, else its cell.</summary>
    public static Point footprintCell(BattleMapGameEntity entity)
    {
        Building building = entity as Building;
        return building != null ? building.getBlockingPivotCell() : entity.cell;
    }

    /// <summary>The number of cells between two footprints along the farther axis (0 when they touch).</summary>
    protected static int gap(Point cell, int width, int height, Point otherCell, int otherWidth, int otherHeight)
    {
        int gapX = System.Math.Max(0, System.Math.Max(otherCell.x - (cell.x + width), cell.x - (otherCell.x + otherWidth)));
        int gapY = System.Math.Max(0, System.Math.Max(otherCell.y - (cell.y + height), cell.y - (otherCell.y + otherHeight)));
        return System.Math.Max(gapX, gapY);
    }
}
