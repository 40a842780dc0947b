using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cells where the attacker may not spawn units, on the hierarchy grid (4 battle cells a side):
/// each building's cells with a ring of one cell around them, and the cells that extra-protection
/// environment entities add for good. Each protected cell shows a square (SquareSpawnProtectionAreaFactory),
/// which fades once units are spawned.
/// </summary>
public class SpawnProtectionArea : MonoBehaviour
{
    public const float FADED_ALPHA = 0.3f;

    private readonly SquareSpawnProtectionAreaFactory factory = new SquareSpawnProtectionAreaFactory();
    private readonly bool[,] protectedCells = new bool[Constants.BATTLE_MAP_HRCHY_GRID_SPACE.numCols, Constants.BATTLE_MAP_HRCHY_GRID_SPACE.numRows];
    private readonly List<Point> permanentCells = new List<Point>();
    private readonly List<SpriteRenderer> squares = new List<SpriteRenderer>();

    /// <summary>Works the protected cells out again from the map's buildings and the permanent cells.</summary>
    public void recreateGrid(BattleMap battleMap)
    {
        Array.Clear(protectedCells, 0, protectedCells.Length);
        foreach (Building building in battleMap.getAllBuidings())
        {
            Point corner = GridExtensions.gridSpaceToGridSpace(building.cell, Constants.BATTLE_MAP_GRID_SPACE, Constants.BATTLE_MAP_HRCHY_GRID_SPACE);
            int width = building.buildingModel.Width / 4;
            int height = building.buildingModel.Height / 4;
            for (int y = corner.y - 1; y <= corner.y + height; y++)
                for (int x = corner.x - 1; x <= corner.x + width; x++)
                    protect(x, y);
        }
        foreach (Point cell in permanentCells)
            protect(cell.x, cell.y);
    }

    /// <summary>One square for each protected cell, replacing the ones shown before.</summary>
    public void recreateSpriteRenderers()
    {
        destroySquares();
        for (int y = 0; y < protectedCells.GetLength(1); y++)
            for (int x = 0; x < protectedCells.GetLength(0); x++)
                if (protectedCells[x, y])
                    squares.Add(factory.createSquareProtection(transform, x, y));
    }

    public void paintTransparentAfterFirstSpawn()
    {
        foreach (SpriteRenderer square in squares)
        {
            Color color = square.color;
            color.a = FADED_ALPHA;
            square.color = color;
        }
    }

    /// <summary>A hierarchy-grid cell that stays protected until clear.</summary>
    public void addPermanentProtection(Point hrchyCell)
    {
        permanentCells.Add(hrchyCell);
        protect(hrchyCell.x, hrchyCell.y);
    }

    /// <summary>True when the battle-map cell lies in a protected cell.</summary>
    public bool isProtectedCell(int x, int y)
    {
        Point cell = GridExtensions.gridSpaceToGridSpace(new Point(x, y), Constants.BATTLE_MAP_GRID_SPACE, Constants.BATTLE_MAP_HRCHY_GRID_SPACE);
        return GridExtensions.validCell(cell.x, cell.y, Constants.BATTLE_MAP_HRCHY_GRID_SPACE) && protectedCells[cell.x, cell.y];
    }

    public void clear()
    {
        destroySquares();
        permanentCells.Clear();
        Array.Clear(protectedCells, 0, protectedCells.Length);
    }

    private void protect(int x, int y)
    {
        if (GridExtensions.validCell(x, y, Constants.BATTLE_MAP_HRCHY_GRID_SPACE))
            protectedCells[x, y] = true;
    }

    private void destroySquares()
    {
        foreach (SpriteRenderer square in squares)
            Destroy(square.gameObject);
        squares.Clear();
    }
}
