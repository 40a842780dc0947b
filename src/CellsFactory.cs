using UnityEngine;

/// <summary>
/// Lays ground tiles under scenery that has ground (HasGround): one tile a block of 4 by 4 battle
/// cells of its footprint, under a "GroundSprite" child on the BuildingGround layer. Forests get
/// the forest tile (the volcano tile in a volcano sector), water the full water tile.
/// </summary>
public static class CellsFactory
{
    private const int TILE_CELLS = 4;

    /// <summary>With replace, ground the (pooled) object already has is dropped first.</summary>
    public static void createGround(EnvironmentEntity envEntity, bool replace)
    {
        Transform old = envEntity.transform.Find("GroundSprite");
        if (old != null)
        {
            if (!replace)
                return;
            Object.DestroyImmediate(old.gameObject);
        }
        Transform ground = new GameObject("GroundSprite").transform;
        ground.SetParent(envEntity.transform);
        Sprite sprite = GarnoVikSpriteCache.Instance.getBuildingSprite(tileName(groundTile(envEntity)));
        GridSpace space = Constants.BATTLE_MAP_GRID_SPACE;
        for (int y = 0; y < envEntity.cellsCollH; y += TILE_CELLS)
        {
            for (int x = 0; x < envEntity.cellsCollW; x += TILE_CELLS)
            {
                Point cell = envEntity.cell + new Point(x, y);
                SpriteRenderer tile = new GameObject("Tile").AddComponent<SpriteRenderer>();
                tile.transform.SetParent(ground);
                tile.sprite = sprite;
                tile.sortingLayerName = "BuildingGround";
                tile.sortingOrder = TileUtils.calculateLayerSortingOrder(cell, space.numCols);
                CSTransform.setPosition(tile.transform, cell.gridSpaceToWorldSpace(space));
            }
        }
    }

    private static TID groundTile(EnvironmentEntity envEntity)
    {
        if (envEntity.envModel.TID == TID.TID_ENV_WATER)
            return TID.TID_TILE_WATER_FULL;
        BigMapSectorRulesModel sector = BigMapSectorRulesModel.getSectorRuleModel(
            Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getMapCell());
        return sector != null && sector.IsVolcano ? TID.TID_TILE_VOLCANO : TID.TID_TILE_FOREST;
    }

    /// <summary>The tile's frame: its TID's name without "TID_", in lower case (e.g. "tile_forest").</summary>
    private static string tileName(TID tile)
    {
        return tile.ToString().Substring(4).ToLowerInvariant();
    }
}
