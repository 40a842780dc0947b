using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Units of the battle map bucketed by world position in square buckets of cellSize, so a unit asks
/// only its neighbours for collisions. The buckets are refilled from both teams once a frame, on the
/// first question of that frame. Buckets count from origin; width x height (the map's world extent)
/// bounds nothing: a position off the map just falls in a bucket beyond it.
/// </summary>
public class SpatialHashGrid
{
    private readonly float cellSize;
    private readonly Vector2 origin;
    private readonly Dictionary<long, List<Unit>> buckets = new Dictionary<long, List<Unit>>();
    private readonly List<Unit> colliders = new List<Unit>();
    private int filledFrame = -1;

    public SpatialHashGrid(float width, float height, float cellSize, Vector2 origin)
    {
        this.cellSize = cellSize;
        this.origin = origin;
    }

    /// <summary>
    /// The units in worldPos's bucket and the 8 around it, but owner: those that may touch a unit
    /// there. The list is reused by the next call.
    /// </summary>
    public IList<Unit> getUnitColliders(Vector2 worldPos, Unit owner)
    {
        fillIfStale();
        colliders.Clear();
        int bx = bucketX(worldPos.x), by = bucketY(worldPos.y);
        List<Unit> units;
        for (int dy = -1; dy <= 1; dy++)
            for (int dx = -1; dx <= 1; dx++)
                if (buckets.TryGetValue(key(bx + dx, by + dy), out units))
                    for (int i = 0; i < units.Count; i++)
                        if (units[i] != owner)
                            colliders.Add(units[i]);
        return colliders;
    }

    public void clear()
    {
        buckets.Clear();
        colliders.Clear();
        filledFrame = -1;
    }

    private void fillIfStale()
    {
        if (filledFrame == Time.frameCount)
            return;
        filledFrame = Time.frameCount;
        foreach (List<Unit> list in buckets.Values)
            list.Clear();
        BattleMap world = Singleton<BattleMap>.Instance;
        add(world.getAttackerTeam());
        add(world.getDefenderTeam());
    }

    /// <summary>Units standing on the map: spawned and not yet gone.</summary>
    private void add(Team team)
    {
        if (team == null)
            return;
        IList<Unit> units = team.getUnits();
        for (int i = 0; i < units.Count; i++)
        {
            Unit unit = units[i];
            if (unit == null || unit.isSpawning() || unit.isDisabled())
                continue;
            Vector2 pos = unit.getCenter();
            long k = key(bucketX(pos.x), bucketY(pos.y));
            List<Unit> list;
            if (!buckets.TryGetValue(k, out list))
                buckets[k] = list = new List<Unit>();
            list.Add(unit);
        }
    }

    private int bucketX(float x) { return Mathf.FloorToInt((x - origin.x) / cellSize); }
    private int bucketY(float y) { return Mathf.FloorToInt((y - origin.y) / cellSize); }
    private static long key(int bx, int by) { return ((long)bx << 32) ^ (uint)by; }
}
