using System.Collections.Generic;
using UnityEngine;
using Algorithms;

/// <summary>
/// A unit's path planning. A request starts a search on the battle map's hierarchy grid (one cell a
/// block of 4 by 4 battle cells) that the PathManager runs a few cycles a frame; when it ends, the
/// owner gets Msg_PathReady or Msg_NoPathAvailable (a search for a building: Msg_DijkstraPathReady or
/// Msg_NoDijkstraPathAvailable) and takes the path with getPath. A path walks through the middle of
/// each hierarchy cell and ends on the cell asked for, or, for a building, on the nearest cell the
/// unit can attack it from. In attacks, attackers break through walls that are much in their way: the
/// path then ends at the first wall, and getWallsOnPath lists the walls crossed, nearest first.
/// </summary>
public class PathPlanner
{
    private enum SearchKind { none, toCell, toTID }

    private readonly Unit owner;
    private readonly IUnitSearchTerminationPolices unitTermPolices;
    /// <summary>Cells in reach of a building end a search for buildings (ranged units).</summary>
    public bool takeAccountRange;

    private PathFinderFastSliced pathFinder;
    private TIDProcess tidProcess;
    private SearchKind searchKind = SearchKind.none;
    private int startLocation;
    private Point destination;
    private Building buildingFound;
    private readonly List<Building> wallsOnPath = new List<Building>();
    private readonly List<Point> hrchyPath = new List<Point>();
    private Stack<PathEdge> path;

    public PathPlanner(Unit owner, IUnitSearchTerminationPolices unitTermPolices)
    {
        this.owner = owner;
        // A unit made without policies (no combat range) stands next to no building.
        this.unitTermPolices = unitTermPolices ?? new MeleeUnitSearchTerminationPolices(owner);
        takeAccountRange = unitTermPolices is RangeUnitSearchTerminationPolices;
    }

    public IUnitSearchTerminationPolices getUnitTermPolices()
    {
        return unitTermPolices;
    }

    /// <summary>Starts a search for a path to a battle cell. False when no search can start.</summary>
    public bool requestPathToCell(Point cell)
    {
        return startCellSearch(cell, true);
    }

    /// <summary>
    /// Starts a search for a path to where the unit can attack the target: for a building the nearest
    /// cell to attack it from (false when there is none), else a free place around the target (the
    /// TPS) or the target's cell. Walls are only broken through to reach buildings.
    /// </summary>
    public bool requestPathToEntity(BattleMapGameEntity target)
    {
        Building building = target as Building;
        if (building != null)
        {
            Point cell = attackCell(building, owner.cell);
            return cell != null && startCellSearch(cell, true);
        }
        Point point = owner.battleMap.getTPS().getFreePoint(owner, target);
        return startCellSearch(point ?? target.cell, false);
    }

    /// <summary>Starts a search for the nearest building matching tid (a TID or an ANY_* pattern) that the unit can attack.</summary>
    public bool requestPathToTID(TID tid)
    {
        if (!prepare(true))
        {
            return false;
        }
        Point start = toHrchy(owner.cell);
        pathFinder.startSearchTID(start.x, start.y, tid, isDefender());
        return register(SearchKind.toTID);
    }

    private bool startCellSearch(Point cell, bool breakWalls)
    {
        if (!prepare(breakWalls))
        {
            return false;
        }
        destination = new Point(cell.x, cell.y);
        Point start = toHrchy(owner.cell), end = toHrchy(cell);
        Grid grid = pathFinder.getGrid();
        end.set(Mathf.Clamp(end.x, 0, grid.numCols - 1), Mathf.Clamp(end.y, 0, grid.numRows - 1));
        pathFinder.startSearch(start.x, start.y, end.x, end.y, isDefender());
        return register(SearchKind.toCell);
    }

