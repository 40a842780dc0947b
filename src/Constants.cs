using UnityEngine;

/// <summary>
/// The game's grids. The battle map is 160 by 180 diamond cells, 0.275 wide and 0.16375 high: a step
/// along x goes down-right and a step along y up-right on screen. Its hierarchy grid (used for path
/// finding and areas) has cells 4 battle cells across. The big map is 1369 by 1369 square cells of
/// one world unit, grouped in sectors of 37 by 37 cells (1369 nodes, the most a sector sends).
/// BIG_MAP_LIMIT_SPACE is the range of cells a player may name (e.g. in chat).
/// </summary>
public static class Constants
{
    private const float BATTLE_HALF_W = 0.1375f;
    private const float BATTLE_HALF_H = 0.081875f;

    public static readonly GridSpace BATTLE_MAP_GRID_SPACE = new GridSpace(160, 180, Vector2.zero,
        new Vector2(BATTLE_HALF_W, -BATTLE_HALF_H), new Vector2(BATTLE_HALF_W, BATTLE_HALF_H));

    public static readonly GridSpace BATTLE_MAP_HRCHY_GRID_SPACE = new GridSpace(40, 45, Vector2.zero,
        new Vector2(BATTLE_HALF_W, -BATTLE_HALF_H) * 4, new Vector2(BATTLE_HALF_W, BATTLE_HALF_H) * 4);

    public static readonly GridSpace BIG_MAP_GRID_SPACE = new GridSpace(1369, 1369, Vector2.zero,
        new Vector2(1, 0), new Vector2(0, 1));

    public static readonly GridSpace BIG_MAP_SECTOR_GRID_SPACE = new GridSpace(37, 37, Vector2.zero,
        new Vector2(37, 0), new Vector2(0, 37));

    public static readonly GridSpace BIG_MAP_LIMIT_SPACE = BIG_MAP_GRID_SPACE;
}
