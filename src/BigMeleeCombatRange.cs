/// <summary>
/// A big hand-to-hand fighter: it attacks what lies in the ellipse of its attack range around its
/// footprint, which grows with both footprints' sizes (TileUtils.insideRangeEllipse), or touches it.
/// </summary>
public class BigMeleeCombatRange : CombatRangeBehavior
{
    public BigMeleeCombatRange(BattleMap world, string name, int aggroRange, int attackRange)
        : base(world, name, aggroRange, attackRange)
    {
    }

    public override bool isTargetAttackable(Point cell, int width, int height, Point otherCell, int otherWidth, int otherHeight)
    {
        return gap(cell, width, height, otherCell, otherWidth, otherHeight) == 0 ||
            isTargetDetectable(cell, width, height, otherCell, otherWidth, otherHeight, attackRange);
    }
}
