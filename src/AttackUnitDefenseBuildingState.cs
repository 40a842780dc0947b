/// <summary>
/// Attacks the current target each tick while the target system reports it both present and
/// attackable. Once either check fails, it hands the building back to
/// DetectUnitsDefenseBuildingState. It is used through the static Instance, and enter and exit do
/// nothing.
/// </summary>
public class AttackUnitDefenseBuildingState : DefenseBuildingState
{
    private AttackUnitDefenseBuildingState() { }
    static AttackUnitDefenseBuildingState instance = new AttackUnitDefenseBuildingState();
    public static AttackUnitDefenseBuildingState Instance { get { return instance; } }
    public override void enter(DefenseBuilding entity)
    {

    }

    public override void execute(DefenseBuilding entity, float dt)
    {

        if (!entity.getTargetSys().isTargetPresent() || !entity.getTargetSys().isTargetAttackable())
        {
            entity.FSM.changeState(DetectUnitsDefenseBuildingState.Instance);
        }
        else
        {
            entity.attackUnit();
        }

    }

    public override void exit(DefenseBuilding entity)
    {
    }

    /// <summary>
    /// Returning false lets the state machine offer the telegram to its global state.
    /// </summary>
    public override bool onMessage(DefenseBuilding agent, Telegram msg)
    {
        return false;
    }

}
