/*
 * Holds the search state that a sliced path finder consults for one unit, and picks a result
 * whenever a typed cell (TID) or a range cell is met on the hierarchical grid. prepareProcess
 * binds the unit and resets the results, and the process methods then use that unit. Each hit
 * returns one of three results: tid_found after setting the path finder's end point, tid_continue,
 * or tid_do_nothing. The hierarchical grid array is shared with the path finder, and its nodes are
 * written in place.
 */
using System.Collections.Generic;
using UnityEngine;

public class TIDProcess
{
    public BattleMap world;

    public Algorithms.PathFinderNodeFast[] hrchyCalcGrid;

    public Unit unit;

    public Algorithms.PathFinderFastSliced pathFinder;

    /// <summary>
    /// Buildings whose term policy failed during this search; isBReachable skips them when they are
    /// met again.
    /// </summary>
    public IList<Building> unreachableB;
    /// <summary>
    /// Kept equal to unreachableB's count by the paired adds in processGeneralBuildingSearch, and
    /// used as isBReachable's loop bound.
    /// </summary>
    public short unreachableBCount;
    /// <summary>
    /// Set by the first building that fails the term policy, so only that building becomes
    /// memorizedEndPoint.
    /// </summary>
    public bool firstBuildingFoundWithNoEmptyNeighbours = false;
    public Point memorizedEndPoint;
    public Building buildingFound;
    public IList<Building> wallsFound;
    /// <summary>
    /// True when the end point came from a range cell rather than from a building cell.
    /// </summary>
    public bool foundRangeTID;

    public TIDProcess(BattleMap world, Algorithms.PathFinderFastSliced pathFinder, Algorithms.PathFinderNodeFast[] hrchyCalcGrid)
    {
        this.world = world;
        this.hrchyCalcGrid = hrchyCalcGrid;
        this.pathFinder = pathFinder;
        this.unreachableB = new List<Building>();
    }

    public void prepareProcess(Unit unit)
    {
        this.unit = unit;
        this.unreachableB.Clear();
        this.unreachableBCount = 0;
        this.firstBuildingFoundWithNoEmptyNeighbours = false;
        this.buildingFound = null;
        this.foundRangeTID = false;
        this.wallsFound = null;
    }


    /// <summary>
    /// Blocked cells return tid_continue before any match is tried. When looking for walls, a
    /// matching wall goes through the building search, so the wall itself is the target. For any
    /// other wanted type, a found wall goes through the wall search whether or not the types match.
    /// </summary>
    public TidProcessResults processTID(TID TIDLookFor, TID TIDFound, int mLocation, ushort mLocationX, ushort mLocationY, bool isDefender)
    {
        if (TIDFound == TID.TID_BLOCKED)
        {
            return TidProcessResults.tid_continue;
        }
        if (TIDLookFor.isTid(TIDFound))
        {
            if (TIDLookFor == TID.TID_BUILDING_WALL)
            {
                return processGeneralBuildingSearch(TIDFound, mLocationY, mLocationX, mLocation);
            }
            switch (TIDFound)
            {
                case TID.TID_BUILDING_WALL:
                    return processGeneralWallSearch(mLocationY, mLocationX, hrchyCalcGrid[mLocation]);
                default:
                    return processGeneralBuildingSearch(TIDFound, mLocationY, mLocationX, mLocation);
            }
        }
        else
        {
            if (TIDFound == TID.TID_BUILDING_WALL)
            {
                return processGeneralWallSearch(mLocationY, mLocationX, hrchyCalcGrid[mLocation]);
            }
        }
        return TidProcessResults.tid_do_nothing;
    }

    /// <summary>
    /// Range hits are considered only when the unit's path planner has takeAccountRange set.
    /// </summary>
    public TidProcessResults processRangeTID(TID TIDLookFor, int rangeCodeFound, int mLocation, ushort mLocationX, ushort mLocationY, bool isDefender)
    {
        if (unit.getPathPlanner().takeAccountRange)
        {
            return processRangeTidFoundAt(TIDLookFor, rangeCodeFound, mLocationY, mLocationX, mLocation);
        }
        return TidProcessResults.tid_do_nothing;
    }

    private TidProcessResults processGeneralWallSearch(int locationY, int locationX, Algorithms.PathFinderNodeFast node)
    {
        // Outside attack or replay mode this returns tid_do_nothing, so walls do not affect the
        // search.
        if (pathFinder.isAttackOrReplay)
        {
            var wallPos = new Point(locationX, locationY);
            var wall = world.map.hrchCellToBuilding[wallPos];
            // Undetectable walls are ignored unless Building.onlyRemainUndetectablesButWalls
            // reports true.
            if (!wall.isDetectable() && !Building.onlyRemainUndetectablesButWalls())
            {
                return TidProcessResults.tid_do_nothing;
            }
            //wall = attack position conversion
            var attackPointInHrch = new Point((int)node.PX, (int)node.PY);
            // Converts the node's PX/PY from hierarchical-grid space to battle-grid space and
            // shifts the result by one cell on each axis, then asks which side of the wall that
            // position lies on.
            var attackPointInGrid = attackPointInHrch.gridSpaceToGridSpace(Constants.BATTLE_MAP_HRCHY_GRID_SPACE, Constants.BATTLE_MAP_GRID_SPACE);
            attackPointInGrid += new Point(1, 1);
            var side = attackPointInGrid.getWallSideDependingOfPos(wall);
            // If the unit's term policy cannot be met on that side of the wall, the search is told
            // to continue.
            if (!unit.getPathPlanner().getUnitTermPolices().satisfiesBuilding(world.map.navGrid, wall, unit.cellsCollH, unit.cellsCollW,false, side))
            {
                return TidProcessResults.tid_continue;
            }
        }
        return TidProcessResults.tid_do_nothing;

    }

