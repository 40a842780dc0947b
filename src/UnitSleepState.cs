/*
 * Timed state that keeps a unit asleep. enter saves the unit's status, sets sleep, drops its
 * target, makes it static and tints it translucent blue. execute counts the seconds down and
 * switches to UnitNormalState at zero or below. exit restores the saved status, movement and white
 * colour.
 */
using UnityEngine;

public class UnitSleepState : UnitState
{
	float seconds;
    BattleMapGameEntity.Status prevState;

    Color color;

    public UnitSleepState(float seconds)
    {
        this.seconds = seconds;
    }

    public override void enter(Unit entity)
    {
        prevState = entity.state;

        entity.setSleep();
        entity.getTargetSys().clearTarget();
        entity.becomeStatic(true);

        entity.getAnimSys().setColor(new Color(0, 0, 1, 0.5f));
        color = Color.white;
    }

    public override void execute(Unit entity, float dt)
    {
       
        seconds -= dt;
        if (seconds <= 0)
        {
            entity.FSM.changeState( UnitNormalState.Instance );
        }
    }

    public override void exit(Unit entity)
    {
        entity.state = prevState;

        entity.becomeStatic(false);
        entity.getAnimSys().setColor(color);
    }

    /// <summary>
    /// Replaces the status that exit writes back to the unit.
    /// </summary>
    public void setNewPrevState(BattleMapGameEntity.Status state)
    {
        prevState = state;
    }

    /// <summary>
    /// Returns false for every message, leaving each one unhandled by this state.
    /// </summary>
    public override bool onMessage(Unit agent, Telegram msg)
    {
        return false;

    }
}
