/*
 * Perception and reachability memory for one unit. updateVision rebuilds the view list from
 * opponents in aggro range, teammates in friend aggro range and corpses in corpse aggro range,
 * each filtered by status. Two lists record units and buildings found unreachable:
 * setEntityUnReachable adds to them, checkRemoveFromUnreachables and clearUnitsReachables remove
 * from them, and the isAny methods compare their sizes with candidate counts. A wall memory keeps
 * a stack of walls between the unit and a target, popped one at a time through
 * tryGetEntityBeforeWall until the original target returns.
 */
using System.Collections.Generic;

public class UnitSensorMemory : SensorMemory
{

    private IList<BattleMapGameEntity> unReachableBuildings;

    private IList<BattleMapGameEntity> unReachableUnits;

    /// <summary>
    /// Starts false, so isAnyBuildingReachable reports false until setBuildingsReachablesNow(true)
    /// is called.
    /// </summary>
    private bool buildingsReachablesNow;

    public Unit owner;

    TargetedWallMemory targetedWallMemory;

    public UnitSensorMemory(Unit owner, CombatRangeBehavior convatRangeBehavior)
        : base(convatRangeBehavior)
    {
        unReachableBuildings = new List<BattleMapGameEntity>();
        unReachableUnits = new List<BattleMapGameEntity>(7);
        this.owner = owner;
        targetedWallMemory = new TargetedWallMemory();
    }

    /// <summary>
    /// Stored as a struct field, whose members setTargetedWallMemory writes directly; the caller's
    /// list is held by reference, not copied.
    /// </summary>
    public struct TargetedWallMemory
    {
        public IList<Building> wallsToDestroy;
        public Building wasTargeting;
        /// <summary>
        /// The wall being targeted is the last element of wallsToDestroy, and a null or empty list
        /// gives null.
        /// </summary>
        public Building getCurWall()
        {
            if (wallsToDestroy != null && wallsToDestroy.Count > 0)
            {
                return wallsToDestroy[wallsToDestroy.Count - 1];
            }
            return null;
        }
        /// <summary>
        /// Pops the last wall and returns the new last one, or wasTargeting once none remain. For
        /// example, [w1, w2, w3] loses w3 and returns w2, while [w1] loses w1 and returns
        /// wasTargeting.
        /// </summary>
        public Building getNextTarget()
        {
            Building ret = null;
            int count = wallsToDestroy.Count;
            if (count > 0)
            {
                count--;
                wallsToDestroy.RemoveAt(count);
                if (count > 0)
                {
                    ret = wallsToDestroy[count - 1];
                }
                else
                {
                    ret = wasTargeting;
                }
            }
            else
            {
                ret = wasTargeting;
            }
            return ret;
        }        
    }

