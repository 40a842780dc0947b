using System.Collections.Generic;

/// <summary>
/// The clan support squad that goes with the attack: spawned once, as a clan flag that puts all its
/// units (already made by PrepareForBattle) on the map at once.
/// </summary>
public class SquadItem : AttackItem
{
    private readonly UnitProfiles army;
    private readonly IList<int> unitIds;

    public SquadItem(UnitProfiles army, IList<int> unitIds)
        : base(TID.TID_ATTACK_ITEM_SQUAD, TID.TID_ATTACK_ITEM_SQUAD, 1, 1)
    {
        this.army = army;
        this.unitIds = unitIds;
    }

    public UnitProfiles getArmy() { return army; }

    public IList<int> getUnitIds() { return unitIds; }
}
