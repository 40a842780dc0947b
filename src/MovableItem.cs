using UnityEngine;

/// <summary>
/// One move on the world map as it is shown: the item travels from the origin cell to the
/// destination cell over the move's duration (the time left to its completion time decides where it
/// is), with its MovableItemLine drawn along the road, and moves of the same road side by side
/// (BigMapPositionGroup). On arrival it tells OnBigMapMoveArrivedAtDest; a move that waits and then
/// returns (an attack or a scout) waits at the destination, and the main player's own goes home by
/// itself WAIT_AT_DEST_SEC later; any other move ends (MoveController.moveArrived) before the listeners
/// hear of it (e.g. a moved village is on its new cell when Teleport checks its sector).
/// </summary>
public class MovableItem : MonoBehaviour
{
    public const int WAIT_AT_DEST_SEC = 120;

    public delegate void BigMapMoveArrived(MovableItem move);
    public event BigMapMoveArrived OnBigMapMoveArrivedAtDest;

    public BigMapMoveInfo moveInfo;
    public Transform myTransform;

    private MoveController controller;
    private MovableItemLine line;
    private bool selected;
    private bool arrived;

    public void init(MoveController controller, BigMapMoveInfo info, MovableItemLine line)
    {
        this.controller = controller;
        this.line = line;
        moveInfo = info;
        myTransform = transform;
        line.init(this);
        place();
    }

    public BigMapMoveInfo getMoveInfo()
    {
        return moveInfo;
    }

    public MovableItemLine getMovableItemLine()
    {
        return line;
    }

    /// <summary>The world position of the destination cell.</summary>
    public Vector2 getEndPos()
    {
        return GridExtensions.gridSpaceToWorldSpace(moveInfo.dest, Constants.BIG_MAP_GRID_SPACE);
    }

    public bool isSelected()
    {
        return selected;
    }

    public void setSelected(bool selected)
    {
        this.selected = selected;
    }

    /// <summary>Runs the move dt seconds on (the completion time decides; dt only scrolls the line).</summary>
    public void update(float dt)
    {
        if (moveInfo.moveState == BigMapMoveInfo.MoveState.ToBeDestroyed)
            return;
        MoveController.setElapsed(moveInfo);
        if (moveInfo.isMoving())
        {
            arrived = false;
            moveInfo.moveState = moveInfo.comingBack ? BigMapMoveInfo.MoveState.GoToOrigin : BigMapMoveInfo.MoveState.GoToDest;
            place();
            line.update(dt);
            return;
        }
        if (!arrived)
        {
            arrived = true;
            place();
            bool ends = moveInfo.actionOnComplete != BigMapMoveInfo.Action.WaitThenReturn;
            if (ends)
                controller.moveArrived(this);
            else
                moveInfo.moveState = BigMapMoveInfo.MoveState.WaitAtDest;
            if (OnBigMapMoveArrivedAtDest != null)
                OnBigMapMoveArrivedAtDest(this);
            if (ends)
                return;
        }
        // Not while the main player fights the battle there (the battle's end sends the army home).
        if (moveInfo.moveState == BigMapMoveInfo.MoveState.WaitAtDest && moveInfo.isMainPlayer() && !Singleton<SceneManager>.Instance.isAttack()
            && SingletonEntity<GlobalTimePlanner>.Instance.isComplete(moveInfo.completeTime + WAIT_AT_DEST_SEC))
        {
            MovableItem back = null;
            Singleton<DataPersistent>.Instance.getMainPlayer().getUnitSys(moveInfo.moveTID)
                .sendUnitMoveToMyBase(ref back, BigMapMoveInfo.Action.SendInmediate, BigMapMoveInfo.Action.MoveWaitTimeFinished);
        }
    }

    /// <summary>The move info changed (MoveController.updateMoveAt): a new road is drawn again, and the item put where it is now.</summary>
    public void moveChanged(bool roadChanged)
    {
        MoveController.setElapsed(moveInfo);
        if (roadChanged)
            line.init(this);
        place();
    }

    /// <summary>Puts the item on its road at the part done, beside it by its place in its group.</summary>
    private void place()
    {
        Vector2 from = GridExtensions.gridSpaceToWorldSpace(moveInfo.origin, Constants.BIG_MAP_GRID_SPACE);
        Vector2 to = GridExtensions.gridSpaceToWorldSpace(moveInfo.dest, Constants.BIG_MAP_GRID_SPACE);
        float t = moveInfo.durationMove > 0 ? Mathf.Clamp01(moveInfo.elapsedMove / moveInfo.durationMove) : 1;
        Vector2 pos = from + (to - from) * t;
        if (moveInfo.posGroup != null)
            pos += moveInfo.posGroup.offsetOf(moveInfo);
        CSTransform.setPosition(myTransform, pos);
    }
}
