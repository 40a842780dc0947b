using System.Collections.Generic;
using GarnoVik.GridCode;
using UnityEngine;

/// <summary>
/// The world map: its graph of nodes (getGraph), the sectors it holds (getBigMapRefresh), the moves
/// on it (getMoveController, run every frame here) and where the map looks. The node last selected
/// is the one the player visits (getLastVisitedNodeInfo: the base a scout or attack scene shows).
/// When the world-map scene has loaded, the map goes to the cell asked for (gotoCellWhenBigMapOpens),
/// else to the main player's base.
/// </summary>
public class BigMap : Singleton<BigMap>
{
    private BigMapGraph graph;
    private BigMapRefresh refresh;
    private MoveController moveController;
    private BigMapNodeInfo lastVisitedNodeInfo;
    private Point cellWhenOpens;
    private bool listening;

    void Awake()
    {
        listen();
    }

    void Update()
    {
        getMoveController().update(Time.deltaTime);
    }

    void OnDestroy()
    {
        if (listening && !GarnoVik.Loading.StartGameFlow.reLoading && !GameApplication.quitting)
            Singleton<SceneManager>.Instance.OnMapSceneWasLoaded -= onMapSceneWasLoaded;
    }

    private void listen()
    {
        if (listening)
            return;
        listening = true;
        Singleton<SceneManager>.Instance.OnMapSceneWasLoaded += onMapSceneWasLoaded;
    }

    public BigMapGraph getGraph()
    {
        if (graph == null)
            graph = new BigMapGraph(this);
        return graph;
    }

    public BigMapRefresh getBigMapRefresh()
    {
        if (refresh == null)
            refresh = new BigMapRefresh();
        return refresh;
    }

    public MoveController getMoveController()
    {
        if (moveController == null)
            moveController = new MoveController(this);
        return moveController;
    }

    public IList<MovableItem> getMovableItems()
    {
        return getMoveController().getMovableItems();
    }

    /// <summary>Adds the node of info to the graph (replacing any with its ID) and returns it.</summary>
    public BigMapGraphNode createAndAddBigMapNode(BigMapNodeInfo info)
    {
        return getGraph().addNode(info);
    }

    public BigMapNodeInfo getLastVisitedNodeInfo()
    {
        return lastVisitedNodeInfo;
    }

    public void setLastVisitedNodeInfo(BigMapNodeInfo info)
    {
        lastVisitedNodeInfo = info;
    }

    /// <summary>The cell the map opens at: the last one it went to, else the main player's base.</summary>
    public Point getNodeCellToGoTo()
    {
        Point target = getBigMapRefresh().getTargetCell();
        if (target != null)
            return target;
        return Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getMapCell();
    }

    /// <summary>The map goes to cell when the world-map scene has loaded (its sectors are asked for now).</summary>
    public void gotoCellWhenBigMapOpens(Point cell)
    {
        listen();
        cellWhenOpens = cell;
        getBigMapRefresh().goingToBigMapTargetCell(cell);
    }

    private void onMapSceneWasLoaded()
    {
        // The nodes live on, but a battle's or the village's load empties the entity registry: their timers find them again.
        foreach (BigMapGraphNode node in getGraph().getNodes())
            Singleton<EntityManager>.Instance.registerEntity(node);
        Point cell = cellWhenOpens;
        cellWhenOpens = null;
        if (cell == null)
        {
            Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
            if (p == null)
                return;
            cell = p.getPlayerInfo().getMapCell();
        }
        BigMapExtensions.moveToCell(cell);
    }
}
