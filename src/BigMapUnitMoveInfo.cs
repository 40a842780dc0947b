/// <summary>
/// A move of units on the world map: an army, a scout, support troops or a moving base (the base
/// carries a donkey as its army). army is what was sent; armyDead the units lost in battle;
/// supportArmy the support troops that travel along (for a support move, the troops donated);
/// supportArmyDead whether those fell in battle.
/// </summary>
public class BigMapUnitMoveInfo : BigMapMoveInfo
{
    public UnitProfiles army;
    public UnitProfiles armyDead;
    public UnitProfiles supportArmy;
    public bool supportArmyDead;
}