    public override void updateVision()
    {
        // Building-only attackers skip the update while their team is attacking, and then the view
        // list keeps what the previous update left.
        bool isAttackerBT = owner.unitModel.AttackerOnlyTargetBuilding && owner.getTeamAction() == TeamAction.attack;
        if (isAttackerBT)
        {
            return;
        }

        entitiesOnFieldOfView.Clear();
        if (owner.unitModel.GroundTargets)
        {

            IList<Unit> units = owner.getTeam().getOpponent().getUnits();
            for (int i = 0; i < units.Count; i++)
            {
                if (!units[i].isSpawning() && !units[i].isReviving() && !units[i].isGettingPossessed() && !units[i].isDead() && !units[i].isDisabled())
                {
                    if (owner.unitModel.ImMineController && units[i].unitModel.SkippedByMineController)
                    {
                        continue;
                    }
                    bool detected = convatRangeBehavior.isTargetDetectable(owner.cell, owner.cellsCollW, owner.cellsCollH, units[i].cell, units[i].cellsCollW, units[i].cellsCollH, owner.unitModel.AggroRange);
                    if (detected)
                    {
                        entitiesOnFieldOfView.Add(units[i]);
                    }
                }
            }

            // Teammates within FriendAggroRange go into the same list as opponents, leaving out
            // healing units and the owner itself.
            if (owner.unitModel.FriendAggroRange > 0)
            {
                units = owner.getTeam().getUnits();
                for (int i = 0; i < units.Count; i++)
                {
                    if (!units[i].isHealing() && !units[i].isSpawning() && !units[i].isReviving() && !units[i].isDead() && !units[i].isDisabled() && units[i].getID() != owner.getID())
                    {
                        bool detected = convatRangeBehavior.isTargetDetectable(owner.cell, owner.cellsCollW, owner.cellsCollH, units[i].cell, units[i].cellsCollW, units[i].cellsCollH, owner.unitModel.FriendAggroRange);
                        if (detected)
                        {
                            entitiesOnFieldOfView.Add(units[i]);
                        }
                    }
                }
            }
        }
        // Corpses are checked even when GroundTargets is off, and only those whose isAlive reports
        // true are counted.
        if (owner.unitModel.DeadTargets)
        {
            IList<DeadCharacter> deads = owner.battleMap.getDeadCharacters();
            for (int i = 0; i < deads.Count; i++)
            {
                if (deads[i].isAlive())
                {
                    bool detected = convatRangeBehavior.isTargetDetectable(owner.cell, owner.cellsCollW, owner.cellsCollH, deads[i].cell, deads[i].cellsCollW, deads[i].cellsCollH, owner.unitModel.CorpseAggroRange);
                    if (detected)
                    {
                        entitiesOnFieldOfView.Add(deads[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true when one entry was removed. For a teammate that holds a target, that target
    /// leaves the unreachable units; for an opponent unit, the unit itself leaves. For a building,
    /// only one not on the owner's team is removed.
    /// </summary>
    public bool checkRemoveFromUnreachables(BattleMapGameEntity entity)
    {
        if (entity.getCommonModel().getTID().isUnitTid() && unReachableUnits.Count > 0)
        {
            Unit u = (Unit)entity;
            if (u.getTeam() == owner.getTeam())
            {
                if (u.getTargetSys().isTargetPresent())
                {
                    var opponentTarget = u.getTargetSys().getTarget();
                    for (int i = 0; i < unReachableUnits.Count; i++)
                    {
                        if (unReachableUnits[i] == opponentTarget)
                        {
                            unReachableUnits.RemoveAt(i);
                            return true;
                        }
                    }
                }
            }
            else if (unReachableUnits.Remove(u))
            {
                return true;
            }
        }
        else if (entity is Building && unReachableBuildings.Count > 0)
        {
            Building toRemove = (Building)entity;
            if (toRemove.getTeam() != owner.getTeam() && unReachableBuildings.Remove(toRemove))
            {
                return true;
            }
        }
        return false;
    }

    public void clearUnitsReachables()
    {
        unReachableUnits.Clear();
    }

    /// <summary>
    /// Null is ignored. Duplicates are not checked, so marking the same entity twice stores it
    /// twice and counts it twice in the isAny comparisons.
    /// </summary>
    public void setEntityUnReachable(BattleMapGameEntity entity)
    {
        if (entity != null)
        {
            if (entity.getCommonModel().getTID().isUnitTid())
            {
                unReachableUnits.Add(entity);
            }
            else
            {
                unReachableBuildings.Add(entity);
            }
        }

    }

    /// <summary>
    /// The unit or building list is chosen by the entity's TID, and membership uses the list's
    /// Contains.
    /// </summary>
    public bool isEntityReachable(BattleMapGameEntity entity)
    {
        if (entity.getCommonModel().getTID().isUnitTid())
        {
            return !unReachableUnits.Contains(entity);
        }
        return !unReachableBuildings.Contains(entity);
    }

    public override bool isEntityAttacable(BattleMapGameEntity entity)
    {
        if (entity == null)
        {
            return false;
        }
        return convatRangeBehavior.isTargetAttackable(owner, entity);
    }

    public bool isAnyUnitReachable()
    {
        // Compares sizes only; for example, 4 opponent units against 3 unreachable entries gives
        // true.
        return unReachableUnits.Count < owner.getTeam().getOpponent().getNumUnits();
    }

    public bool isAnyUnitInMyFildOfViewReachable()
    {
        // The view list also holds teammates and corpses, so this compares against everything in
        // view.
        return unReachableUnits.Count < entitiesOnFieldOfView.Count;
    }

    public bool isAnyBuildingReachable()
    {
        // Needs both fewer unreachable buildings than the map's defender building count and the
        // buildingsReachablesNow flag.
        return (unReachableBuildings.Count < owner.battleMap.getNumBuildingsDefenders() && buildingsReachablesNow);
    }

    public IList<BattleMapGameEntity> getUnreachableBuildings()
    {
        return unReachableBuildings;
    }

    public void setBuildingsReachablesNow(bool buildingsReachablesNow)
    {
        this.buildingsReachablesNow = buildingsReachablesNow;
    }

    public void setTargetedWallMemory(IList<Building> wallToReachTarget, Building targetAfterWalls)
    {
        targetedWallMemory.wallsToDestroy = wallToReachTarget;
        targetedWallMemory.wasTargeting = targetAfterWalls;
    }

    /// <summary>
    /// If the given wall matches the top of the wall stack by ID, the stack is popped and entity
    /// receives the next wall or the original target. Otherwise entity is untouched and the method
    /// returns false.
    /// </summary>
    public bool tryGetEntityBeforeWall(Building wall, ref Building entity)
    {
        var curWall = targetedWallMemory.getCurWall();
        if (curWall != null && curWall.getID() == wall.getID())
        {
            entity = targetedWallMemory.getNextTarget();
            return true;
        }
        return false;
    }

    public void clearTargetedWallMemory()
    {
    }

}