    private bool prepare(bool breakWalls)
    {
        cancel();
        PathManager manager = owner.battleMap.getPathManager();
        Grid grid = manager.getMap().hrchyNavGrid;
        if (grid == null)
        {
            return false;
        }
        if (pathFinder == null || pathFinder.getGrid() != grid)
        {
            if (pathFinder == null)
            {
                pathFinder = new PathFinderFastSliced(grid);
            }
            pathFinder.setGrid(grid);
            tidProcess = new TIDProcess(owner.battleMap, pathFinder, pathFinder.getCalcGrid());
            pathFinder.processTID = tidProcess.processTID;
            pathFinder.processRangeTID = tidProcess.processRangeTID;
        }
        pathFinder.isAttackOrReplay = manager.isAttackOrReplay();
        pathFinder.useBattleMapLimits = manager.isUsingBattleMapLimits();
        pathFinder.wallsPassable = breakWalls && pathFinder.isAttackOrReplay && owner.getTeamAction() == TeamAction.attack;
        tidProcess.prepareProcess(owner);
        Point start = toHrchy(owner.cell);
        start.set(Mathf.Clamp(start.x, 0, grid.numCols - 1), Mathf.Clamp(start.y, 0, grid.numRows - 1));
        startLocation = start.y * grid.numCols + start.x;
        buildingFound = null;
        wallsOnPath.Clear();
        freePath();
        return true;
    }

    private bool register(SearchKind kind)
    {
        searchKind = kind;
        owner.battleMap.getPathManager().register(this);
        return true;
    }

    private bool isDefender()
    {
        return owner.getTeamAction() == TeamAction.defender;
    }

    public bool isSearching()
    {
        return searchKind != SearchKind.none;
    }

    /// <summary>Drops the running search, if any; its owner gets no message for it.</summary>
    public void cancel()
    {
        if (searchKind != SearchKind.none)
        {
            searchKind = SearchKind.none;
            owner.battleMap.getPathManager().unRegister(this);
        }
    }

    /// <summary>One cycle of the running search (PathManager).</summary>
    public PathFinderFastSliced.SearchStatus cycleOnce()
    {
        if (searchKind == SearchKind.none)
        {
            return PathFinderFastSliced.SearchStatus.target_not_found;
        }
        return pathFinder.cycleOnce();
    }

    /// <summary>
    /// The search has ended (the PathManager has dropped it): builds the path and tells the owner. A
    /// building search that found only buildings with no room around them goes up to the nearest one.
    /// </summary>
    public void searchFinished(PathFinderFastSliced.SearchStatus result)
    {
        SearchKind kind = searchKind;
        if (kind == SearchKind.none)
        {
            return;
        }
        searchKind = SearchKind.none;
        bool found = false;
        if (result == PathFinderFastSliced.SearchStatus.target_found)
        {
            pathFinder.getPath(pathFinder.getEndLocation(), hrchyPath);
            found = buildPath(kind, kind == SearchKind.toTID && !tidProcess.foundRangeTID);
        }
        else if (kind == SearchKind.toTID && tidProcess.firstBuildingFoundWithNoEmptyNeighbours)
        {
            Point end = tidProcess.memorizedEndPoint;
            int endLocation = end.y * pathFinder.getGrid().numCols + end.x;
            int neighbour = pathFinder.bestReachedNeighbour(endLocation, startLocation);
            if (neighbour >= 0)
            {
                pathFinder.getPath(neighbour, hrchyPath);
                hrchyPath.Add(new Point(end.x, end.y));
                found = buildPath(kind, true);
            }
        }
        MessageType msg = kind == SearchKind.toTID
            ? (found ? MessageType.Msg_DijkstraPathReady : MessageType.Msg_NoDijkstraPathAvailable)
            : (found ? MessageType.Msg_PathReady : MessageType.Msg_NoPathAvailable);
        Singleton<MessageDispatcher>.Instance.DispatchMsg(0, owner.getID(), owner.getID(), msg, this, true, true);
    }

