/// <summary>
/// The state of a unit that is not under any spell: its update does the unit's own work, so the
/// state adds nothing. One shared instance serves every unit.
/// </summary>
public class UnitNormalState : UnitState
{
    private static readonly UnitNormalState instance = new UnitNormalState();
    public static UnitNormalState Instance { get { return instance; } }

    private UnitNormalState() { }

    public override void enter(Unit entity) { }

    public override void execute(Unit entity, float dt) { }

    public override void exit(Unit entity) { }

    public override bool onMessage(Unit entity, Telegram msg)
    {
        return false;
    }
}
