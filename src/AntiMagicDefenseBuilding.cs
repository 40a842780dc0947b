/// <summary>
/// A defence tower that also blocks spells: while it stands, no spell can be cast on a cell within
/// its attack range (in battle-map cells) of its centre.
/// </summary>
public class AntiMagicDefenseBuilding : DefenseBuilding
{
    public bool canSpawnSpellAt(Point cell)
    {
        if (isDestroyed())
            return true;
        int range = buildingModel.AttackRange;
        return centerCell.distSq(cell) > range * range;
    }
}
