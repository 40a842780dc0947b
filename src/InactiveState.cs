/// <summary>
/// A defence building that does nothing: outside battles, after the battle ends, or (for buildings
/// that damage on destruction) until it is destroyed. One shared instance serves every building.
/// </summary>
public class InactiveState : DefenseBuildingState
{
    private static readonly InactiveState instance = new InactiveState();
    public static InactiveState Instance { get { return instance; } }

    private InactiveState() { }

    public override void enter(DefenseBuilding entity) { }

    public override void execute(DefenseBuilding entity, float dt) { }

    public override void exit(DefenseBuilding entity) { }

    public override bool onMessage(DefenseBuilding entity, Telegram msg)
    {
        return false;
    }
}
