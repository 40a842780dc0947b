/// <summary>
/// Detects and targets units each tick. As soon as a target exists, it moves the tower into
/// AttackUnitPumpTowerState and starts the "attack" animation.
/// </summary>
public class DetectUnitsPumpTowerState : DefenseBuildingState
{
    private DetectUnitsPumpTowerState() { }
    private static DetectUnitsPumpTowerState instance = new DetectUnitsPumpTowerState();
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
            entity.FSM.changeState(AttackUnitPumpTowerState.Instance);
            // The animation is set once, at the transition, because the pump tower attack state
            // never sets it in its own execute.
            entity.getBuildingAnimSys().setAnim("attack");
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
