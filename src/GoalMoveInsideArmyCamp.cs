/*
 * Keeps a unit busy inside the area of its associated building. Each activation randomly picks one
 * subgoal: stand idle for a random wait, or walk to a random empty cell in that area. process
 * advances the subgoal, completes a walk once the unit is near its target, marks the goal failed
 * if that target cell stops being free, and then calls reactivateIfFailed.
 */
using UnityEngine;

public class GoalMoveInsideArmyCamp : GoalComposite
{
    Point cell = new Point();
    Point oldCell = new Point();
    bool waiting;
    EntityLocalArea armycampLocalArea;
    public GoalMoveInsideArmyCamp(Unit pUnit) : base(pUnit, GoalType.goal_move_inside_army_camp)
    {
        Building buildingAssociated = pUnit.getBuildingAssociated();
        // The area is built once here, so every walk picks its target within the same bounds.
        armycampLocalArea = EntityLocalArea.create(buildingAssociated);
    }

    public override void terminate()
    {
    }

    public override void activate()
    {
        bool doStatic = true;
        this.status = Goal.GoalResults.active;
        removeAllSubgoals();
        // Because doStatic is true, waiting equals the random bool.
        waiting = Utils.randBool() == doStatic;
        if (waiting)
        {
            owner.becomeStatic(true);
            owner.getAnimSys().setAnim("idle", 0);
            // Unity's integer Random.Range excludes its maximum, so the wait value is 2 to 5.
            addSubgoal(PoolSystem.GoalWaitPool.newObject().init(owner, Random.Range(2, 6)));
        }
        else
        {
            owner.becomeStatic(false);
            owner.getAnimSys().setAnim("walk", 0);
            cell = TileUtils.getRandEmptyCell(owner.battleMap.map.navGrid, armycampLocalArea.lowerLeft, armycampLocalArea.topRight);
            addSubgoal(new GoalMoveToCell(owner, cell));
        }
    }

    public override Goal.GoalResults process()
    {
        activateIfInactive();
        this.status = processSubgoals();
        
        // A walk completes closer than 4 cells to its cell (squared distance below 16; e.g. 3 cells
        // off gives 9); a wait ends with its wait goal.
        if(!waiting && owner.cell.distSq(cell) < 16)
        {
            this.status = Goal.GoalResults.completed;
        }
        // The free-cell check runs only on the first process call and after the unit enters a new
        // cell; oldCell holds the last cell seen.
        if (oldCell != owner.cell)
        {
            oldCell.set(owner.cell.x, owner.cell.y);
            if (!owner.battleMap.map.navGrid.isValue(cell.x, cell.y, GridFlags.Free))
            {
                status = Goal.GoalResults.failed;
            }
        }
        reactivateIfFailed();
        return this.status;
    }

    public override bool handleMessage(Telegram msg)
    {
        bool hasHandledMessage = forwardMessageToFrontMostSubgoal(msg);
       
        return hasHandledMessage;
    }

    public override void render()
    {
        base.render();
    }
}
