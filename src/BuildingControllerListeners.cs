/*
 * Holds a building controller's callback lists for can-build checks, selection, upgrade start and
 * finish, load finish, placement, removal and repair. Each list is created on its first add, so
 * while it is null, remove does nothing and execute returns early or returns true. Most lists run
 * from the last index to the first, but selection listeners run first to last. The boolean lists
 * stop at the first listener that returns false. The two InXSeconds methods defer execution
 * through the global time planner and read the controller's state again when the timer fires.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingControllerListeners : IListener {
	
	public delegate bool CanBuildListener(bool var);
	public delegate bool SelectedListener(bool var);
	public delegate void StartUpgradeListener();
	public delegate void FinishUpgradeListener(bool finishOk);
	
	public delegate void FinishLoadListener(bool finishOk);
	public delegate void BuildingLeftInARightPosition();
	public delegate void StartRemoveListener();
	public delegate void FinishRemoveListener();
	public delegate void StartRepairListener();
	public delegate void FinishRepairListener();
	
	
	/// <summary>
	/// Used only by the deferred executions, to read the current can-build and selection state.
	/// </summary>
	private BattleMapEntityController _battleMapEntityController;
	private List<CanBuildListener> _canBuildListeners;
	private List<BuildingLeftInARightPosition> _buildingLeftInARightPosition;
	private List<SelectedListener> _selectedListeners;

	private List<StartUpgradeListener> _startUpgradeListeners;
	private List<FinishUpgradeListener> _finishUpgradeListeners;
	
	private List<FinishLoadListener> _finishLoadListener;
	
	private List<StartRemoveListener> _startRemoveListeners;
	private List<FinishRemoveListener> _finishRemoveListeners;
	
	private List<StartRepairListener> _startRepairListeners;
	private List<FinishRepairListener> _finishRepairListeners;
	 
	public BuildingControllerListeners (BattleMapEntityController buildingController)
	{
		_battleMapEntityController = buildingController;
	}
	
	
	
	#region CanBuildListeners
	
	
	
    /// <summary>
    /// Adds the can build listener.
    /// </summary>
    /// <param name="newListener">New listener.</param>
	public void addCanBuildListener(CanBuildListener newListener, int priority = 1){
		// A missing or empty list is rebuilt, and the listener goes in as the only entry whatever
		// priority was passed.
		if(_canBuildListeners == null || (_canBuildListeners != null && _canBuildListeners.Count == 0)){
			_canBuildListeners = new List<CanBuildListener> ();
			priority = 0;
			_canBuildListeners.Add (newListener);
			return;
		}
		// A priority above the count is lowered. For example, with 3 entries a priority of 5
		// becomes 2, and the listener is inserted before the current last one. A priority equal to
		// the count appends.
		if(priority > _canBuildListeners.Count){
			priority = _canBuildListeners.Count - 1;
		}
		_canBuildListeners.Insert (priority, newListener);
	}
	
	public void removeCanBuildListener(CanBuildListener listener){
		if(_canBuildListeners == null){
			return;
		}
		
		_canBuildListeners.Remove (listener);
	}
	
	public bool executeCanBuildListeners(bool canBuild){
		if(_canBuildListeners == null){
			return true;
		}
		// Runs from the highest index down. Any listener returning false stops the loop and makes
		// the result false, and an empty list yields true.
		for(int i = _canBuildListeners.Count - 1 ; i >= 0; --i){
			if(!_canBuildListeners [i] (canBuild)){
				return false;
			}
		}
	    return true;
	}
	
	public void executeCanBuildListenerInXSeconds(bool canBuild, float time){
		// Fires once after time seconds from the time planner (main thread), checking canBuild at that moment.
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), time, new InvokeTimeFinish(executeCBL), time);
	}
	
	private void executeCBL(){
		// canBuild is read when the timer fires, not when it was scheduled. The combined result is
		// discarded.
		executeCanBuildListeners(_battleMapEntityController.canBuild());
	}
	
	#endregion
	
	#region SelectedListeners
	
	
    /// <summary>
    /// Adds the selected listener.
    /// </summary>
    /// <param name="newListener">New listener.</param>
	public void addSelectedListener(SelectedListener newListener, int priority = 1){
		// As with can-build, an empty list puts the listener at index 0. Otherwise priority must
		// lie between 0 and the current count, because List.Insert throws outside that range.
		if(_selectedListeners == null || _selectedListeners.Count == 0){
			_selectedListeners = new List<SelectedListener> ();
			priority = 0;
		}
		_selectedListeners.Insert (priority, newListener);
	}

	public void removeSelectedListener(SelectedListener listener){
		if(_selectedListeners == null){
			return;
		}
		
		_selectedListeners.Remove (listener);
	}
	
	public bool executeSelectedListeners(bool selected){
		if(_selectedListeners == null){
			return true;
		}
		// Unlike the other lists, this one runs from the first index to the last, stopping at the
		// first false.
		for(int i = 0; i < _selectedListeners.Count; ++i){
	    	if(!_selectedListeners [i] (selected)){
				return false;
			}
	    }
		return true;
	}
	
	public void executeSelectedListenerInXSeconds(bool selected, float time){
		// Selection is set at once; the listeners run time seconds later from the time planner (main
		// thread) with the selection state at that time.
		_battleMapEntityController.setSelected(selected, 0);
		SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), time, new InvokeTimeFinish(executeSL), time);
	}
	
	private void executeSL(){
		// The selection state comes from the controller when the timer fires. The result is
		// discarded.
		executeSelectedListeners(_battleMapEntityController.isSelected());
	}
	
	#endregion
	
	
	#region Upgrade
	
	
	/// <summary>
	/// The upgrade lists append in order, and because execution runs backwards the most recently
	/// added listener is called first.
	/// </summary>
	public void addStartUpgradeListener(StartUpgradeListener newListener){
		if(_startUpgradeListeners == null){
			_startUpgradeListeners = new List<StartUpgradeListener> ();
		}
		_startUpgradeListeners.Add (newListener);
	}
	
	public void removeStartUpgradeListener(StartUpgradeListener listener){
		if(_startUpgradeListeners == null){
			return;
		}
		
		_startUpgradeListeners.Remove (listener);
	}
	
	public void executeStartUpgradeListener(){
		if(_startUpgradeListeners == null){
			return;
		}
		for(int i = _startUpgradeListeners.Count-1; i >=0 ; --i){
			_startUpgradeListeners[i] ();
		}
	}
	
	
	
	public void addFinishUpgradeListener(FinishUpgradeListener newListener){
		if(_finishUpgradeListeners == null){
			_finishUpgradeListeners = new List<FinishUpgradeListener> ();
		}
		_finishUpgradeListeners.Add (newListener);
	}
	
	public void removeFinishUpgradeListener(FinishUpgradeListener listener){
		if(_finishUpgradeListeners == null){
			return;
		}
		
		_finishUpgradeListeners.Remove (listener);
	}
	
	public void executeFinishUpgradeListener(bool finishOk){
		if(_finishUpgradeListeners == null){
			return;
		}
		//Safe iteration
		for(int i = _finishUpgradeListeners.Count-1; i >=0 ; --i){
			// If a listener removes entries during the loop, indices past the new end are skipped
			// instead of being read.
			if(i< _finishUpgradeListeners.Count){
				_finishUpgradeListeners[i] (finishOk);
			}
		}
	}
	
	#endregion
	
	#region FinishLoad
	
	public void addFinishLoadListener(FinishLoadListener newListener){
		if(_finishLoadListener == null){
			_finishLoadListener = new List<FinishLoadListener> ();
		}
		_finishLoadListener.Add (newListener);
	}
	
	public void removeFinishLoadListener(FinishLoadListener listener){
		if(_finishLoadListener == null){
			return;
		}
		
		_finishLoadListener.Remove (listener);
	}
	
	/// <summary>
	/// Runs every load listener, newest first, passing the same flag to each.
	/// </summary>
	public void executeFinishLoadListener(bool finishOk){
		if(_finishLoadListener == null){
			return;
		}
		for(int i = _finishLoadListener.Count-1; i >=0 ; --i){
			_finishLoadListener[i](finishOk);
		}
	}
	
	#endregion
	
	#region BuildingLeftInARightPosition

    /// <summary>
    /// Adds the building left in A right position listener.
    /// </summary>
	public void addBuildingLeftInARightPositionListener(BuildingLeftInARightPosition newListener, int priority = 1){
		// Same ordering rules as the selection list: priority must lie between 0 and the count,
		// except that an empty list resets it to 0.
		if(_buildingLeftInARightPosition == null || _buildingLeftInARightPosition.Count == 0){
			_buildingLeftInARightPosition = new List<BuildingLeftInARightPosition> ();
			priority = 0;
		}
		_buildingLeftInARightPosition.Insert (priority, newListener);
	}

	public void removeBuildingLeftInARightPositionListener(BuildingLeftInARightPosition listener){
		if(_buildingLeftInARightPosition == null){
			return;
		}
		
		_buildingLeftInARightPosition.Remove (listener);
	}
	
	/// <summary>
	/// Calls every placement listener from the last to the first. It has no way to stop early and
	/// always returns true.
	/// </summary>
	public bool executeBuildingLeftInARightPositionListeners(){
		if(_buildingLeftInARightPosition == null){
			return true;
		}
		for(int i = _buildingLeftInARightPosition.Count - 1 ; i >= 0; --i){
			_buildingLeftInARightPosition [i] ();
		}
	    return true;
	}
	#endregion
	#region BuildingRemove
	
	/// <summary>
	/// The removal lists append in order and run newest first, like the upgrade lists.
	/// </summary>
	public void addStartRemoveListener(BuildingControllerListeners.StartRemoveListener newListener){
		if(_startRemoveListeners == null){
			_startRemoveListeners = new List<BuildingControllerListeners.StartRemoveListener> ();
		}
		_startRemoveListeners.Add (newListener);
	}
	public void addFinishRemoveListener(BuildingControllerListeners.FinishRemoveListener listener){
		if(_finishRemoveListeners == null){
			_finishRemoveListeners = new List<BuildingControllerListeners.FinishRemoveListener> ();
		}
		_finishRemoveListeners.Add(listener);
	}
	
	
	public void executeStartRemoveListener(){
		if(_startRemoveListeners == null){
			return;
		}
		for(int i = _startRemoveListeners.Count-1; i >=0 ; --i){
			_startRemoveListeners[i] ();
		}
	}
	public void executeFinishRemoveListener(){
		if(_finishRemoveListeners == null){
			return;
		}
		for(int i = _finishRemoveListeners.Count-1; i >=0 ; --i){
			_finishRemoveListeners[i] ();
		}
	}
	
	public void removeStartRemoveListener(BuildingControllerListeners.StartRemoveListener listener){
		if(_startRemoveListeners == null){
			return;
		}
		
		_startRemoveListeners.Remove (listener);
	}
	public void removeFinishRemoveListener(BuildingControllerListeners.FinishRemoveListener listener){
		if(_finishRemoveListeners == null){
			return;
		}
		
		_finishRemoveListeners.Remove (listener);
	}
	
	#endregion
	
	
	#region BuildingRepair
	
	public void addStartRepairListener(BuildingControllerListeners.StartRepairListener newListener){
		if(_startRepairListeners == null){
			_startRepairListeners = new List<BuildingControllerListeners.StartRepairListener> ();
		}
		_startRepairListeners.Add (newListener);
	}
	public void addFinishRepairListener(BuildingControllerListeners.FinishRepairListener listener){
		if(_finishRepairListeners == null){
			_finishRepairListeners = new List<BuildingControllerListeners.FinishRepairListener> ();
		}
		_finishRepairListeners.Add(listener);
	}
	
	
	/// <summary>
	/// The repair lists follow the same rules as the removal lists: lazy creation, append on add
	/// and newest-first execution.
	/// </summary>
	public void executeStartRepairListener(){
		if(_startRepairListeners == null){
			return;
		}
		for(int i = _startRepairListeners.Count-1; i >=0 ; --i){
			_startRepairListeners [i] ();
		}
	}
	public void executeFinishRepairListener(){
		if(_finishRepairListeners != null){
			for(int i = _finishRepairListeners.Count-1; i >=0 ; --i){
				_finishRepairListeners[i] ();
			}
		}
	}
	
	public void removeStartRepairListener(BuildingControllerListeners.StartRepairListener listener){
		if(_startRepairListeners != null){
			_startRepairListeners.Remove (listener);
		}
	}
	public void removeFinishRepairListener(BuildingControllerListeners.FinishRepairListener listener){
		if(_finishRepairListeners != null){
			_finishRepairListeners.Remove (listener);
		}
	}
	
	#endregion
}