    /// <summary>
    /// An empty cell, a building already marked unreachable in this search, or an undetectable
    /// building (unless only undetectables remain) yields tid_do_nothing.
    /// </summary>
    private TidProcessResults processGeneralBuildingSearch(TID tid, ushort mlocationY, ushort mlocationX, int location, Side sides = Side.all_sides)
    {
        var locNode = new Point(mlocationX, mlocationY);
        Building building = null;
        world.map.hrchCellToBuilding.TryGetValue(locNode, out building);
        if (building != null)
        {
            if (!isBReachable(building))
            {
                return TidProcessResults.tid_do_nothing;
            }
            if (!building.isDetectable() && !Building.onlyRemainUndetectablesButWalls())
            {
                return TidProcessResults.tid_do_nothing;
            }
        }
        else
        {
            return TidProcessResults.tid_do_nothing;
        }
        // A rejected building is added to unreachableB and the search goes on. Only the first
        // rejected building closes its grid node, points PX/PY at its own cell, and is kept in
        // memorizedEndPoint and buildingFound.
        if (!unit.getPathPlanner().getUnitTermPolices().satisfiesBuilding(world.map.navGrid, building, unit.cellsCollH, unit.cellsCollW, false, sides))
        {
            if (!firstBuildingFoundWithNoEmptyNeighbours)
            {
                firstBuildingFoundWithNoEmptyNeighbours = true;
                hrchyCalcGrid[location].Status = Algorithms.PathFinderFastSliced.mCloseNodeValue;
                hrchyCalcGrid[location].PX = mlocationX;
                hrchyCalcGrid[location].PY = mlocationY;
                memorizedEndPoint = new Point(mlocationX, mlocationY);
                buildingFound = building;
            }
            unreachableB.Add(building);
            unreachableBCount++;
            return TidProcessResults.tid_do_nothing;
        }
        // A building that passes overwrites any earlier value in buildingFound, becomes the end
        // point, and closes its node.
        buildingFound = building;
        pathFinder.setEnd(mlocationX, mlocationY);
        hrchyCalcGrid[location].Status = Algorithms.PathFinderFastSliced.mCloseNodeValue;
        return TidProcessResults.tid_found;
    }

    private TidProcessResults processRangeTidFoundAt(TID TIDLookFor, int rangeCodeFound, int locationY, int locationX, int location)
    {
        TidProcessResults retRes = TidProcessResults.tid_do_nothing;
        // The range decoded from the code must be accepted by the term policy before any building
        // is chosen.
        int range = rangeCodeFound.getRangeOfRangeCode();
        if (unit.getPathPlanner().getUnitTermPolices().satisfiesRange(range))
        {
            Building bestBuilding = null;
            var rangeNodePos = new Point(locationX, locationY);
            // Where several buildings' ranges overlap, the nearest qualifying one by distSq from
            // the unit's cell to the building's centre wins. For example, distances of 25 and 5
            // pick the second; with a strict comparison, the earlier building keeps a tie.
            if (rangeCodeFound.isOverlapRangeCode())
            {
                int minDist = int.MaxValue;
                IList<Building> buildings = world.map.rangeHrchCellToBuildings[rangeNodePos];
                for (int i = 0; i < buildings.Count; i++)
                {
                    if (!buildings[i].isDisabled() && buildings[i].isDetectable() && !Building.onlyRemainUndetectablesButWalls() && TIDLookFor.isTid(buildings[i].buildingModel.TID))
                    {
                        int dist = unit.cell.distSq(buildings[i].getCenterCell());
                        if (dist < minDist)
                        {
                            bestBuilding = buildings[i];
                            minDist = dist;
                        }
                    }
                }
            }
            else
            {
                // A non-overlap range cell is read as a single building, taken from the first
                // slot.
                bestBuilding = world.map.rangeHrchCellToBuildings[rangeNodePos][0];
                if (!TIDLookFor.isTid(bestBuilding.buildingModel.TID))
                {
                    return TidProcessResults.tid_do_nothing;
                }
            }
            // Catches a null result from the overlap loop, and applies the disabled and
            // detectability checks that the single-building branch skipped.
            if (bestBuilding == null || bestBuilding.isDisabled() || !bestBuilding.isDetectable() && !Building.onlyRemainUndetectablesButWalls())
            {
                return TidProcessResults.tid_do_nothing;
            }
            // Unlike a building cell, a rejected range building is not recorded in unreachableB.
            if (!unit.getPathPlanner().getUnitTermPolices().satisfiesBuilding(world.map.navGrid, bestBuilding, unit.cellsCollH, unit.cellsCollW, false, Side.all_sides))
            {
                return TidProcessResults.tid_do_nothing;
            }
            // On success the building is recorded, the path ends at this range cell, the node is
            // closed and foundRangeTID is raised.
            buildingFound = bestBuilding;
            pathFinder.setEnd(locationX, locationY);
            hrchyCalcGrid[location].Status = Algorithms.PathFinderFastSliced.mCloseNodeValue;
            foundRangeTID = true;
            retRes = TidProcessResults.tid_found;
        }
        return retRes;
    }

    /// <summary>
    /// Matches by ID against the first unreachableBCount entries of unreachableB.
    /// </summary>
    private bool isBReachable(Building b)
    {
        for (int c = 0; c < unreachableBCount; c++)
        {
            if (b.getID() == unreachableB[c].getID())
            {
                return false;
            }
        }
        return true;
    }

}
