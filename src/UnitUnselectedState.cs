/// <summary>
/// Stateless singleton state whose enter, execute and exit do nothing and whose onMessage handles
/// no message; the private constructor makes Instance the only way to obtain it.
/// </summary>
public class UnitUnselectedState : State
{

    private UnitUnselectedState()
    {

    }

    private static UnitUnselectedState instance = new UnitUnselectedState();
    public static State Instance
    {
        get
        {
            return instance;
        }
    }

    public override void enter(BaseGameEntity entity)
    {

    }

    public override void execute(BaseGameEntity entity, float dt)
    {

    }

    public override void exit(BaseGameEntity entity)
    {
       
    }

    public override bool onMessage(BaseGameEntity agent, Telegram msg)
    {
        return false;
    }
}
