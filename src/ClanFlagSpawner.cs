using UnityEngine;

/// <summary>
/// Puts the clan support squad on the battle map: a flag at the cell the player chose, and every unit
/// of the squad spawned at that cell.
/// </summary>
public static class ClanFlagSpawner
{
    /// <summary>Returns the flag; BattleMap keeps it until the battle map closes.</summary>
    public static GameObject create(BattleMap battleMap, SquadItem squad, Point cell)
    {
        GameObject flag = new GameObject("ClanFlag");
        CSTransform.setPosition(flag.transform, GridExtensions.gridSpaceToWorldSpace(cell, Constants.BATTLE_MAP_GRID_SPACE));

        foreach (int id in squad.getUnitIds())
            battleMap.spawnUnitInBattle(id, cell);

        return flag;
    }
}
