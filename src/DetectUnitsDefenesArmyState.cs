
/// <summary>
/// Each tick, detects and targets units. When a target appears, it treats the building as a
/// HouseBuilding, tells that building's units to attack the target, and clears the target. The cast
/// means this state only works for HouseBuilding entities.
/// </summary>
public class DetectUnitsDefenesArmyState : DefenseBuildingState
{
    private DetectUnitsDefenesArmyState() { }
    static DetectUnitsDefenesArmyState instance = new DetectUnitsDefenesArmyState();
    public static DefenseBuildingState Instance { get { return instance; } }
    public override void enter(DefenseBuilding entity)
    {

    }

    public override void execute(DefenseBuilding entity, float dt)
    {
        entity.detectUnits();
        entity.targetUnits();
        if (entity.getTargetSys().isTargetPresent())
        {
            ((HouseBuilding)entity).notifyUnitsToAttackTarget(entity.getTargetSys().getTarget());
            // Clearing the target leaves the building without one, so the next tick searches again
            // and can notify again.
            entity.getTargetSys().clearTarget();
        }
    }

    public override void exit(DefenseBuilding entity)
    {

    }

    public override bool onMessage(DefenseBuilding agent, Telegram msg)
    {

        return false;
    }

}
