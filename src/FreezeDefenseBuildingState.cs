using UnityEngine;

/// <summary>
/// A defence building frozen by a spell for some seconds: it neither detects nor attacks, and its
/// sprite is tinted blue. Then it goes back to the state it was in before the freeze (a freeze
/// during a freeze still returns to the state before the first one).
/// </summary>
public class FreezeDefenseBuildingState : DefenseBuildingState
{
    private static readonly Color FROZEN_COLOR = new Color(0.5f, 0.7f, 1f, 1f);

    private float seconds;
    private DefenseBuildingState returnState;

    public FreezeDefenseBuildingState(float seconds)
    {
        this.seconds = seconds;
    }

    public override void enter(DefenseBuilding entity)
    {
        returnState = entity.FSM.getPreviousState();
        FreezeDefenseBuildingState frozenBefore = returnState as FreezeDefenseBuildingState;
        if (frozenBefore != null)
        {
            returnState = frozenBefore.returnState;
        }
        if (returnState == null)
        {
            returnState = DetectUnitsDefenseBuildingState.Instance;
        }
        setSpriteColor(entity, FROZEN_COLOR);
    }

    public override void execute(DefenseBuilding entity, float dt)
    {
        seconds -= dt;
        if (seconds <= 0)
        {
            entity.FSM.changeState(returnState);
        }
    }

    public override void exit(DefenseBuilding entity)
    {
        setSpriteColor(entity, Color.white);
    }

    public override bool onMessage(DefenseBuilding entity, Telegram msg)
    {
        return false;
    }

    private static void setSpriteColor(DefenseBuilding entity, Color color)
    {
        Transform sprite = entity.transform.Search("Sprite");
        SpriteRenderer sr = sprite != null ? sprite.GetComponent<SpriteRenderer>() : null;
        if (sr != null)
        {
            sr.color = color;
        }
    }
}
