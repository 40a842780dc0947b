using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world map's selection: one node (a village or camp) and one moving item (a caravan or an
/// army on its way). A tap selects the node under it; on an empty cell it puts the move-base marker
/// there (MoveBaseSys.createMoveBaseSelectionNode) and selects it. Other scenes can
/// ask for a node by cell; when that node is not on the map yet it is selected as soon as it loads
/// (every node asks mayISelect when it is made).
/// </summary>
public class TouchOnBigMap : TouchDelegate
{
    private const float TAP_PIXELS = 15f;

    private readonly List<BigMapGraphNode> _nodes = new List<BigMapGraphNode>();
    private BigMapGraphNode _selectedNode;
    private Point _selectWhenLoads;
    private MovableItem _selectedMove;
    private Vector2 _touchStart;

    public override bool onTouchBegan(TouchData[] touch, TouchController.TouchState state, int numberTouches)
    {
        _touchStart = touch[0].position;
        return false;
    }

    public override bool onTouchMoved(TouchData[] touch, TouchController.TouchState state, int numberTouches)
    {
        return false;
    }

    public override bool onTouchReleased(TouchData[] touch, TouchController.TouchState state, int numberTouches)
    {
        if (numberTouches != 1 || Vector2.Distance(_touchStart, touch[0].position) > TAP_PIXELS)
            return false;
        Vector2 world = Camera.main.ScreenToWorldPoint(touch[0].position);
        Point cell = GridExtensions.worldSpaceToGridSpace(world, Constants.BIG_MAP_GRID_SPACE);
        if (nodeAt(cell) == null)
        {
            if (_selectedNode != null)
                removeNodeSelection(_selectedNode.cell);
            select(Singleton<DataPersistent>.Instance.getMainPlayer().getBigMapMoveBaseSys().createMoveBaseSelectionNode(world));
            return true;
        }
        selectNodeAt(cell);
        return true;
    }

    /// <summary>A node was made: it is known from now on, and selected if a selection waited for its cell.</summary>
    public void mayISelect(BigMapGraphNode node)
    {
        if (!_nodes.Contains(node))
            _nodes.Add(node);
        if (_selectWhenLoads != null && node.cell == _selectWhenLoads)
        {
            _selectWhenLoads = null;
            select(node);
        }
    }

    /// <summary>Selects the node at cell, or the node that loads there later.</summary>
    public void selectNodeAt(Point cell)
    {
        BigMapGraphNode node = nodeAt(cell);
        if (node == null)
        {
            _selectWhenLoads = cell;
            return;
        }
        select(node);
    }

    public void selectNodeWhenLoads(Point cell)
    {
        _selectWhenLoads = cell;
    }

    /// <summary>Clears the node selection when it is the node at cell (and a selection waiting for cell).</summary>
    public void removeNodeSelection(Point cell)
    {
        if (_selectWhenLoads != null && _selectWhenLoads == cell)
            _selectWhenLoads = null;
        if (_selectedNode != null && _selectedNode.cell == cell)
        {
            _selectedNode.setSelected(false);
            _selectedNode = null;
        }
    }

    public void selectMoveNow(MovableItem item)
    {
        if (_selectedMove != null && _selectedMove != item)
            _selectedMove.setSelected(false);
        _selectedMove = item;
        item.setSelected(true);
    }

    /// <summary>Clears the moving item's selection when it is the move moveID.</summary>
    public void removeMoveSelection(int moveID)
    {
        if (_selectedMove == null || _selectedMove.moveInfo.moveID != moveID)
            return;
        _selectedMove.setSelected(false);
        _selectedMove = null;
    }

    private void select(BigMapGraphNode node)
    {
        // A tap on the node selected shows its options again: they change when a move arrives there.
        if (_selectedNode == node && node.isSelected())
        {
            new PVEBigMapNodeSelected(node);
            return;
        }
        if (_selectedNode != null && _selectedNode != node)
            _selectedNode.setSelected(false);
        _selectedNode = node;
        node.setSelected(true);
    }

    private BigMapGraphNode nodeAt(Point cell)
    {
        _nodes.RemoveAll(n => n == null);
        foreach (BigMapGraphNode node in _nodes)
            if (node.cell == cell)
                return node;
        return null;
    }
}
