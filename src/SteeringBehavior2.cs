using System.Collections.Generic;
using UnityEngine;
using GarnoVik.MemStream;
using GarnoVik.Replay;

/// <summary>
/// Moves a unit: moveTo heads it straight for a world position at its speed (battle cells a second)
/// and stops it there. As it goes it faces its way in its walk animation, its cell follows its
/// position, and the navigation grid marks the cells it covers as a walking unit. Steerings that
/// scheduleUpdate are moved by updateScheduled, once a battle frame; a sleeping unit stays where it is.
/// </summary>
public class SteeringBehavior2
{
    private static readonly List<SteeringBehavior2> scheduled = new List<SteeringBehavior2>();

    private Unit owner;
    private bool moveToOn;
    private bool arrived;
    private Vector2 target;

    public SteeringBehavior2(Unit owner)
    {
        this.owner = owner;
    }

    public void init(Unit owner)
    {
        this.owner = owner;
        moveToOn = false;
        arrived = false;
        target = Vector2.zero;
    }

    public void scheduleUpdate()
    {
        if (!scheduled.Contains(this))
        {
            scheduled.Add(this);
        }
    }

    public void finalize()
    {
        scheduled.Remove(this);
        moveToOff();
    }

    /// <summary>Moves every scheduled steering; called once a battle frame.</summary>
    public static void updateScheduled(float dt)
    {
        for (int i = scheduled.Count - 1; i >= 0; i--)
        {
            if (i < scheduled.Count)
            {
                scheduled[i].update(dt);
            }
        }
    }

    /// <summary>Forgets every scheduled steering (when the battle map is closed).</summary>
    public static void clearScheduled()
    {
        scheduled.Clear();
    }

    /// <summary>Heads for pos; isAtTarget turns true once there.</summary>
    public void moveTo(Vector2 pos)
    {
        target = pos;
        moveToOn = true;
        arrived = false;
        Utils.Orientation or = Unit.getOrientation(owner.getPos(), pos);
        if (owner.getPos() != pos)
        {
            owner.setAnimAndOr("walk", or);
        }
    }

    public void moveToOff()
    {
        moveToOn = false;
    }

    public bool isMoving()
    {
        return moveToOn;
    }

    public bool isAtTarget()
    {
        return arrived;
    }

    public Vector2 getTarget()
    {
        return target;
    }

    public void update(float dt)
    {
        if (!moveToOn || owner == null || owner.isSleeping())
        {
            return;
        }
        Vector2 pos = owner.getPos();
        Vector2 toTarget = target - pos;
        float step = owner.speed * Constants.BATTLE_MAP_GRID_SPACE.xStep.magnitude * dt;
        float dist = toTarget.magnitude;
        Vector2 newPos;
        if (dist <= step)
        {
            newPos = target;
            arrived = true;
            moveToOn = false;
        }
        else
        {
            newPos = pos + toTarget * (step / dist);
        }
        moveOwnerTo(newPos);
    }

    private void moveOwnerTo(Vector2 pos)
    {
        Point oldCell = new Point(owner.cell.x, owner.cell.y);
        owner.setPos(pos);
        owner.updateCellFromPos(Constants.BATTLE_MAP_GRID_SPACE);
        if (owner.cell != oldCell)
        {
            Grid navGrid = owner.battleMap.map.navGrid;
            GridExtensions.setValuesAtCells(navGrid, oldCell.x, oldCell.y, owner.cellsCollW, owner.cellsCollH, 0);
            GridExtensions.setValuesAtCells(navGrid, owner.cell.x, owner.cell.y, owner.cellsCollW, owner.cellsCollH, (int)TID.ANY_UNIT_DYNAMIC);
        }
    }

    public void SaveState(TMemoryStream memStream)
    {
        memStream.WriteInt(moveToOn ? 1 : 0);
        memStream.WriteFloat(target.x);
        memStream.WriteFloat(target.y);
    }

    public void AssertState(TMemoryStream memStream)
    {
        memStream.LogAssertValue(moveToOn ? 1 : 0, "SteeringBehavior2::moveToOn", MediaReplay.sb);
        memStream.LogAssertValue(target.x, "SteeringBehavior2::target.x", MediaReplay.sb);
        memStream.LogAssertValue(target.y, "SteeringBehavior2::target.y", MediaReplay.sb);
    }
}
