using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// A* over a grid of TIDs (the battle map's hierarchy grid), run a cycle (one cell expanded) at a
    /// time so that many searches share each frame. Steps go to the 8 neighbours (10 straight, 14
    /// diagonal, no corner cutting past cells that cannot be walked). A search goes to an end cell, or,
    /// with no end given, looks for a TID: then every neighbour holding a TID or a range code is handed
    /// to processTID / processRangeTID, which answer tid_found (it is the end: they call setEnd),
    /// tid_continue (skip the cell) or tid_do_nothing (the cell counts as its kind: ground is walked,
    /// slow ground costs 5 times, walls are broken through for 8 steps' cost when wallsPassable, anything
    /// else is not walked). A search for a TID has no estimate, so it finds the nearest match.
    /// </summary>
    public class PathFinderFastSliced
    {
        public enum SearchStatus { search_incomplete, target_found, target_not_found }

        public delegate TidProcessResults ProcessTID(TID lookFor, TID found, int location, ushort x, ushort y, bool isDefender);
        public delegate TidProcessResults ProcessRangeTID(TID lookFor, int rangeCode, int location, ushort x, ushort y, bool isDefender);

        /// <summary>Status of a cell opened or closed in the running search (0: not reached).</summary>
        public const byte mOpenNodeValue = 1;
        public const byte mCloseNodeValue = 2;

        private const int STRAIGHT_COST = 10;
        private const int DIAGONAL_COST = 14;
        private const int HIGH_COST_FACTOR = 5;
        private const int WALL_COST = 8 * STRAIGHT_COST;

        private static readonly int[] dirX = { 1, 0, -1, 0, 1, -1, -1, 1 };
        private static readonly int[] dirY = { 0, 1, 0, -1, 1, 1, -1, -1 };

        public ProcessTID processTID;
        public ProcessRangeTID processRangeTID;
        /// <summary>In attacks and replays walls are checked for a side to stand on (TIDProcess).</summary>
        public bool isAttackOrReplay;
        /// <summary>Keeps the walk off the grid's outer ring of cells (what lies there may still be found, or be the end).</summary>
        public bool useBattleMapLimits;
        /// <summary>Walls may be broken through, at a high cost.</summary>
        public bool wallsPassable;

        private Grid grid;
        private PathFinderNodeFast[] calcGrid;
        private readonly PriorityQueue<int, int> open = new PriorityQueue<int, int>();
        private int endLocation = -1;
        private int endX, endY;
        private TID lookFor;
        private bool isDefender;
        private bool searchingTID;
        private SearchStatus status = SearchStatus.target_not_found;

        public PathFinderFastSliced(Grid grid)
        {
            setGrid(grid);
        }

        public void setGrid(Grid grid)
        {
            if (this.grid == grid)
            {
                return;
            }
            this.grid = grid;
            calcGrid = new PathFinderNodeFast[grid.numCols * grid.numRows];
        }

        public Grid getGrid() { return grid; }

        public PathFinderNodeFast[] getCalcGrid() { return calcGrid; }

        public int getEndLocation() { return endLocation; }

        public SearchStatus getStatus() { return status; }

        /// <summary>Starts a search from (sx, sy) to the end cell (ex, ey), which counts as walkable whatever it holds.</summary>
        public void startSearch(int sx, int sy, int ex, int ey, bool isDefender)
        {
            start(sx, sy, TID.TID_NONE, isDefender);
            searchingTID = false;
            setEnd(ex, ey);
        }

        /// <summary>Starts a search from (sx, sy) for the nearest cell that processTID or processRangeTID accepts.</summary>
        public void startSearchTID(int sx, int sy, TID lookFor, bool isDefender)
        {
            start(sx, sy, lookFor, isDefender);
            searchingTID = true;
            endLocation = -1;
        }

        private void start(int sx, int sy, TID lookFor, bool isDefender)
        {
            this.lookFor = lookFor;
            this.isDefender = isDefender;
            System.Array.Clear(calcGrid, 0, calcGrid.Length);
            open.Clear();
            int startLoc = sy * grid.numCols + sx;
            calcGrid[startLoc].PX = (ushort)sx;
            calcGrid[startLoc].PY = (ushort)sy;
            calcGrid[startLoc].Status = mOpenNodeValue;
            open.Enqueue(startLoc, 0);
            status = SearchStatus.search_incomplete;
        }

        /// <summary>Sets the end cell of the search; a TID search's callbacks call it on the cell found.</summary>
        public void setEnd(int x, int y)
        {
            endX = x;
            endY = y;
            endLocation = y * grid.numCols + x;
        }

        /// <summary>Expands the next open cell. Returns the search status after it.</summary>
        public SearchStatus cycleOnce()
        {
            if (status != SearchStatus.search_incomplete)
            {
                return status;
            }
            int location = -1;
            while (open.Count > 0)
            {
                int candidate = open.Dequeue();
                if (calcGrid[candidate].Status == mOpenNodeValue)
                {
                    location = candidate;
                    break;
                }
            }
            if (location < 0)
            {
                return status = SearchStatus.target_not_found;
            }
            if (!searchingTID && location == endLocation)
            {
                return status = SearchStatus.target_found;
            }
            calcGrid[location].Status = mCloseNodeValue;
            int cols = grid.numCols;
            int x = location % cols, y = location / cols;
            for (int i = 0; i < 8; i++)
            {
                int nx = x + dirX[i], ny = y + dirY[i];
                if (!grid.isValid(nx, ny))
                {
                    continue;
                }
                int newLocation = ny * cols + nx;
                bool isEnd = !searchingTID && newLocation == endLocation;
                if (calcGrid[newLocation].Status == mCloseNodeValue)
                {
                    continue;
                }
                bool diagonal = i >= 4;
                if (diagonal && (!isWalkable(grid.nodes[y, nx]) || !isWalkable(grid.nodes[ny, x])))
                {
                    continue;
                }
                int value = grid.nodes[ny, nx];
                if (value != (int)TID.TID_NONE && !isEnd)
                {
                    // The callbacks read the cell's parent (where the unit stands before it), so it is
                    // set for them, and put back if the cell turns out no better reached from here.
                    ushort oldPX = calcGrid[newLocation].PX, oldPY = calcGrid[newLocation].PY;
                    calcGrid[newLocation].PX = (ushort)x;
                    calcGrid[newLocation].PY = (ushort)y;
                    TidProcessResults result = TIDExtensions.isRangeCode(value)
                        ? (processRangeTID != null ? processRangeTID(lookFor, value, newLocation, (ushort)nx, (ushort)ny, isDefender) : TidProcessResults.tid_do_nothing)
                        : (processTID != null ? processTID(lookFor, (TID)value, newLocation, (ushort)nx, (ushort)ny, isDefender) : TidProcessResults.tid_do_nothing);
                    if (result == TidProcessResults.tid_found)
                    {
                        calcGrid[newLocation].PX = (ushort)x;
                        calcGrid[newLocation].PY = (ushort)y;
                        calcGrid[newLocation].G = calcGrid[location].G + (diagonal ? DIAGONAL_COST : STRAIGHT_COST);
                        calcGrid[newLocation].Status = mCloseNodeValue;
                        return status = SearchStatus.target_found;
                    }
                    if (calcGrid[newLocation].Status == mCloseNodeValue)
                    {
                        // Closed by the callback (a building it gave up on): left as the callback set it.
                        continue;
                    }
                    calcGrid[newLocation].PX = oldPX;
                    calcGrid[newLocation].PY = oldPY;
                    if (result == TidProcessResults.tid_continue)
                    {
                        continue;
                    }
                }
                if (!isEnd && useBattleMapLimits && (nx == 0 || ny == 0 || nx == cols - 1 || ny == grid.numRows - 1))
                {
                    continue;
                }
                int stepCost = diagonal ? DIAGONAL_COST : STRAIGHT_COST;
                int cost = isEnd ? stepCost : cellCost(value, stepCost);
                if (cost < 0)
                {
                    continue;
                }
                int newG = calcGrid[location].G + cost;
                if (calcGrid[newLocation].Status == mOpenNodeValue && calcGrid[newLocation].G <= newG)
                {
                    continue;
                }
                calcGrid[newLocation].PX = (ushort)x;
                calcGrid[newLocation].PY = (ushort)y;
                calcGrid[newLocation].G = newG;
                calcGrid[newLocation].F = newG + (searchingTID ? 0 : estimate(nx, ny));
                calcGrid[newLocation].Status = mOpenNodeValue;
                open.Enqueue(newLocation, calcGrid[newLocation].F);
            }
            return status;
        }

        /// <summary>The cost of stepping onto a cell holding value, or -1 when it cannot be walked.</summary>
        private int cellCost(int value, int stepCost)
        {
            GridFlags kind = Grid.flagsOf(value);
            if (kind == GridFlags.HighCost)
            {
                return stepCost * HIGH_COST_FACTOR;
            }
            if ((kind & GridFlags.Walkable) != 0)
            {
                return stepCost;
            }
            if (kind == GridFlags.Wall && wallsPassable)
            {
                return stepCost + WALL_COST;
            }
            return -1;
        }

        private bool isWalkable(int value)
        {
            return (Grid.flagsOf(value) & GridFlags.Walkable) != 0;
        }

        /// <summary>Octile distance to the end, in step costs.</summary>
        private int estimate(int x, int y)
        {
            int dx = System.Math.Abs(x - endX), dy = System.Math.Abs(y - endY);
            return STRAIGHT_COST * (dx + dy) + (DIAGONAL_COST - 2 * STRAIGHT_COST) * System.Math.Min(dx, dy);
        }

        /// <summary>
        /// The cells from the start to location (both included), following the parents. Empty when
        /// location was not reached in this search.
        /// </summary>
        public void getPath(int location, List<Point> path)
        {
            path.Clear();
            if (location < 0 || calcGrid[location].Status == 0)
            {
                return;
            }
            int cols = grid.numCols;
            for (int guard = 0; guard < calcGrid.Length; guard++)
            {
                int x = location % cols, y = location / cols;
                path.Add(new Point(x, y));
                int parent = calcGrid[location].PY * cols + calcGrid[location].PX;
                if (parent == location)
                {
                    break;
                }
                location = parent;
            }
            path.Reverse();
        }

        /// <summary>
        /// The neighbour of location reached in this search at the lowest cost, skipping cells that are
        /// their own parent but for the start; -1 when none was reached.
        /// </summary>
        public int bestReachedNeighbour(int location, int startLocation)
        {
            int cols = grid.numCols;
            int x = location % cols, y = location / cols;
            int best = -1;
            for (int i = 0; i < 8; i++)
            {
                int nx = x + dirX[i], ny = y + dirY[i];
                if (!grid.isValid(nx, ny))
                {
                    continue;
                }
                int n = ny * cols + nx;
                PathFinderNodeFast node = calcGrid[n];
                bool selfParent = node.PY * cols + node.PX == n;
                if (node.Status == 0 || selfParent && n != startLocation)
                {
                    continue;
                }
                if (best < 0 || node.G < calcGrid[best].G)
                {
                    best = n;
                }
            }
            return best;
        }
    }
}
