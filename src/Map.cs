using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle map's grid data and its game triggers.
/// navGrid: one value a battle cell (see GridFlags): the TID of the building, wall, trap or scenery
/// piece whose blocking footprint covers it, TID_BLOCKED, a unit's mark, or 0 (free).
/// hrchyNavGrid: one value a block of 4 by 4 battle cells, the grid the path searches run over:
/// the TID of a building covering the block (hrchCellToBuilding gives it), TID_BLOCKED or 0 as the
/// scenery sets them, and on free blocks near buildings a range code: block at distance d (1 to
/// MAX_RANGE blocks) of one building's blocks holds TIDExtensions.getRangeCodeOf(its TID, d), of
/// several the overlap code of the nearest d (rangeHrchCellToBuildings gives the buildings,
/// nearest first).
/// </summary>
public class Map
{
    /// <summary>Farthest range ring, in hierarchy blocks (16 battle cells, past the longest unit attack range).</summary>
    public const int MAX_RANGE = 4;

    public Grid navGrid;
    public Grid hrchyNavGrid;
    public IDictionary<Point, Building> hrchCellToBuilding = new Dictionary<Point, Building>();
    public IDictionary<Point, IList<Building>> rangeHrchCellToBuildings = new Dictionary<Point, IList<Building>>();

    private readonly BattleMap world;
    private TriggerFactory triggerFactory;
    private readonly GameTriggerSystem gameTriggerSystem = new GameTriggerSystem();
    /// <summary>The buildings covering each hierarchy block, in blocking order.</summary>
    private readonly Dictionary<Point, List<Building>> hrchCellBuildings = new Dictionary<Point, List<Building>>();
    /// <summary>Blocked buildings and the hierarchy blocks each covers.</summary>
    private readonly Dictionary<Building, List<Point>> buildingHrchCells = new Dictionary<Building, List<Point>>();
    private readonly List<Point> extraProtectionSpawnAreas = new List<Point>();

    public Map(BattleMap world)
    {
        this.world = world;
    }

    /// <summary>Empty grids (everything free), no buildings, no triggers.</summary>
    public void init()
    {
        GridSpace nav = Constants.BATTLE_MAP_GRID_SPACE, hrchy = Constants.BATTLE_MAP_HRCHY_GRID_SPACE;
        navGrid = new Grid(nav.numCols, nav.numRows);
        hrchyNavGrid = new Grid(hrchy.numCols, hrchy.numRows);
        hrchCellToBuilding.Clear();
        rangeHrchCellToBuildings.Clear();
        hrchCellBuildings.Clear();
        buildingHrchCells.Clear();
        extraProtectionSpawnAreas.Clear();
        gameTriggerSystem.clear();
    }

    public TriggerFactory getTriggerFactory()
    {
        if (triggerFactory == null)
            triggerFactory = new TriggerFactory(world, world.transform.Find("SwapActive/Pools/TriggersPool"));
        return triggerFactory;
    }

    public void registerGameTrigger(GameTrigger trigger)
    {
        gameTriggerSystem.register(trigger);
    }

    public void updateGameTriggerSystem(IList<Unit> defenderUnits, IList<Building> defenderBuildings, IList<Unit> attackUnits, IList<DeadCharacter> deadCharacters, float dt)
    {
        gameTriggerSystem.update(defenderUnits, defenderBuildings, attackUnits, deadCharacters, dt);
    }

    /// <summary>A hierarchy block where the attacker may never spawn (an extra-protection scenery piece).</summary>
    public void addExtraProtectionSpawnArea(Point hrchyCell)
    {
        extraProtectionSpawnAreas.Add(hrchyCell);
    }

