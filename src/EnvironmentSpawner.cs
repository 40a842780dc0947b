using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scatters scenery over a battle map: num pieces of random removable kinds (the interactable
/// models) on random free places of the buildable area (8 cells from the x edges and the top, 28
/// from y = 0), each with a new id. A place is free when no cell of the footprint is taken on the
/// navigation grid; after a bounded number of failed tries the spawner gives up on the rest.
/// </summary>
public class EnvironmentSpawner
{
    private const int MARGIN = 8;
    private const int MARGIN_BOTTOM = 28;
    private const int TRIES_PER_PIECE = 50;

    public EnvironmentSpawner(BattleMap world, int num)
    {
        List<EnvironmentModel> kinds = new List<EnvironmentModel>();
        foreach (EnvironmentModel model in EnvironmentModel.getAllExcelRows())
            if (model.Interactuable)
                kinds.Add(model);
        if (kinds.Count == 0)
            return;

        GridSpace space = Constants.BATTLE_MAP_GRID_SPACE;
        Grid navGrid = world.map.navGrid;
        int tries = num * TRIES_PER_PIECE;
        while (num > 0 && tries-- > 0)
        {
            EnvironmentModel model = kinds[Random.Range(0, kinds.Count)];
            int x = Random.Range(MARGIN, space.numCols - model.Width - MARGIN + 1);
            int y = Random.Range(MARGIN_BOTTOM, space.numRows - model.Height - MARGIN + 1);
            if (!isFree(navGrid, x, y, model.Width, model.Height))
                continue;
            int id = AdminID.getNextValidID();
            world.addEnvEntity(EntityProcessor.EntityState.Middle, model, new Point(x, y), id);
            num--;
        }
    }

    private static bool isFree(Grid navGrid, int x, int y, int width, int height)
    {
        for (int j = y; j < y + height; j++)
            for (int i = x; i < x + width; i++)
                if (!navGrid.isValid(i, j) || !navGrid.isValue(i, j, GridFlags.Free))
                    return false;
        return true;
    }
}
