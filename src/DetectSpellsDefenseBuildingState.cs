/// <summary>
/// Does nothing on its per-tick update and reacts only to the Msg_SpellSpawn telegram. On that
/// telegram it runs detection and targeting at once and attacks if a target turned up. Every other
/// message is declined.
/// </summary>
public class DetectSpellsDefenseBuildingState : DefenseBuildingState
{
    private DetectSpellsDefenseBuildingState() { }
    private static DefenseBuildingState instance = new DetectSpellsDefenseBuildingState();
    public static DefenseBuildingState Instance { get { return instance; } }
    public override void enter(DefenseBuilding entity)
    {

    }

    public override void execute(DefenseBuilding entity, float dt)
    {

    }

    public override void exit(DefenseBuilding entity)
    {

    }

    public override bool onMessage(DefenseBuilding agent, Telegram msg)
    {
        switch (msg.msg)
        {
            case MessageType.Msg_SpellSpawn:
                agent.detectUnits();
                agent.targetUnits();
                if (agent.getTargetSys().isTargetPresent())
                {
                    agent.attackUnit();
                }
                // The spawn message is reported as handled even when no target was found, so the
                // global state never sees it.
                return true;

        }
        return false;
    }

}