    #region blocking
    /// <summary>
    /// Marks the entity's blocking footprint (cellsCollW x cellsCollH, centred in its width x height)
    /// with its TID on navGrid. A building (asBuilding) also takes the hierarchy blocks it touches
    /// and the range rings are worked out again; another entity that units cannot cross (a tree, a
    /// stone) blocks the hierarchy blocks lying mostly in its footprint.
    /// </summary>
    public void blockFromCenter(BattleMapGameEntity entity, bool asBuilding = true)
    {
        Point pivot = blockingPivot(entity);
        TID tid = entity.getCommonModel().getTID();
        for (int y = pivot.y; y < pivot.y + entity.cellsCollH; y++)
            for (int x = pivot.x; x < pivot.x + entity.cellsCollW; x++)
                navGrid.setValue(x, y, (int)tid);

        Building building = entity as Building;
        if (asBuilding && building != null)
        {
            unregisterBuilding(building);
            List<Point> cells = new List<Point>();
            Point from = toHrchy(pivot), to = toHrchy(new Point(pivot.x + entity.cellsCollW - 1, pivot.y + entity.cellsCollH - 1));
            for (int y = from.y; y <= to.y; y++)
            {
                for (int x = from.x; x <= to.x; x++)
                {
                    if (!hrchyNavGrid.isValid(x, y))
                        continue;
                    Point cell = new Point(x, y);
                    List<Building> list;
                    if (!hrchCellBuildings.TryGetValue(cell, out list))
                        hrchCellBuildings[cell] = list = new List<Building>();
                    list.Add(building);
                    cells.Add(cell);
                    setHrchyBuildingValue(cell);
                }
            }
            buildingHrchCells[building] = cells;
        }
        else if (!isWalkable(tid))
        {
            writeHrchyArea(pivot, entity.cellsCollW, entity.cellsCollH, TID.TID_BLOCKED);
        }
        refreshRanges();
    }

    /// <summary>
    /// Frees the entity's blocking footprint on navGrid (the cells that still hold its TID) and the
    /// hierarchy blocks it took; the range rings are worked out again.
    /// </summary>
    public void unblockFromCenter(BattleMapGameEntity entity)
    {
        Point pivot = blockingPivot(entity);
        TID tid = entity.getCommonModel().getTID();
        for (int y = pivot.y; y < pivot.y + entity.cellsCollH; y++)
            for (int x = pivot.x; x < pivot.x + entity.cellsCollW; x++)
                if (navGrid.getValue(x, y) == (int)tid)
                    navGrid.setValue(x, y, (int)TID.TID_NONE);

        Building building = entity as Building;
        if (building == null || !unregisterBuilding(building))
        {
            if (isWalkable(tid))
                return;
            writeHrchyArea(pivot, entity.cellsCollW, entity.cellsCollH, TID.TID_NONE);
        }
        refreshRanges();
    }

    /// <summary>
    /// Marks a scenery area (cellsCollW x cellsCollH cells from cell): navGrid takes navTID; with
    /// updateHierarchy the hierarchy blocks lying mostly in the area take hrchyTID (see
    /// writeHrchyArea). E.g. (TID_NONE, TID_NONE, true) frees the area, (forest, forest, false) marks
    /// it as the forest's, (forest, TID_BLOCKED, true) also blocks it for the path searches.
    /// </summary>
    public void blockOrUnblockEnvEntity(Point cell, int cellsCollW, int cellsCollH, TID navTID, TID hrchyTID, bool updateHierarchy)
    {
        for (int y = cell.y; y < cell.y + cellsCollH; y++)
            for (int x = cell.x; x < cell.x + cellsCollW; x++)
                navGrid.setValue(x, y, (int)navTID);
        if (!updateHierarchy)
            return;
        writeHrchyArea(cell, cellsCollW, cellsCollH, hrchyTID);
        refreshRanges();
    }
    #endregion

    /// <summary>Forgets the battle: grids, buildings, triggers and protected areas.</summary>
    public void onGameClose()
    {
        init();
    }

    private static Point blockingPivot(BattleMapGameEntity entity)
    {
        return new Point(entity.cell.x + entity.width / 2 - entity.cellsCollW / 2, entity.cell.y + entity.height / 2 - entity.cellsCollH / 2);
    }

    private static bool isWalkable(TID tid)
    {
        return (Grid.flagsOf((int)tid) & GridFlags.Walkable) != 0;
    }

    /// <summary>
    /// Sets the hierarchy blocks that have at least 8 of their 16 battle cells in the area to value,
    /// but for blocks a building covers.
    /// </summary>
    private void writeHrchyArea(Point cell, int width, int height, TID value)
    {
        Point from = toHrchy(cell), to = toHrchy(new Point(cell.x + width - 1, cell.y + height - 1));
        for (int hy = from.y; hy <= to.y; hy++)
        {
            for (int hx = from.x; hx <= to.x; hx++)
            {
                if (!hrchyNavGrid.isValid(hx, hy) || hrchCellBuildings.ContainsKey(new Point(hx, hy)))
                    continue;
                int overlapW = Mathf.Min(cell.x + width, hx * 4 + 4) - Mathf.Max(cell.x, hx * 4);
                int overlapH = Mathf.Min(cell.y + height, hy * 4 + 4) - Mathf.Max(cell.y, hy * 4);
                if (overlapW * overlapH >= 8)
                    hrchyNavGrid.setValue(hx, hy, (int)value);
            }
        }
    }

