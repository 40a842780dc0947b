/// <summary>
/// Detects and targets units each tick, and switches to AttackUnitDefenseBuildingState as soon as a
/// target exists. That attack state hands control back here when the target is lost or
/// unattackable, forming a two-state loop.
/// </summary>
public class DetectUnitsDefenseBuildingState : DefenseBuildingState
{
    private DetectUnitsDefenseBuildingState() { }
    private static DetectUnitsDefenseBuildingState instance = new DetectUnitsDefenseBuildingState();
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
            entity.FSM.changeState(AttackUnitDefenseBuildingState.Instance);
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