    /// <summary>Turns hrchyPath (start to end) into the battle cells to walk and the path's legs.</summary>
    private bool buildPath(SearchKind kind, bool endIsBuilding)
    {
        if (hrchyPath.Count == 0)
        {
            return false;
        }
        Map map = owner.battleMap.map;
        Grid grid = pathFinder.getGrid();
        if (kind == SearchKind.toTID)
        {
            buildingFound = tidProcess.buildingFound;
        }
        int last = hrchyPath.Count - (endIsBuilding ? 2 : 1);
        int firstWall = -1;
        for (int i = 1; i <= last; i++)
        {
            Point c = hrchyPath[i];
            if (grid.getValue(c.x, c.y) != (int)TID.TID_BUILDING_WALL)
            {
                continue;
            }
            Building wall;
            if (map.hrchCellToBuilding.TryGetValue(c, out wall) && !wallsOnPath.Contains(wall))
            {
                wallsOnPath.Add(wall);
            }
            if (firstWall < 0)
            {
                firstWall = i;
            }
        }
        tidProcess.wallsFound = wallsOnPath;
        int lastWalked = firstWall >= 0 ? firstWall - 1 : (kind == SearchKind.toCell ? last - 1 : last);
        List<Point> cells = new List<Point>(lastWalked + 1);
        for (int i = 1; i <= lastWalked; i++)
        {
            cells.Add(standingCell(hrchyPath[i]));
        }
        Point from = cells.Count > 0 ? cells[cells.Count - 1] : owner.cell;
        Point final = null;
        if (firstWall >= 0)
        {
            final = wallsOnPath.Count > 0 ? attackCell(wallsOnPath[0], from) : null;
        }
        else if (kind == SearchKind.toCell)
        {
            final = destination;
        }
        else if (kind == SearchKind.toTID)
        {
            // Ends next to the building, or near the cell in its range that ended the search.
            final = attackCell(buildingFound, from);
        }
        if (final != null)
        {
            cells.Add(new Point(final.x, final.y));
        }
        path = PoolSystem.stacksPool.newObject();
        path.Clear();
        Vector2 source = owner.getPos();
        PathEdge[] edges = new PathEdge[cells.Count];
        for (int i = 0; i < cells.Count; i++)
        {
            Vector2 target = cells[i].gridSpaceToWorldSpace(Constants.BATTLE_MAP_GRID_SPACE);
            edges[i] = new PathEdge(source, target, cells[i]);
            source = target;
        }
        for (int i = edges.Length - 1; i >= 0; i--)
        {
            path.Push(edges[i]);
        }
        destination = cells.Count > 0 ? cells[cells.Count - 1] : new Point(owner.cell.x, owner.cell.y);
        return true;
    }

    private Point attackCell(Building building, Point from)
    {
        if (building == null || unitTermPolices == null)
        {
            return null;
        }
        return unitTermPolices.getAttackCell(owner.battleMap.map.navGrid, building, owner.cellsCollH, owner.cellsCollW, from);
    }

    /// <summary>The battle cell a unit stands on in the middle of a hierarchy cell.</summary>
    private Point standingCell(Point hrchyCell)
    {
        Point corner = hrchyCell.gridSpaceToGridSpace(Constants.BATTLE_MAP_HRCHY_GRID_SPACE, Constants.BATTLE_MAP_GRID_SPACE);
        int ratio = Constants.BATTLE_MAP_GRID_SPACE.numCols / Constants.BATTLE_MAP_HRCHY_GRID_SPACE.numCols;
        return new Point(corner.x + Mathf.Max(0, (ratio - owner.cellsCollW) / 2), corner.y + Mathf.Max(0, (ratio - owner.cellsCollH) / 2));
    }

    private static Point toHrchy(Point cell)
    {
        return cell.gridSpaceToGridSpace(Constants.BATTLE_MAP_GRID_SPACE, Constants.BATTLE_MAP_HRCHY_GRID_SPACE);
    }

    /// <summary>The path of the last search that found one (first leg on top); the caller owns it from now.</summary>
    public Stack<PathEdge> getPath()
    {
        Stack<PathEdge> result = path;
        path = null;
        return result;
    }

    /// <summary>The battle cell the last path ends on.</summary>
    public Point getDestination()
    {
        return destination;
    }

    /// <summary>The building the last building search found.</summary>
    public Building getBuildingFound()
    {
        return buildingFound;
    }

    /// <summary>The walls the last path crosses, nearest first (its legs end at the first).</summary>
    public IList<Building> getWallsOnPath()
    {
        return wallsOnPath;
    }

    private void freePath()
    {
        if (path != null)
        {
            path.Clear();
            PoolSystem.stacksPool.free(path);
            path = null;
        }
    }
}
