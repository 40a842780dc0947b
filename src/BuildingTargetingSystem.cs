using System.Collections.Generic;

/// <summary>
/// Targeting of a defence building: it keeps its target while it can still be attacked, else takes
/// the nearest attackable entity its sensor memory sees. A building never targets buildings.
/// </summary>
public class BuildingTargetingSystem : TargetingSystem
{
    private DefenseBuilding owner;

    public BuildingTargetingSystem(DefenseBuilding owner)
    {
        this.owner = owner;
    }

    public override void update()
    {
        if (!active || isTargetAttackable())
        {
            return;
        }
        target = null;
        SensorMemory sensorMem = owner.getSensorMem();
        IList<BattleMapGameEntity> seen = sensorMem.getUnitsInFieldOfView();
        Point center = owner.getCenterCell();
        int bestDist = int.MaxValue;
        for (int i = 0; i < seen.Count; i++)
        {
            BattleMapGameEntity e = seen[i];
            if (!sensorMem.isEntityAttacable(e))
            {
                continue;
            }
            int dist = center.distSq(e.getCenterCell());
            if (dist < bestDist)
            {
                bestDist = dist;
                setTarget(e);
            }
        }
    }

    public override bool isTargetAttackable()
    {
        return target != null && owner.getSensorMem().isEntityAttacable(target);
    }

    public void setTarget(BattleMapGameEntity target)
    {
        setTarget(target, false);
    }
}
