using System.Collections.Generic;
using UnityEngine;
using GarnoVik.Game;

/// <summary>
/// The village's touches on its entities. A tap selects the building, trap or clearable scenery
/// under the finger (showing its name, level and buttons) or, on empty ground, clears the
/// selection. A drag that starts on the selected building, trap or wall group moves it in whole
/// tiles; on release a free spot keeps the new place (sent to the server as MoveBuilding) and a
/// taken one sends it back. A new building being placed is dragged the same way and stays
/// selected until it is placed or given up.
/// </summary>
public class TouchOnBattleMapEntity : TouchDelegate
{
    private const float TAP_PIXELS = 15f;
    private const int TILE = 4;

    private BattleMapGameEntity _selected;
    private MultipleWallsSelection _walls;
    private bool _blockedInMap = true;

    private bool _moving;
    private Vector2 _touchStart;
    private Point _touchStartCell;
    private Point _entityStartCell;
    private List<Point> _wallsStartCells;
    private Point _wallsStep;

    public override bool onTouchBegan(TouchData[] touch, TouchController.TouchState state, int numberTouches)
    {
        _touchStart = touch[0].position;
        if (numberTouches != 1 || !hasSelection() || Singleton<GUIManager>.Instance.isSomePopUpOpen())
            return false;
        Point cell = cellAt(touch[0].position);
        if (!isOnSelection(cell))
            return false;
        startMoving(cell);
        return true;
    }

    public override bool onTouchMoved(TouchData[] touch, TouchController.TouchState state, int numberTouches)
    {
        if (!_moving)
            return false;
        moveTo(cellAt(touch[0].position));
        return true;
    }

    public override bool onTouchReleased(TouchData[] touch, TouchController.TouchState state, int numberTouches)
    {
        if (_moving)
        {
            finishMoving();
            return true;
        }
        if (numberTouches != 1 || Vector2.Distance(_touchStart, touch[0].position) > TAP_PIXELS || Singleton<GUIManager>.Instance.isSomePopUpOpen())
            return false;
        // A new building being placed keeps the selection until it is placed or given up.
        if (hasSelection() && _selected.getController().isPreCreating())
            return true;
        BattleMapGameEntity entity = entityAt(cellAt(touch[0].position));
        if (entity == null)
        {
            unselectAll();
            return false;
        }
        setEntitySelect(entity);
        onEntityTick();
        return true;
    }

    #region selection

    /// <summary>Selects entity (null: nothing), letting go of the one selected before.</summary>
    public void setEntitySelect(BattleMapGameEntity entity)
    {
        if (hasSelection() && _selected == entity)
        {
            _blockedInMap = !entity.getController().isPreCreating();
            return;
        }
        unselectAll();
        if (entity == null)
            return;
        // A collector with resources waiting collects them instead of being selected.
        if (!entity.getController().setSelected(true))
            return;
        _selected = entity;
        _blockedInMap = !entity.getController().isPreCreating();
        checkWallSelector();
        GUIManager gui = Singleton<GUIManager>.Instance;
        gui.setEntity(entity);
        gui.showSharedNameText(entity, true);
        gui.showSharedLevelText(entity, true);
        gui.showSharedBuildingMoveArrow(entity, canMove(entity));
    }

    /// <summary>The selected entity was tapped (or just placed): its buttons show.</summary>
    public void onEntityTick()
    {
        if (hasSelection() && !_selected.getController().isPreCreating())
            Singleton<GUIManager>.Instance.showButtons(_selected);
    }

    public void unselectAll()
    {
        if (_moving)
            finishMoving();
        if (hasSelection())
        {
            GUIManager gui = Singleton<GUIManager>.Instance;
            if (_walls != null)
            {
                // A rotated selection keeps its new cells (MoveBuilding) or goes back to the last free ones.
                _walls.finishMovementAndRotation(true, Point.Zero());
                _walls.cancel();
            }
            _selected.getController().setSelected(false);
            gui.showSharedNameText(_selected, false);
            gui.showSharedLevelText(_selected, false);
            gui.showSharedBuildingMoveArrow(_selected, false);
            gui.hideButtons();
        }
        _selected = null;
        _walls = null;
    }

    /// <summary>false lets go of the selection (e.g. when the shop opens); true selects the last entity again.</summary>
    public void setBattleMapEntitySelection(bool selected)
    {
        if (!selected)
        {
            unselectAll();
            return;
        }
        if (hasSelection())
            _selected.getController().setSelected(true);
    }

    /// <summary>A selected wall starts a wall selection (one wall, grown by the expand button).</summary>
    public void checkWallSelector()
    {
        Wall wall = hasSelection() ? _selected as Wall : null;
        if (wall == null)
        {
            _walls = null;
            return;
        }
        if (_walls == null || !_walls.containWall(wall))
            _walls = new MultipleWallsSelection(wall);
    }

    public MultipleWallsSelection getWallsSelection()
    {
        return _walls;
    }

    /// <summary>Whether the selection's cells are marked taken on the map (the wall selection frees and takes them).</summary>
    public void setBuildingSelBlockedInMap(bool blocked)
    {
        _blockedInMap = blocked;
    }

    private bool hasSelection()
    {
        return _selected != null;
    }

    #endregion

    #region moving

