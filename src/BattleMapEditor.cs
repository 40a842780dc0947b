using System.Collections.Generic;

/// <summary>
/// The battle map's editing tool: keeps the entities it placed so that closing the map (clear)
/// forgets them.
/// </summary>
public class BattleMapEditor
{
    private readonly List<BattleMapGameEntity> placed = new List<BattleMapGameEntity>();

    public void clear()
    {
        placed.Clear();
    }
}
