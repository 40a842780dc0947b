using UnityEngine;

/// <summary>
/// A piece of scenery on the battle map (tree, stone, water, forest), with its model and state. A
/// dynamically blocking piece (a forest) blocks the quarters of its footprint that its state asks
/// for: the ends of a run of pieces are thinner than its middle (see needToBlockArea).
/// </summary>
public class EnvironmentEntity : BattleMapGameEntity
{
    /// <summary>The four quarters of the footprint; "&lt;name&gt;Sprite" is each one's child under "Trees".</summary>
    public enum EnvEntityArea { BottomLeft, BottomRight, TopLeft, TopRight }

    public EnvironmentModel envModel;
    public EntityProcessor.EntityState entityState = EntityProcessor.EntityState.Middle;

    /// <summary>Places the piece: footprint = the model's Width x Height from cell; its work controller (removal) if it has one.</summary>
    public bool init(BattleMap world, EnvironmentModel model, Team team, Point cell, int id)
    {
        init(id, world);
        envModel = model;
        this.team = team;
        setBounds(model.Width, model.Height, model.Width, model.Height);
        setCell(cell);
        updatePosFromCell(Constants.BATTLE_MAP_GRID_SPACE);
        updateCenter();
        boundingRadius = Mathf.Max(model.Width, model.Height) * 0.275f * 0.25f;
        setController(GetComponent<BattleMapEntityController>());
        setAlive();
        return true;
    }

    public void setEntityState(EntityProcessor.EntityState state)
    {
        entityState = state;
    }

    /// <summary>
    /// Whether the quarter blocks: every quarter of a fixed piece; for a dynamic one, both rows in a
    /// Middle or Single piece, and in an end piece only the row toward its neighbour (a Bottom piece,
    /// which has a neighbour above, its top quarters; a Top piece its bottom ones).
    /// </summary>
    public bool needToBlockArea(EnvEntityArea area)
    {
        if (!envModel.DynamicBlocking)
            return true;
        bool top = area == EnvEntityArea.TopLeft || area == EnvEntityArea.TopRight;
        switch (entityState)
        {
            case EntityProcessor.EntityState.Bottom: return top;
            case EntityProcessor.EntityState.Top: return !top;
            default: return true;
        }
    }

    /// <summary>The quarter's lower-left cell and size (in cells); odd sizes give the right and top quarters the extra cell.</summary>
    public void getBlockArea(EnvEntityArea area, ref Point cellOut, ref Point sizeOut)
    {
        int halfW = cellsCollW / 2, halfH = cellsCollH / 2;
        bool right = area == EnvEntityArea.BottomRight || area == EnvEntityArea.TopRight;
        bool top = area == EnvEntityArea.TopLeft || area == EnvEntityArea.TopRight;
        cellOut = new Point(cell.x + (right ? halfW : 0), cell.y + (top ? halfH : 0));
        sizeOut = new Point(right ? cellsCollW - halfW : halfW, top ? cellsCollH - halfH : halfH);
    }

    /// <summary>Runs the removal timer, if the piece has a controller.</summary>
    public override void update(float dt)
    {
        if (getController() != null)
            getController().update(dt);
    }

    public override ICommonModel getCommonModel()
    {
        return envModel;
    }
}