    private void startMoving(Point cell)
    {
        _moving = true;
        _touchStartCell = cell;
        Singleton<TouchController>.Instance.setState(TouchController.TouchState.MOVING_BUILDING, true);
        Singleton<GUIManager>.Instance.hideButtons();
        if (isWallGroup())
        {
            _wallsStartCells = new List<Point>();
            foreach (Wall wall in _walls.getWallsSelected())
                _wallsStartCells.Add(copy(wall.getCell()));
            _wallsStep = Point.Zero();
            _walls.blockGrid(false);
            _blockedInMap = false;
            return;
        }
        _entityStartCell = copy(_selected.getCell());
        if (_blockedInMap)
        {
            Singleton<BattleMap>.Instance.map.unblockFromCenter(_selected);
            _blockedInMap = false;
        }
    }

    private void moveTo(Point cell)
    {
        Point step = new Point((cell.x - _touchStartCell.x) / TILE, (cell.y - _touchStartCell.y) / TILE);
        if (isWallGroup())
        {
            if (step != _wallsStep)
            {
                _walls.moveWalls(step - _wallsStep);
                _wallsStep = step;
            }
            return;
        }
        Point target = _entityStartCell + step * TILE;
        if (target == _selected.getCell())
            return;
        place(_selected, target);
        _selected.getController().setCanBuild(Singleton<BuildingManager>.Instance.checkIfCanBuild(_selected));
    }

    private void finishMoving()
    {
        _moving = false;
        bool placing = _selected.getController().isPreCreating();
        Singleton<TouchController>.Instance.setState(placing ? TouchController.TouchState.CREATING_BUILDING : TouchController.TouchState.NONE, true);
        if (isWallGroup())
        {
            finishMovingWalls();
            return;
        }
        if (placing)
            return;
        bool moved = _selected.getCell() != _entityStartCell;
        if (!Singleton<BuildingManager>.Instance.checkIfCanBuild(_selected))
        {
            place(_selected, _entityStartCell);
            moved = false;
        }
        _selected.getController().setCanBuild(true);
        Singleton<BattleMap>.Instance.map.blockFromCenter(_selected);
        _blockedInMap = true;
        if (moved)
            sendMoves(new List<BattleMapGameEntity> { _selected });
        _selected.getController().getListeners().executeBuildingLeftInARightPositionListeners();
        Singleton<GUIManager>.Instance.showButtons(_selected, true);
    }

    private void finishMovingWalls()
    {
        List<Wall> walls = _walls.getWallsSelected();
        bool moved = _wallsStep != Point.Zero();
        if (!_walls.moveWallsRelease())
        {
            for (int i = 0; i < walls.Count; i++)
                place(walls[i], _wallsStartCells[i]);
            moved = false;
        }
        _walls.finishMovementAndRotation(true, Point.Zero());
        if (moved)
            sendMoves(new List<BattleMapGameEntity>(_walls.getWallsSelectedGameEntities()));
        Singleton<GUIManager>.Instance.showButtons(_selected, true);
    }

    private static void place(BattleMapGameEntity entity, Point cell)
    {
        entity.setCell(cell);
        entity.updatePosFromCell(Constants.BATTLE_MAP_GRID_SPACE);
        entity.updateCenter();
    }

    /// <summary>Tells the server the new cells: [{"i":id,"x":x,"y":y},...].</summary>
    private static void sendMoves(List<BattleMapGameEntity> entities)
    {
        SimpleJSON.JSONArray array = new SimpleJSON.JSONArray();
        foreach (BattleMapGameEntity entity in entities)
        {
            SimpleJSON.JSONNode node = SimpleJSON.JSONNode.Parse("{}");
            node["i"].AsInt = entity.getID();
            node["x"].AsInt = entity.getCell().x;
            node["y"].AsInt = entity.getCell().y;
            array.Add(node);
        }
        Client.sendCmd(CMD.MoveBuilding, array.ToString());
    }

    #endregion

    private bool isWallGroup()
    {
        return _walls != null && _walls.getWallsSelected().Count > 1;
    }

    private static bool canMove(BattleMapGameEntity entity)
    {
        TID tid = entity.getCommonModel().getTID();
        return PathFinderExtensions.isAnyBuilding(tid) || PathFinderExtensions.isAnyTrap(tid);
    }

    private bool isOnSelection(Point cell)
    {
        if (!canMove(_selected))
            return false;
        if (isWallGroup())
        {
            foreach (Wall wall in _walls.getWallsSelected())
                if (covers(wall, cell))
                    return true;
            return false;
        }
        return covers(_selected, cell);
    }

    private static bool covers(BattleMapGameEntity entity, Point cell)
    {
        Point at = entity.getCell();
        return TileUtils.cellInCellGroupEqual(cell.x, cell.y, at.x, at.y, entity.getWidth() - 1, entity.getHeight() - 1);
    }

    /// <summary>The building, trap or clearable scenery covering cell, in that order, or null.</summary>
    private static BattleMapGameEntity entityAt(Point cell)
    {
        BattleMap map = Singleton<BattleMap>.Instance;
        Building building = map.getBuildingAtCell(cell);
        if (building != null)
            return building;
        foreach (Trap trap in map.getAllTraps())
            if (covers(trap, cell))
                return trap;
        foreach (EnvironmentEntity env in map.getEnvEntities())
            if (env.envModel.Interactuable && covers(env, cell))
                return env;
        return null;
    }

    private static Point cellAt(Vector2 screenPos)
    {
        Vector2 world = Camera.main.ScreenToWorldPoint(screenPos);
        return GridExtensions.worldSpaceToGridSpace(world, Constants.BATTLE_MAP_GRID_SPACE);
    }

    private static Point copy(Point p)
    {
        return new Point(p.x, p.y);
    }
}
