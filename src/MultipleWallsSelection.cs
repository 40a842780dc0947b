/*
 * Keeps a group of walls selected together so they can be grown across joined neighbours, rotated,
 * moved and placed as one. The constructor starts the group from one wall, and expandSelection
 * pulls in walls touching the extended sides of the selected ones. rotateSelection and moveWalls
 * shift every wall, then recheck whether the whole group can be built there. _lastCanBuild holds
 * the latest result and decides whether the grid is blocked. _lastCorrectPos keeps the last
 * buildable cells, in the same order as _wallsSelected, so finishRotation can either send the new
 * cells as a MoveBuilding command or put the walls back.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MultipleWallsSelection
{
	private List<Wall> _wallsSelected;
	/// <summary>
	/// Stays null until some wall qualifies or updateWallsCanBeUpgraded runs, so its getter can
	/// return null.
	/// </summary>
	private List<Wall> _wallsSelectedCanBeUpgraded;

	private IList<BattleMapGameEntity> _wallSeletedBattleMapEntities;

	private bool _lastCanBuild = true;

	/// <summary>
	/// Null outside a move or rotation; finishMovementAndRotation clears it and rotateSelection or
	/// expandSelection recreate it.
	/// </summary>
	private List<Point> _lastCorrectPos;

    private BlockWallHelper _blockWall;

    private bool _rotate;

	public MultipleWallsSelection( Wall wall )
	{
        _wallsSelected = new List<Wall>();
		_wallSeletedBattleMapEntities = new List<BattleMapGameEntity>();
		_wallsSelected.Add( wall );
		_wallSeletedBattleMapEntities.Add( wall );

        _blockWall = new BlockWallHelper();

        addToCanBeUpgradedIfCan( wall );
	}

    /// <summary>
    /// Visits the walls from last to first. For each side the wall's logic reports as extended, it
    /// looks one wall-length away, using the first wall's height for top and bottom and its width
    /// for left and right. Each wall found there goes to the delegate; empty cells and non-wall
    /// buildings count as true. Walls appended during the loop sit above i and are not visited, so
    /// one pass reaches only neighbours of walls selected before the call.
    /// </summary>
    public bool checkWallsAnd(WallDelegate wallDelegate, bool stopIfFalse = false)
    {
        Point size = new Point(_wallsSelected[0].getWidth(), _wallsSelected[0].getHeight());
        Point neighbourCell = new Point();
		WallLogic wallLogic;
        for (int i = _wallsSelected.Count - 1; i >= 0; i--)
        {
			wallLogic = _wallsSelected[i].getWallLogic();
			
            //TOP
			if( wallLogic.isTopExtended() )
			{
	            neighbourCell = _wallsSelected[i].getCenterCell() + Point.Top() * size.y;
	            bool topCheck = checkWallsAndHelper( neighbourCell, wallDelegate );
	            if (!topCheck && stopIfFalse)
	            {
	                return topCheck;
	            }
			}

            //BOTTOM
			if( wallLogic.isBottomExtended() )
			{
		        neighbourCell = _wallsSelected[i].getCenterCell() + Point.Bottom() * size.y;
		        bool bottomCheck = checkWallsAndHelper( neighbourCell, wallDelegate );
		        if (!bottomCheck && stopIfFalse)
		        {
		            return bottomCheck;
		        }
			}

            //RIGHT
			if( wallLogic.isRightExtended() )
			{
		        neighbourCell = _wallsSelected[i].getCenterCell() + Point.Right() * size.x;
		        bool rightCheck = checkWallsAndHelper( neighbourCell, wallDelegate );
		        if (!rightCheck && stopIfFalse)
		        {
		            return rightCheck;
		        }
			}

            //LEFT
			if( wallLogic.isLeftExtended() )
			{
		        neighbourCell = _wallsSelected[i].getCenterCell() + Point.Left() * size.x;
		        bool leftCheck = checkWallsAndHelper( neighbourCell, wallDelegate );
		        if (!leftCheck && stopIfFalse)
		        {
		            return leftCheck;
		        }
			}
        }

        return true;
    }

    private bool checkWallsAndHelper(Point cell, WallDelegate wallDelegate, bool stopIfFalse = false)
    {
        Wall wall = Singleton<BattleMap>.Instance.getBuildingAtCell(cell) as Wall;

        if (wall != null)
        {
            return wallDelegate(wall, _wallsSelected.Contains(wall));
        }

        return true;
    }

    /// <summary>
    /// True when an extended side of a selected wall touches a wall outside the selection; the walk
    /// stops at the first one.
    /// </summary>
    public bool hasNeighboursUnselected()
    {
        return !checkWallsAnd(noContainUnregisterNeighbours, true);
    }

    private bool noContainUnregisterNeighbours(Wall wall, bool contain)
    {
        return contain ? true : _wallsSelected.Contains(wall);
    }

	/// <summary>
	/// If the walls were buildable before, their cells are released first, so the cells they leave
	/// are no longer blocked. The grid is blocked again only if the rotated layout passes.
	/// </summary>
	public void rotateSelection()
	{
		_rotate = true;
		List<Point> oldCellPos = new List<Point>();
		Point center = _wallsSelected[0].getCell();
		Point dist;

		if( _lastCorrectPos == null )
		{
			_lastCorrectPos = new List<Point>();
			
			for( int i = 0 ; i < _wallsSelected.Count ; ++i )
			{
				_lastCorrectPos.Add( _wallsSelected[i].getCell() );
			}
		}

		if( _lastCanBuild )
		{
			blockGrid( false );
			Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().setBuildingSelBlockedInMap(false);
		}

		for( int i = 0 ; i < _wallsSelected.Count ; ++i )
		{
			// Quarter turn about the first wall's cell. Example: centre (10,10) and a wall at
			// (14,10) give dist (-4,0), so the wall moves to (10 - 0, 10 + -4) = (10,6). A wall at
			// (10,14) moves to (14,10).
			dist = center - _wallsSelected[i].getCell();
			_wallsSelected[i].setCell( center.x - dist.y, center.y + dist.x );
			_wallsSelected[i].updatePosFromCell(Constants.BATTLE_MAP_GRID_SPACE);
			_wallsSelected[i].updateCenter();
		}

		_lastCanBuild = true;
		
		for (int i = _wallsSelected.Count - 1; i >= 0; --i)
		{
			// One failing wall makes the whole group unbuildable.
			_lastCanBuild &= Singleton<BuildingManager>.Instance.checkIfCanBuild(_wallsSelected[i]);
		}
		
		for (int i = _wallsSelected.Count - 1; i >= 0; --i)
		{
			_wallsSelected[i].getController().setCanBuild(_lastCanBuild);
			
			if (_lastCanBuild)
			{
				Singleton<BattleMap>.Instance.map.blockFromCenter(_wallsSelected[i], true);
			}
		}

		if( _lastCanBuild )
		{
			Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().setBuildingSelBlockedInMap(true);

			for( int i = _wallsSelected.Count - 1 ; i >= 0 ; --i )
			{
				// Only a buildable rotation updates the fallback cells; after a failed one they
				// still hold the last good layout.
				_lastCorrectPos[i] = _wallsSelected[i].getCell();
				_wallsSelected[i].getController().setSelected( true );
			}
		}
	}

	/// <summary>
	/// Marks all walls selected and restarts the fallback cells from the current layout. The name
	/// HUD shows the count before the wall name, e.g. "5X " followed by the name for five walls.
	/// </summary>
	public void expandSelection()
	{
        checkWallsAnd(expandSelection);

		_lastCorrectPos = new List<Point>();
		
		for (int i = 0; i < _wallsSelected.Count; i++)
		{
			_wallsSelected[i].getController().setSelected(true);
			_lastCorrectPos.Add( _wallsSelected[i].getCell() );
		}

		Singleton<GUIManager>.Instance.showSharedBuildingMoveArrow(_wallsSelected[0], false);
		BHUDName nameHUD = Singleton<GUIManager>.Instance.getCurrentSharedName();
		if (nameHUD != null)
		{
			nameHUD.setText(_wallsSelected.Count + "X " + TextModel.findByNameAndReplaceLbs(
				_wallsSelected[0].getCommonModel().getNameTID()));
		}
	}
    
    /// <summary>
    /// The Contains check done on each call keeps a wall joined to two selected walls from being
    /// added twice. Returning true means the walk never stops early.
    /// </summary>
    private bool expandSelection(Wall wall, bool contain)
    {
        if (!contain)
        {
            _wallsSelected.Add(wall);
            addToCanBeUpgradedIfCan(wall);

            _wallSeletedBattleMapEntities.Add(wall);
        }

        return true;
    }

    private void expandSelectionAddWall(Wall wall)
    {
        _wallsSelected.Add(wall);
        addToCanBeUpgradedIfCan(wall);
    }

	public void cancel()
	{
		for( int i = _wallsSelected.Count - 1 ; i >= 0 ; --i )
		{
			_wallsSelected[i].getController().setSelected(false);
		}
	}

	public void blockGrid( bool block )
	{
		Map map = Singleton<BattleMap>.Instance.map;
		
		for( int i = _wallsSelected.Count - 1 ; i >= 0 ; --i )
		{
			if( block )
			{
				map.blockFromCenter( _wallsSelected[i] );
			}
			else
			{
                map.unblockFromCenter(_wallsSelected[i]);
			}
		}
		
		if( _lastCanBuild )
		{
			for( int i = _wallsSelected.Count - 1 ; i >= 0 ; --i )
			{
				_wallsSelected[i].getController().setSelected( true );
			}
		}

		Singleton<BattleMap>.Instance.recreateSpawnProtectionArea();
	}

	//Return if it can be build in the position
	public bool moveWalls( Point toNewCell )
	{
		Point newPos;

        for (int i = _wallsSelected.Count - 1; i >= 0; i--)
        {
            // Each unit of toNewCell shifts a wall by 4 cells, e.g. (1,0) moves cell (10,10) to
            // (14,10). finishMovementAndRotation adds its offset without this factor.
            newPos = _wallsSelected[i].cell + toNewCell * 4;
            _wallsSelected[i].setCell( newPos );
            _wallsSelected[i].updatePosFromCell(Constants.BATTLE_MAP_GRID_SPACE);
            _wallsSelected[i].updateCenter();
		}

        _lastCanBuild = true;

        for (int i = _wallsSelected.Count - 1; i >= 0; --i)
        {
            _lastCanBuild &= Singleton<BuildingManager>.Instance.checkIfCanBuild(_wallsSelected[i]);
        }

        for (int i = _wallsSelected.Count - 1; i >= 0; --i)
        {
            _wallsSelected[i].getController().setCanBuild(_lastCanBuild);
        }

        return _lastCanBuild;
	}

	/// <summary>
	/// Rechecks the group where it stands and, if it passes, stores those cells as the fallback.
	/// Once _lastCorrectPos is null, nothing is stored.
	/// </summary>
	public bool moveWallsRelease()
	{
        _lastCanBuild = true;
        
        for (int i = _wallsSelected.Count - 1; i >= 0; --i)
        {
            _lastCanBuild &= Singleton<BuildingManager>.Instance.checkIfCanBuild(_wallsSelected[i]);
        }

        for (int i = _wallsSelected.Count - 1; i >= 0; --i)
        {
            _wallsSelected[i].getController().setCanBuild(_lastCanBuild);
        }

        if (_lastCanBuild)
        {
            for (int i = _wallsSelected.Count - 1; i >= 0; i--)
            {
				if( _lastCanBuild && _lastCorrectPos != null )
				{
	            	_lastCorrectPos[i] = _wallsSelected[i].getCell();
				}
            }
        }

        return _lastCanBuild;
	}

	/// <summary>
	/// Placing the walls blocks the grid and shows them as buildable even when a check failed,
	/// unless a rotation will put them back.
	/// finishRotation then either sends the new cells or puts the walls back, and only after a
	/// rotation.
	/// </summary>
	public bool finishMovementAndRotation( bool selectCancel, Point moveToCell )
	{
        _lastCanBuild = true;

		for( int i = _wallsSelected.Count - 1 ; i >= 0 ; --i )
		{
            CSTransform.setZ(_wallsSelected[i].transform, 0);

            if (!selectCancel)
            {
                _wallsSelected[i].setCell(_wallsSelected[i].cell + moveToCell);
                _wallsSelected[i].updatePosFromCell(Constants.BATTLE_MAP_GRID_SPACE);
                _wallsSelected[i].updateCenter();
            }

            // Only buildings and traps are checked; any other type leaves _lastCanBuild true.
            if (_wallsSelected[i].getCommonModel().getTID().isAnyBuilding() || _wallsSelected[i].getCommonModel().getTID().isAnyTrap())
            {
                _lastCanBuild &= Singleton<BuildingManager>.Instance.checkIfCanBuild(_wallsSelected[i]);
            }
		}

        for (int i = _wallsSelected.Count - 1; i >= 0; --i)
        {
            _wallsSelected[i].getController().setCanBuild(true);
        }

        if (_lastCanBuild || !_rotate)
        {
            blockGrid( true );
        }
        Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().setBuildingSelBlockedInMap( true );
        finishRotation(_lastCanBuild);

        _lastCorrectPos = null;
        return _lastCanBuild;
	}

    /// <summary>
    /// Does nothing unless a rotation is in progress. On a failed check the fallback cells are
    /// written back, and finishMovementAndRotation(false, Point.Zero()) refreshes positions and
    /// rechecks. Because _rotate is cleared only at the end, that nested call passes through
    /// finishRotation again with the restored layout.
    /// </summary>
    public void finishRotation(bool canBuild)
	{
        if (!_rotate)
            return;

        _lastCanBuild = canBuild;

		if( _lastCanBuild )
		{
			blockGrid(true);
            
            GarnoVik.Game.CMD cmd = GarnoVik.Game.CMD.MoveBuilding;
            
            // One object per wall from last to first, of the form {"i":7,"x":12,"y":8} for a wall
            // with ID 7 at cell (12,8).
            SimpleJSON.JSONArray array = new SimpleJSON.JSONArray();
            for (int i = getWallsSelected ().Count - 1; i >= 0; --i)
            {
                SimpleJSON.JSONNode node = SimpleJSON.JSONNode.Parse("{}");
                node["i"].AsInt = getWallsSelected()[i].getID();
                node["x"].AsInt = getWallsSelected()[i].cell.x;
                node["y"].AsInt = getWallsSelected()[i].cell.y;
                array.Add(node);
            }

            GarnoVik.Game.Client.sendCmd(cmd, array.ToString());
		}
		else
		{
	        for (int i = 0; i < _wallsSelected.Count; i++)
	        {
	            _wallsSelected[i].setCell( _lastCorrectPos[i] );
	        }

	        finishMovementAndRotation(false, Point.Zero() );
	    }

        _rotate = false;
    }

    private void addToCanBeUpgradedIfCan(Wall wall)
    {
        // A wall qualifies when it is below its last level and its next level needs a main base
        // level no higher than the current one. Example: level 3 of 5, next level needing 4, main
        // base at 4: added; with the main base at 3 it is not.
        int townHallLvl = Singleton<BuildingManager>.Instance.getMainBaseLevel();
		if (wall.getCommonModel().getLastLevel().getLevel() != wall.getCommonModel().getLevel() &&
		    wall.getCommonModel().getNextLevel().getTHLevel() <= townHallLvl)
        {
			if (_wallsSelectedCanBeUpgraded == null)
			{
                _wallsSelectedCanBeUpgraded = new List<Wall>();
            }
			
			_wallsSelectedCanBeUpgraded.Add(wall);
		}
	}

	/// <summary>
	/// Rebuilds from scratch, so the list is non-null afterwards even when empty, and it is in
	/// reverse selection order.
	/// </summary>
	public void updateWallsCanBeUpgraded()
	{
        _wallsSelectedCanBeUpgraded = new List<Wall>();
		
		for( int i = _wallsSelected.Count - 1 ; i >= 0 ; --i )
		{
            addToCanBeUpgradedIfCan(_wallsSelected[i]);
		}
	}

	public Wall getFirtsWall()
	{
		return _wallsSelected[0];
	}
	
	/// <summary>
	/// Returns the list itself, so changes made by callers change the selection.
	/// </summary>
	public List<Wall> getWallsSelected()

	{
		return _wallsSelected;
	}
	
	public List<Wall> getWallsSelectedCanBeUpgraded()

	{
		return _wallsSelectedCanBeUpgraded;
	}
	
	public IList<BattleMapGameEntity> getWallsSelectedGameEntities()

	{
		return _wallSeletedBattleMapEntities;
	}

	public bool containWall( Wall wall )
	{
		return _wallsSelected.Contains( wall );
	}

    public delegate bool WallDelegate(Wall wall, bool alreadyInList);
}
