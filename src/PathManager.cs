using System.Collections.Generic;

/// <summary>
/// Runs the units' path searches a slice at a time: each frame updateSearches shares the cycles it is
/// given among the registered searches in turn, one cycle each, and a search that ends is dropped and
/// its planner told (PathPlanner.searchFinished). Also holds the search modes of the battle map: attack
/// or replay (walls are checked and broken through) and the battle map limits.
/// </summary>
public class PathManager
{
    private readonly List<PathPlanner> searchRequests;
    private int curSearch;
    private bool attackOrReplay;
    private bool useBattleMapLimits;
    private readonly Map map;

    /// <summary>
    /// expectedSearches sizes the request list (it grows past it when needed); the searches run on
    /// map's grids. Units are not obstacles to a search, so the spatial grid is not used.
    /// </summary>
    public PathManager(int expectedSearches, Map map, SpatialHashGrid spatialGrid)
    {
        searchRequests = new List<PathPlanner>(expectedSearches);
        this.map = map;
    }

    public Map getMap()
    {
        return map;
    }

    public void register(PathPlanner planner)
    {
        if (!searchRequests.Contains(planner))
        {
            searchRequests.Add(planner);
        }
    }

    /// <summary>Drops the planner's search, if registered; the planner is not told.</summary>
    public void unRegister(PathPlanner planner)
    {
        int index = searchRequests.IndexOf(planner);
        if (index < 0)
        {
            return;
        }
        searchRequests.RemoveAt(index);
        if (index < curSearch)
        {
            curSearch--;
        }
    }

    /// <summary>Spends up to numSearchCycles cycles on the searches, in turn; none when it is 0 or less.</summary>
    public void updateSearches(int numSearchCycles)
    {
        while (numSearchCycles-- > 0 && searchRequests.Count > 0)
        {
            if (curSearch >= searchRequests.Count)
            {
                curSearch = 0;
            }
            PathPlanner planner = searchRequests[curSearch];
            Algorithms.PathFinderFastSliced.SearchStatus result = planner.cycleOnce();
            if (result == Algorithms.PathFinderFastSliced.SearchStatus.search_incomplete)
            {
                curSearch++;
                continue;
            }
            // Dropped before the planner is told, since its owner may start a new search at once.
            searchRequests.RemoveAt(curSearch);
            planner.searchFinished(result);
        }
    }

    public int getNumActiveSearches()
    {
        return searchRequests.Count;
    }

    public void setAttackOrReplayMode(bool attackOrReplay)
    {
        this.attackOrReplay = attackOrReplay;
    }

    public bool isAttackOrReplay()
    {
        return attackOrReplay;
    }

    public void setUseBattleMapLimits(bool useBattleMapLimits)
    {
        this.useBattleMapLimits = useBattleMapLimits;
    }

    public bool isUsingBattleMapLimits()
    {
        return useBattleMapLimits;
    }

    /// <summary>Drops every search (the map is closing).</summary>
    public void clear()
    {
        searchRequests.Clear();
        curSearch = 0;
    }
}