    private static Point toHrchy(Point cell)
    {
        return new Point(Mathf.FloorToInt(cell.x / 4f), Mathf.FloorToInt(cell.y / 4f));
    }

    /// <summary>Takes the building off its hierarchy blocks; false when it had none.</summary>
    private bool unregisterBuilding(Building building)
    {
        List<Point> cells;
        if (!buildingHrchCells.TryGetValue(building, out cells))
            return false;
        buildingHrchCells.Remove(building);
        foreach (Point cell in cells)
        {
            List<Building> list = hrchCellBuildings[cell];
            list.Remove(building);
            if (list.Count == 0)
                hrchCellBuildings.Remove(cell);
            setHrchyBuildingValue(cell);
        }
        return true;
    }

    /// <summary>A block shows the first building still covering it, else it is free.</summary>
    private void setHrchyBuildingValue(Point cell)
    {
        List<Building> list;
        if (hrchCellBuildings.TryGetValue(cell, out list) && list.Count > 0)
        {
            hrchCellToBuilding[cell] = list[0];
            hrchyNavGrid.setValue(cell.x, cell.y, (int)list[0].getCommonModel().getTID());
        }
        else
        {
            hrchCellToBuilding.Remove(cell);
            hrchyNavGrid.setValue(cell.x, cell.y, (int)TID.TID_NONE);
        }
    }

    /// <summary>Clears every range code and writes the rings of the blocked buildings on the free blocks.</summary>
    private void refreshRanges()
    {
        foreach (Point cell in rangeHrchCellToBuildings.Keys)
            if (TIDExtensions.isRangeCode(hrchyNavGrid.getValue(cell.x, cell.y)))
                hrchyNavGrid.setValue(cell.x, cell.y, (int)TID.TID_NONE);
        rangeHrchCellToBuildings.Clear();

        Dictionary<Point, List<KeyValuePair<int, Building>>> reach = new Dictionary<Point, List<KeyValuePair<int, Building>>>();
        foreach (KeyValuePair<Building, List<Point>> entry in buildingHrchCells)
        {
            int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
            foreach (Point c in entry.Value)
            {
                minX = Mathf.Min(minX, c.x); maxX = Mathf.Max(maxX, c.x);
                minY = Mathf.Min(minY, c.y); maxY = Mathf.Max(maxY, c.y);
            }
            for (int y = minY - MAX_RANGE; y <= maxY + MAX_RANGE; y++)
            {
                for (int x = minX - MAX_RANGE; x <= maxX + MAX_RANGE; x++)
                {
                    int d = Mathf.Max(Mathf.Max(minX - x, x - maxX), Mathf.Max(minY - y, y - maxY));
                    if (d < 1 || !hrchyNavGrid.isValid(x, y) || hrchyNavGrid.getValue(x, y) != (int)TID.TID_NONE)
                        continue;
                    Point cell = new Point(x, y);
                    List<KeyValuePair<int, Building>> list;
                    if (!reach.TryGetValue(cell, out list))
                        reach[cell] = list = new List<KeyValuePair<int, Building>>();
                    list.Add(new KeyValuePair<int, Building>(d, entry.Key));
                }
            }
        }
        foreach (KeyValuePair<Point, List<KeyValuePair<int, Building>>> entry in reach)
        {
            List<KeyValuePair<int, Building>> list = entry.Value;
            list.Sort((a, b) => a.Key.CompareTo(b.Key));
            List<Building> buildings = new List<Building>(list.Count);
            foreach (KeyValuePair<int, Building> pair in list)
                buildings.Add(pair.Value);
            rangeHrchCellToBuildings[entry.Key] = buildings;
            int code = list.Count == 1
                ? TIDExtensions.getRangeCodeOf(list[0].Value.getCommonModel().getTID(), list[0].Key)
                : TIDExtensions.getOverlapRangeCode(list[0].Key);
            hrchyNavGrid.setValue(entry.Key.x, entry.Key.y, code);
        }
    }
}
