using System.Collections.Generic;
using Cocos2D;
using UnityEngine;

namespace GarnoVik.Ai.TPS
{
    /// <summary>
    /// Tactical positions of a battle. Each unit (or corpse) that can be attacked gets the places around
    /// it to attack it from (generateUnitPointStates): the cells touching its footprint, kept as offsets
    /// from its cell so they follow it. Attackers take the nearest free place (getFreePoint), so they
    /// spread around their target, and give it back (setPointStateOfTarget with GROUND). Also keeps the
    /// arcs of ballistic projectiles, one per projectile and cell offset.
    /// </summary>
    public class TacticalPositionSystem
    {
        private class TargetPoints
        {
            public Point[] offsets;
            public byte[] states;
            public int[] holders;
        }

        private readonly BattleMap world;
        private readonly Dictionary<int, TargetPoints> targets = new Dictionary<int, TargetPoints>();
        private readonly Dictionary<string, CCBezierConfig> arcs = new Dictionary<string, CCBezierConfig>();

        public TacticalPositionSystem(BattleMap world)
        {
            this.world = world;
        }

        /// <summary>Forgets every target's places (a new battle).</summary>
        public void clear()
        {
            targets.Clear();
        }

        /// <summary>Makes (or resets to free) the places around the entity: the ring of cells touching its footprint.</summary>
        public void generateUnitPointStates(BattleMapGameEntity entity)
        {
            int width = Mathf.Max(1, entity.cellsCollW), height = Mathf.Max(1, entity.cellsCollH);
            List<Point> ring = new List<Point>();
            for (int y = -1; y <= height; y++)
            {
                for (int x = -1; x <= width; x++)
                {
                    if (x == -1 || y == -1 || x == width || y == height)
                    {
                        ring.Add(new Point(x, y));
                    }
                }
            }
            TargetPoints points = new TargetPoints();
            points.offsets = ring.ToArray();
            points.states = new byte[ring.Count];
            points.holders = new int[ring.Count];
            for (int i = 0; i < ring.Count; i++)
            {
                points.holders[i] = -1;
            }
            targets[entity.getID()] = points;
        }

        /// <summary>
        /// The place around target that attacker holds, else the free one nearest to it on walkable
        /// ground, now reserved for it. Null when the target has no places or none is free.
        /// </summary>
        public Point getFreePoint(Unit attacker, BattleMapGameEntity target)
        {
            TargetPoints points;
            if (!targets.TryGetValue(target.getID(), out points))
            {
                return null;
            }
            int held = indexHeldBy(points, attacker.getID());
            if (held >= 0)
            {
                return target.cell + points.offsets[held];
            }
            Grid navGrid = world.map.navGrid;
            int best = -1, bestDist = int.MaxValue;
            for (int i = 0; i < points.offsets.Length; i++)
            {
                Point cell = target.cell + points.offsets[i];
                if (points.states[i] != (byte)Point_State.GROUND || !navGrid.isValue(cell.x, cell.y, GridFlags.Walkable))
                {
                    continue;
                }
                int dist = attacker.cell.distSq(cell);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = i;
                }
            }
            if (best < 0)
            {
                return null;
            }
            points.states[best] = (byte)Point_State.RESERVED;
            points.holders[best] = attacker.getID();
            return target.cell + points.offsets[best];
        }

        /// <summary>
        /// Sets the state of a place around target: the one at cell, or with cell null the one the unit
        /// holds. GROUND frees it; another state gives it to the unit. Nothing happens when there is no
        /// such place.
        /// </summary>
        public void setPointStateOfTarget(Unit unit, BattleMapGameEntity target, byte state, Point cell)
        {
            TargetPoints points;
            if (target == null || !targets.TryGetValue(target.getID(), out points))
            {
                return;
            }
            int index = cell == null ? indexHeldBy(points, unit.getID()) : System.Array.IndexOf(points.offsets, cell - target.cell);
            if (index < 0)
            {
                return;
            }
            points.states[index] = state;
            points.holders[index] = state == (byte)Point_State.GROUND ? -1 : unit.getID();
        }

        private static int indexHeldBy(TargetPoints points, int unitId)
        {
            for (int i = 0; i < points.holders.Length; i++)
            {
                if (points.holders[i] == unitId)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The arc a ballistic projectile flies from its cell to a cell diff away: a cubic Bezier whose
        /// control points rise half the distance above the straight line, at its thirds.
        /// </summary>
        public CCBezierConfig getBezierConfig(string projectileName, Point diff)
        {
            string key = projectileName + ":" + diff.x + ":" + diff.y;
            CCBezierConfig arc;
            if (!arcs.TryGetValue(key, out arc))
            {
                GridSpace space = Constants.BATTLE_MAP_GRID_SPACE;
                Vector2 end = diff.gridSpaceToWorldSpace(space) - space.origin;
                Vector2 rise = new Vector2(0f, end.magnitude * 0.5f);
                arc = new CCBezierConfig(end / 3f + rise, end * (2f / 3f) + rise, end);
                arcs.Add(key, arc);
            }
            return arc;
        }
    }
}
