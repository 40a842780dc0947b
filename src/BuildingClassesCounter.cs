using System.Collections.Generic;

/// <summary>
/// How many buildings of each class (any resource, any defense, walls, any other building; see
/// TIDExtensions.buildingClassToTID) a battle map still holds. The counts are taken from the map the
/// first time one is needed after a clear; each building taken off the map is then checked out.
/// </summary>
public class BuildingClassesCounter
{
    private readonly Dictionary<TID, int> _remaining = new Dictionary<TID, int>();
    private bool _counted;

    /// <summary>Counts one building of tid's class off; a class whose count reaches 0 is dropped.</summary>
    public void checkAndRemove(TID tid)
    {
        if (!_counted)
            countMap();
        TID buildingClass = classOf(tid);
        int count;
        if (!_remaining.TryGetValue(buildingClass, out count))
            return;
        if (--count <= 0)
            _remaining.Remove(buildingClass);
        else
            _remaining[buildingClass] = count;
    }

    public void clear()
    {
        _remaining.Clear();
        _counted = false;
    }

    private void countMap()
    {
        _counted = true;
        foreach (Building building in Singleton<BattleMap>.Instance.getAllBuidings())
        {
            TID buildingClass = classOf(building.getCommonModel().getTID());
            int count;
            _remaining.TryGetValue(buildingClass, out count);
            _remaining[buildingClass] = count + 1;
        }
    }

    private static TID classOf(TID tid)
    {
        if (tid == TID.TID_BUILDING_WALL)
            return TID.TID_BUILDING_WALL;
        if (PathFinderExtensions.isAnyResource(tid))
            return TID.ANY_RESOURCE;
        if (PathFinderExtensions.isAnyDefense(tid))
            return TID.ANY_DEFENSE;
        return TID.ANY_BUILDING;
    }
}
