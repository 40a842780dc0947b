/*
 * Wall building that adds four hidden connector sprites under its "Sprite" child, creates its
 * WallLogic and flags itself as a wall. It keeps a graphics reference set from outside.
 */
using UnityEngine;

public class Wall : Building
{
    private BuildingWallGraphic _graphics;
    public WallLogic wallLogic;

    /// <summary>
    /// Ignores the base result and always reports success.
    /// </summary>
    public override bool init(BattleMap world, BuildingModel buildingInfo, Team team, Point cell, int level, int id)
    {
        base.init(world, buildingInfo, team, cell, level, id);
        addWallConnectors();
        wallLogic = new WallLogic(this);
        isWall = true;
        
        return true;
    }

    /// <summary>
    /// Gets the _graphics of this wall.
    /// </summary>
    /// <returns>The _graphics.</returns>
    public BuildingWallGraphic getGraphics()
    {
        return _graphics;
    }

    /// <summary>
    /// Sets the _graphics.
    /// </summary>
    /// <param name="buildGraphic">Build graphic.</param>
    public void setGraphics(BuildingWallGraphic buildGraphic)
    {
        _graphics = buildGraphic;
    }

    /// <summary>
    /// Adds the wall connectors.
    /// </summary>
    private void addWallConnectors()
    {
        // Sprite names end in the wall level. Example: level 3 gives
        // "defense_wall_ver_connector_lvl3". Both frames come from the sheet named by
        // ExportNameBase.
        string verName = "defense_wall_ver_connector_lvl" + buildingModel.Level;
        string horName = "defense_wall_hor_connector_lvl" + buildingModel.Level;
        string sheetName = buildingModel.ExportNameBase;
        SpriteInfo spriteInfo = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo(sheetName);
        Sprite horSprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(horName, spriteInfo.fileName);
        Sprite verSprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(verName, spriteInfo.fileName);
        Transform rendererTransform = myTransform.Search<Transform>("Sprite");

        // Right Wall connector
        var conectorObj = new GameObject("RightWallConnectorSprite");
        // Right and left connectors use the vertical frame, top and bottom the horizontal one.
        // Each starts disabled and is parented to the Sprite transform at a fixed local offset.
        var spriteRenderer = conectorObj.AddComponent<SpriteRenderer>();

        spriteRenderer.sprite = verSprite;
        spriteRenderer.enabled = false;
        conectorObj.transform.parent = rendererTransform;
        conectorObj.transform.setLocalPosition(0.18333334f, -0.027291665f);

        // Top Wall connector
        conectorObj = new GameObject("TopWallConnectorSprite");
        spriteRenderer = conectorObj.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = horSprite;
        spriteRenderer.enabled = false;
        conectorObj.transform.parent = rendererTransform;
        conectorObj.transform.setLocalPosition(0.18333334f, 0.16375f);

        // Bottom Wall connector
        conectorObj = new GameObject("BottomWallConnectorSprite");
        spriteRenderer = conectorObj.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = horSprite;
        spriteRenderer.enabled = false;
        conectorObj.transform.parent = rendererTransform;
        conectorObj.transform.setLocalPosition(-0.18333334f, -0.027291665f);

        // Left Wall connectior
        conectorObj = new GameObject("LeftWallConnectorSprite");
        spriteRenderer = conectorObj.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = verSprite;
        spriteRenderer.enabled = false;
        conectorObj.transform.parent = rendererTransform;
        conectorObj.transform.setLocalPosition(-0.18333334f, 0.16375f);
    }

    public WallLogic getWallLogic()
    {
        return wallLogic;
    }
}
