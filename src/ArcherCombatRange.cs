/// <summary>
/// A fighter that shoots: it attacks what lies in the ellipse of its attack range around its footprint
/// but not within its minimum range (0: none), e.g. a mortar that cannot hit what stands next to it.
/// </summary>
public class ArcherCombatRange : CombatRangeBehavior
{
    private readonly int minAttackRange;

    public ArcherCombatRange(BattleMap world, string name, int aggroRange, int attackRange, int minAttackRange)
        : base(world, name, aggroRange, attackRange)
    {
        this.minAttackRange = minAttackRange;
    }

    public override bool isTargetAttackable(Point cell, int width, int height, Point otherCell, int otherWidth, int otherHeight)
    {
        if (!isTargetDetectable(cell, width, height, otherCell, otherWidth, otherHeight, attackRange))
        {
            return false;
        }
        return minAttackRange <= 0 ||
            !TileUtils.insideRangeEllipse(cell, width, height, otherCell, otherWidth, otherHeight, minAttackRange, Comparation.less);
    }
}
