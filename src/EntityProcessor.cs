using System.Collections.Generic;

/// <summary>
/// Works out the state of scenery pieces from the pieces of the same kind around them, once a set
/// of them is on the map (e.g. the water after a village loads): a piece in a run along the grid's
/// y axis (one touching the next above or below) is the run's Bottom, Middle or Top piece; a piece
/// alone is Single. The state picks the piece's sprite ("&lt;ExportName&gt;_&lt;state&gt;") and, for a
/// forest, the quarters it blocks.
/// </summary>
public static class EntityProcessor
{
    public enum EntityState { Bottom, Middle, Top, Single }

    /// <summary>Sets the state of every piece of the battle map whose TID is tid.</summary>
    public static void processEntities(TID tid)
    {
        BattleMap world = Singleton<BattleMap>.Instance;
        List<EnvironmentEntity> pieces = new List<EnvironmentEntity>();
        foreach (EnvironmentEntity env in world.getEnvEntities())
            if (env.envModel.TID == tid)
                pieces.Add(env);

        HashSet<Point> cells = new HashSet<Point>();
        foreach (EnvironmentEntity env in pieces)
            cells.Add(env.cell);

        foreach (EnvironmentEntity env in pieces)
        {
            bool above = cells.Contains(new Point(env.cell.x, env.cell.y + env.cellsCollH));
            bool below = cells.Contains(new Point(env.cell.x, env.cell.y - env.cellsCollH));
            EntityState state = above && below ? EntityState.Middle : above ? EntityState.Bottom : below ? EntityState.Top : EntityState.Single;
            world.changeEntityState(state, env);
        }
    }
}
