/// <summary>
/// A small hand-to-hand fighter: it attacks what lies fewer than its attack range cells away, counting
/// the cells between the two footprints (range 1: only touching).
/// </summary>
public class SmallMeleeCombatRange : CombatRangeBehavior
{
    public SmallMeleeCombatRange(BattleMap world, string name, int aggroRange, int attackRange)
        : base(world, name, aggroRange, attackRange)
    {
    }

    public override bool isTargetAttackable(Point cell, int width, int height, Point otherCell, int otherWidth, int otherHeight)
    {
        return gap(cell, width, height, otherCell, otherWidth, otherHeight) < System.Math.Max(1, attackRange);
    }
}
