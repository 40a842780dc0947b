using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world map's graph (BigMap.getGraph): every node the map knows, each with its representation
/// (a BigMapGraphNode made from the node prefab, with its BigMapGraphNodeGUI). Nodes come in by
/// sector (addNodeInfosBatch: the server's state of a sector, GetBigMapCellState or the template) or
/// one by one (BigMap.createAndAddBigMapNode), and are found by ID or by cell (the first node added
/// on a cell when, like the move-base marker, a node shares it). The move-base marker
/// and its flag are local nodes (negative IDs) that no sector state removes.
/// </summary>
public class BigMapGraph
{
    public const string NODE_PREFAB = "items/bigmap/BigMapGraphNode";

    private readonly BigMap world;
    private readonly List<BigMapGraphNode> nodes = new List<BigMapGraphNode>();

    public BigMapGraph(BigMap world)
    {
        this.world = world;
    }

    /// <summary>
    /// The state of sector: the first count infos. A node already known by ID is updated in place
    /// (moved first when its cell changed); a node in the sector that the state leaves out is
    /// removed. The sector counts as loaded after.
    /// </summary>
    public void addNodeInfosBatch(BigMapNodeInfo[] infos, int sector, int count)
    {
        HashSet<string> ids = new HashSet<string>();
        for (int i = 0; i < count; i++)
            ids.Add(infos[i].ID);
        foreach (BigMapGraphNode node in nodes.ToArray())
        {
            BigMapNodeInfo info = node.getBigMapNodeInfo();
            if (sectorOf(info.cell) == sector && !ids.Contains(info.ID) && !isLocal(info))
                removeRepresentationOrDestroyNode(info.ID);
        }
        for (int i = 0; i < count; i++)
        {
            BigMapNodeInfo info = infos[i];
            BigMapGraphNode node = getNode(info.ID);
            if (node != null)
            {
                if (node.cell != info.cell)
                    moveNode(node, info.cell);
                node.updateNode(info);
                continue;
            }
            addNode(info);
        }
        world.getBigMapRefresh().sectorLoaded(sector);
    }

    /// <summary>A new node made from info; a node with its ID goes first.</summary>
    public BigMapGraphNode addNode(BigMapNodeInfo info)
    {
        removeRepresentationOrDestroyNode(info.ID);
        GameObject go = Object.Instantiate(Resources.Load<GameObject>(NODE_PREFAB), world.transform);
        go.name = "Node " + info.ID;
        BigMapGraphNode node = go.GetComponent<BigMapGraphNode>();
        nodes.Add(node);
        Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
        bool questTarget = p != null && p.getChapterPerArea().getQuestSys().isNodeATargetOfQuestSys(info);
        node.init(world, info, questTarget, respawnOf(info));
        BigMapGraphNodeGUI gui = go.GetComponent<BigMapGraphNodeGUI>();
        gui.node = node;
        gui.init();
        return node;
    }

    /// <summary>
    /// Takes the node off the graph: its representation is destroyed (now when immediate, else at
    /// the end of the frame) and its info forgotten. False when no node has that ID.
    /// </summary>
    public bool removeRepresentationOrDestroyNode(string nodeID, bool immediate = false)
    {
        BigMapGraphNode node = getNode(nodeID);
        if (node == null)
            return false;
        nodes.Remove(node);
        if (node.isSelected())
            node.setSelected(false);
        Singleton<EntityManager>.Instance.removeEntity(node);
        if (immediate)
            Object.DestroyImmediate(node.gameObject);
        else
            Object.Destroy(node.gameObject);
        return true;
    }

    /// <summary>The node with that ID takes info (BigMapGraphNode.updateNode). False when there is none.</summary>
    public bool updateNodeById(string nodeID, BigMapNodeInfo info)
    {
        BigMapGraphNode node = getNode(nodeID);
        if (node == null)
            return false;
        if (node.cell != info.cell)
            moveNode(node, info.cell);
        node.updateNode(info);
        return true;
    }

    /// <summary>The node on cell takes info (BigMapGraphNode.updateNode). False when the cell is empty.</summary>
    public bool updateNodeByCell(Point cell, BigMapNodeInfo info)
    {
        BigMapGraphNode node = getNode(cell);
        if (node == null)
            return false;
        node.updateNode(info);
        return true;
    }

    /// <summary>The node known as oldID is known as newID from now on.</summary>
    public void replaceNodeID(string oldID, string newID)
    {
        BigMapGraphNode node = getNode(oldID);
        if (node != null)
        {
            node.getBigMapNodeInfo().ID = newID;
            node.name = "Node " + newID;
        }
    }

    public BigMapNodeInfo getNodeInfo(string nodeID)
    {
        BigMapGraphNode node = getNode(nodeID);
        return node == null ? null : node.getBigMapNodeInfo();
    }

    public BigMapNodeInfo getNodeInfo(Point cell)
    {
        BigMapGraphNode node = getNode(cell);
        return node == null ? null : node.getBigMapNodeInfo();
    }

    public BigMapGraphNode getNode(string nodeID)
    {
        foreach (BigMapGraphNode node in nodes)
            if (node.getBigMapNodeInfo().ID == nodeID)
                return node;
        return null;
    }

    public BigMapGraphNode getNode(Point cell)
    {
        foreach (BigMapGraphNode node in nodes)
            if (node.getBigMapNodeInfo().cell == cell)
                return node;
        return null;
    }

    /// <summary>The nodes the map knows (a copy).</summary>
    public List<BigMapGraphNode> getNodes()
    {
        return new List<BigMapGraphNode>(nodes);
    }

    /// <summary>The sector index of a world-map cell.</summary>
    public static int sectorOf(Point cell)
    {
        return cell.gridSpaceToGridSpace(Constants.BIG_MAP_GRID_SPACE, Constants.BIG_MAP_SECTOR_GRID_SPACE).cellToIndx(Constants.BIG_MAP_SECTOR_GRID_SPACE);
    }

    private static bool isLocal(BigMapNodeInfo info)
    {
        return info.ID != null && info.ID.StartsWith("-");
    }

    private static void moveNode(BigMapGraphNode node, Point cell)
    {
        node.setCell(cell);
        node.setPos(GridExtensions.gridSpaceToWorldSpace(cell, Constants.BIG_MAP_GRID_SPACE));
    }

    /// <summary>
    /// A destroyed camp turns back into a camp when its shield ends (BigMapGraphNode's TransformTo
    /// timer): the camp it becomes is the respawn model at the same level, on the same cell, under
    /// the same ID, ready at the end of the shield. Other nodes have none.
    /// </summary>
    private static BigMapNodeInfo respawnOf(BigMapNodeInfo info)
    {
        if (info.model.TID != TID.TID_BIG_MAP_NODE_PVE_DESTROYED)
            return null;
        BigMapNodeInfo other = new BigMapNodeInfo(info);
        BigMapNodeModel respawn = BaseModel<BigMapNodeModel>.getByTID(TID.TID_BIG_MAP_NODE_PVE_RESPAWN, info.model.Level);
        if (respawn != null)
            other.model = respawn;
        return other;
    }
}
