using System.Collections.Generic;

/// <summary>
/// The attacker's units of one type and level. Its units are already on the map, not yet spawned
/// (PrepareForBattle made them); each spawn places the next one.
/// </summary>
public class UnitItem : AttackItem
{
    private readonly IList<int> unitIds;

    public UnitItem(TID unitTID, int level, IList<int> unitIds)
        : base(TID.TID_ATTACK_ITEM_UNIT, unitTID, level, unitIds.Count)
    {
        this.unitIds = unitIds;
    }

    /// <summary>The ID of the unit the next spawn places.</summary>
    public int getNextId()
    {
        return unitIds[getSpawnCount()];
    }
}
