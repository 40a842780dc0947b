using System.Collections.Generic;

/// <summary>
/// Notes the walls attackers destroy and, on update, tells the attacking units when a destroyed
/// wall leaves a gap: when at most LOW_DENSITY_NEIGHBOURS walls still stand around it (a single
/// wall line keeps its two ends; a thicker wall keeps more). Units attacking a wall then leave it
/// to go through.
/// </summary>
public class WallDestroyedSystem
{
    public const int LOW_DENSITY_NEIGHBOURS = 2;

    private BattleMap world;
    private List<Wall> destroyedWalls = new List<Wall>();

    public WallDestroyedSystem(BattleMap world)
    {
        this.world = world;
    }

    public void addDestroyedWall(Wall wall)
    {
        if (!destroyedWalls.Contains(wall))
        {
            destroyedWalls.Add(wall);
        }
    }

    public void update()
    {
        if (destroyedWalls.Count == 0)
        {
            return;
        }
        bool gapOpened = false;
        Wall gapWall = null;
        for (int i = 0; i < destroyedWalls.Count && !gapOpened; i++)
        {
            if (countStandingNeighbours(destroyedWalls[i]) <= LOW_DENSITY_NEIGHBOURS)
            {
                gapOpened = true;
                gapWall = destroyedWalls[i];
            }
        }
        destroyedWalls.Clear();
        if (gapOpened)
        {
            world.getAttackerTeam().notifyTeam(0.0, 0, MessageType.Msg_WallDestroyedHasLowDensity, gapWall);
        }
    }

    public void clear()
    {
        destroyedWalls.Clear();
    }

    /// <summary>Standing walls on the cells next to a wall's footprint (walls sit one footprint apart).</summary>
    private int countStandingNeighbours(Wall wall)
    {
        int count = 0;
        IList<Building> buildings = world.getDefenderTeam().getBuildings();
        int stepX = wall.buildingModel.Width;
        int stepY = wall.buildingModel.Height;
        for (int i = 0; i < buildings.Count; i++)
        {
            Building b = buildings[i];
            if (!b.isWall || b == wall || b.isDead() || b.isDestroyed() || b.isDisabled())
            {
                continue;
            }
            int dx = b.cell.x - wall.cell.x;
            int dy = b.cell.y - wall.cell.y;
            if (dx >= -stepX && dx <= stepX && dy >= -stepY && dy <= stepY)
            {
                count++;
            }
        }
        return count;
    }
}
