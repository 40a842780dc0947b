/// <summary>
/// Attacks each tick while the target system reports a target present, and does nothing otherwise.
/// No code in this state switches state, and it skips the attackability check that the
/// defense-building attack state makes.
/// </summary>
public class AttackUnitPumpTowerState : DefenseBuildingState
{
    public AttackUnitPumpTowerState() { }
    private static AttackUnitPumpTowerState instance = new AttackUnitPumpTowerState();
    public static DefenseBuildingState Instance { get { return instance; } }
    public override void enter(DefenseBuilding entity)
    {

    }

    public override void execute(DefenseBuilding entity, float dt)
    {
        bool isPresent = false;

        isPresent = entity.getTargetSys().isTargetPresent();

        if (isPresent)
        {
            entity.attackUnit();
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
