/*
 * Reads touch input each frame and hands it to registered TouchDelegate listeners, lowest Priority
 * value first, until one reports the event as handled. Update copies accepted touches into the
 * reused _touches array through getTouch. It then dispatches began, moved and released events in
 * that order, each at most once per frame, with the whole array and its count. The component also
 * keeps a touch state with one step of history and the time of the last accepted touch. It turns
 * itself off while a map scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TouchController : Singleton<TouchController>
{
    /// <summary>
    /// Sets the size of _touches in Start; extra touches in a frame are skipped, and later changes
    /// have no effect.
    /// </summary>
    public int _maxFingers = 3;
	
	public TouchCameraInertiaTest _cameraObject;
	/// <summary>
	/// Listeners are kept in ascending order of this value, so UNITY_DEBUG_GUI at -1 gets events
	/// before GUI, and MAP gets them last.
	/// </summary>
	public enum Priority
	{
		UNITY_DEBUG_GUI = -1,
		GUI = 0,
		BUILDING,
		GRID,
		SPAWN,
		CAMERA,
		BUILDING_EDITOR,
		GRID_EDITOR,
        MAP
	}

	public enum TouchState
	{
		NONE = 0,
		GUI,
        GUI_IN_MAP,
        CREATING_BUILDING,
		MOVING,
        ZOOMING,
        MOVING_BUILDING,
		SIZE
	}

	public TouchState _lastState;
	public TouchState _state;
    
	public List<TouchDelegate> _touchDelegates;
    private List<TouchData> _inputs;
	private Vector3 _tempVector3;
	private int _numFingers;
	private int _finger;
	private bool _finishFor = false;
    /// <summary>
    /// Reused every frame, so entries at or above _index may hold data from earlier frames;
    /// listeners get _index as the count of valid entries.
    /// </summary>
    private TouchData[] _touches;
    private int _index;
	private float _zoomSimulation;
	private float _zoomSimulationTimer;

    bool mouseScrollWheelEnabled = true;

	private bool existTouchBegan;
	private bool existTouchMove;
	private bool existTouchRelease;

	private double _lastGameTouchTS;

	private TouchOnBigMap _touchOnBigmap;
	private TouchOnBattleMapEntity _touchOnBattleMapEntity;

    void Start()
    {
        _inputs = new List<TouchData>();
		UnityEngine.Input.multiTouchEnabled = true;

        _touches = new TouchData[_maxFingers];

        for (int i = 0; i < _maxFingers; ++i)
        {
            _touches[i] = new TouchData();
        }

        // Disabled while a map or battle map scene loads and enabled once it has loaded; loading
        // the quest scene disables it.
        Singleton<SceneManager>.Instance.OnMapSceneStartLoading += onSceneMapStartLoading;
        Singleton<SceneManager>.Instance.OnMapSceneWasLoaded += onSceneMapSceneWasLoaded;
        Singleton<SceneManager>.Instance.OnBattleMapSceneStartLoading += onSceneMapStartLoading;
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += onSceneMapSceneWasLoaded;
        Singleton<SceneManager>.Instance.OnQuestGuySceneWasLoaded += onQuestGuySceneWasLoaded;
    }

    /// <summary>
    /// Clears the listener list and lets each direct child re-register through TouchDelegate.init.
    /// Every child must carry a TouchDelegate component.
    /// </summary>
    public void init()
    {
        if (_touchDelegates == null)
        {
			_touchDelegates = new List<TouchDelegate>();
        }
        else
        {
            _touchDelegates.Clear();
        }
		
		foreach( Transform child in transform )
		{
			child.GetComponent<TouchDelegate>().init();
		}

		if( _cameraObject != null && _cameraObject.gameObject.activeSelf )
		{
			_cameraObject.init();
		}
    }

    public void onSceneMapStartLoading(IScene oldScene, IScene newScene)
    {
        enabled = false;
    }

    private void onQuestGuySceneWasLoaded()
    {
        enabled = false;
    }

    private void onSceneMapSceneWasLoaded()
    {
        enabled = true;
    }

	/// <summary>
	/// Looks the object up by name on first use and caches the component.
	/// </summary>
	public TouchOnBigMap getTouchOnBigMap()
	{
		if( _touchOnBigmap == null )
		{
			_touchOnBigmap = GameObject.Find("TouchOnBigMap").GetComponent<TouchOnBigMap>();
		}
		
		return _touchOnBigmap;
	}
	
	public TouchOnBattleMapEntity getTouchOnBattleMapEntity()
	{
		if( _touchOnBattleMapEntity == null )
		{
			_touchOnBattleMapEntity = GameObject.Find("TouchOnBattleMapEntity").GetComponent<TouchOnBattleMapEntity>();
		}
		
		return _touchOnBattleMapEntity;
	}

    void Update()
    {
		existTouchBegan = existTouchMove = existTouchRelease = false;

        // Returning here skips the timestamp, so _lastGameTouchTS marks the last frame in which a
        // touch was accepted.
        if (UnityEngine.Input.touchCount == 0)
        {
            return;
        }

		_numFingers = getTouch();
		
		if( _numFingers > 0 )
		{
			setLastGameTouchTS(SingletonEntity<GlobalTimePlanner>.Instance.nowSec());

			if( existTouchBegan )	{	touchesBegan();	}
			if( existTouchMove )	{	touchesMove();	}
			if( existTouchRelease )	{	touchesRelease();	}
		}
    }
    
	private int getTouch()
	{
		_index = _finger = 0;
		int count = UnityEngine.Input.touchCount;
		Touch touch;

		while( _finger < count && _index < _touches.Length )
		{
			touch = UnityEngine.Input.GetTouch(_finger);

			// && binds before ||, so a touch is accepted when its fingerId equals its position in
			// Unity's list, or when it is first in the list with fingerId 1. Example: ids [0,1]
			// are both taken; from ids [1,2] only the first is kept.
			if( _finger == 0 && touch.fingerId == 1 || touch.fingerId == _finger )
			{
				_touches[_index].buttonId = touch.fingerId;
				_touches[_index].position = touch.position;
				// Stationary counts as Moved, so a held finger raises a move event every frame.
				_touches[_index].phase = TouchData.fromPhaseUnityToPhase( touch.phase );
				
				existTouchBegan |= _touches[_index].phase == TouchData.TouchPhase.Began;
				existTouchMove |= _touches[_index].phase == TouchData.TouchPhase.Moved;
				existTouchRelease |= _touches[_index].phase == TouchData.TouchPhase.Release;
				
				_index++;
			}

			_finger++;
		}
		return _index;
	}

    /// <summary>
    /// Dispatches from _inputs instead: each phase is sent once, for the first entry with that
    /// phase, and only when getTouch2 has copied every current touch.
    /// </summary>
    private void Update2()
    {
        if (getTouch2())
        {
            _numFingers = _inputs.Count;
            _finishFor = false;
			for (int i = 0; i < _numFingers && !_finishFor; ++i)
			{
                if (_inputs[i].phase == TouchData.TouchPhase.Began)
                {
                    touchesBegan();
                    _finishFor = true;
                }
            }

            _finishFor = false;
            for (int i = 0; i < _numFingers && !_finishFor; ++i)
            {
                if (_inputs[i].phase == TouchData.TouchPhase.Moved)
                {
                    touchesMove();
                    _finishFor = true;
                }
            }

            _finishFor = false;
            for (int i = 0; i < _numFingers && !_finishFor; ++i)
            {
                if (_inputs[i].phase == TouchData.TouchPhase.Release)
                {
                    touchesRelease();
                    _finishFor = true;
                }
            }
        }
    }

    private bool getTouch2()
    {
        _inputs.Clear();
        if (UnityEngine.Input.touchCount == 0)
        {
            return false;
        }

        for (_finger = 0; _finger < UnityEngine.Input.touchCount; ++_finger)
        {
            if (_finger == 0)
            {
                if (UnityEngine.Input.GetTouch(0).fingerId == 1)
                {
                    if (UnityEngine.Input.GetTouch(_finger).fingerId == _finger)
                    {
                        _inputs.Add(new TouchData(UnityEngine.Input.GetTouch(_finger)));
                    }
                }
            }
        }

        if (UnityEngine.Input.touchCount == _inputs.Count)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The first listener to return true consumes the event, and later ones never see it.
    /// touchesMove and touchesRelease follow the same rule.
    /// </summary>
    private void touchesBegan()
    {
		for( int i = 0 ; i < _touchDelegates.Count ; ++i )
		{
			if( _touchDelegates[i].onTouchBegan( _touches, _state, _index ) )
			{
				return;
			}
		}
    }

    private void touchesMove()
    {
		for( int i = 0 ; i < _touchDelegates.Count ; ++i )
		{
			if( _touchDelegates[i].onTouchMoved( _touches, _state, _index ) )
			{
				return;
			}
		}
    }

    private void touchesRelease()
    {
		for( int i = 0 ; i < _touchDelegates.Count ; ++i )
		{
			if( _touchDelegates[i].onTouchReleased( _touches, _state, _index ) )
			{
				return;
			}
		}
    }

    /// <summary>
    /// Duplicates are ignored. The scan stops at the first listener with a higher priority value,
    /// so equal priorities keep registration order. Example: with GUI, BUILDING and CAMERA
    /// registered, GRID is inserted at index 2, before CAMERA.
    /// </summary>
    public void addListener(TouchDelegate touchDelegate)
    {
        if (_touchDelegates == null)
        {
            _touchDelegates = new List<TouchDelegate>();
        }

        if (_touchDelegates.Contains(touchDelegate))
        {
            return;
        }

        if (_touchDelegates.Count > 0)
        {
            int i = 0;
            for (; i < _touchDelegates.Count && touchDelegate.getPriority() >= _touchDelegates[i].getPriority(); ++i) { }
            _touchDelegates.Insert(i, touchDelegate);
        }
        else
        {
            _touchDelegates.Add(touchDelegate);
        }
    }

    int sortListenerByPriority(TouchDelegate t1, TouchDelegate t2)
    {
        return 0;
    }

	public double getLastGameTouchTS()
	{
		return _lastGameTouchTS;
	}
	
	public void setLastGameTouchTS( double lstGameTouch )
	{
		_lastGameTouchTS = lstGameTouch;
	}

    /// <summary>
    /// With overrideLastState false, the old _lastState is kept. Entering NONE also sets _lastState
    /// to NONE, so returnToLastState afterwards stays in NONE. Example: GUI then MOVING leaves
    /// _lastState at GUI.
    /// </summary>
    public void setState(TouchState newState, bool overrideLastState = true)
    {
        if (newState == _state)
        {
            return;
        }

        if (overrideLastState)
        {
            _lastState = _state;
        }

        _state = newState;

        if( _state == TouchState.NONE )
        {
            _lastState = _state;
        }
    }

    public TouchState getState()
    {
        return _state;
    }

	public TouchState getLastState()
	{
	    return _lastState;
	}

    /// <summary>
    /// _lastState is not changed, so calling this twice gives the same state.
    /// </summary>
    public void returnToLastState()
    {
		_state = _lastState;
    }

    /// <summary>
    /// Writes the left mouse button as one pointer with buttonId 0 at _index, returning 1 for a
    /// button event and 0 otherwise. For the wheel, the first tick sets the timer to now, so the
    /// difference is 0, the step is applied at once and the timer resets. Example: a final
    /// orthographic size of 10 becomes 9.4 for wheel up and 10.6 for wheel down.
    /// </summary>
    private int getMouse()
    {
        if (UnityEngine.Input.GetMouseButtonDown(0))
        {
            _touches[_index++] = new TouchData(0, UnityEngine.Input.mousePosition, TouchData.TouchPhase.Began);
			existTouchBegan = true;
            return 1;
        }
        else if (UnityEngine.Input.GetMouseButtonUp(0))
        {
            _touches[_index++] = new TouchData(0, UnityEngine.Input.mousePosition, TouchData.TouchPhase.Release);
			existTouchRelease = true;
			_zoomSimulation = 0;
			_zoomSimulationTimer = 0;
            return 1;
        }
        else if (UnityEngine.Input.GetMouseButton(0))
        {
            _touches[_index++] = new TouchData(0, UnityEngine.Input.mousePosition, TouchData.TouchPhase.Moved);
			existTouchMove = true;
            return 1;
        }else if( mouseScrollWheelEnabled && UnityEngine.Input.GetAxis("Mouse ScrollWheel") != 0f )
		{
			TouchCameraInertiaTest camera = Camera.main.GetComponent<TouchCameraInertiaTest>();

			if( _zoomSimulationTimer == 0 )
			{
				_zoomSimulationTimer = Time.timeSinceLevelLoad;
			}

			if( Time.timeSinceLevelLoad - _zoomSimulationTimer < .5f )
			{
				_zoomSimulationTimer = 0;
				_zoomSimulation = 0;
				float value;
				if( UnityEngine.Input.GetAxis("Mouse ScrollWheel") > 0 )
				{
					value = camera.getFinalOrtographicSize() - .6f;
					camera.adjustToLimits();
					_zoomSimulation++;
				}
				else
				{
					value = camera.getFinalOrtographicSize() + .6f;
					camera.adjustToLimits();
					_zoomSimulation--;
				}
				camera.setFinalOrtographicSize( value, false );
				camera.adjustToLimits();
			}
			else if( UnityEngine.Input.GetAxis("Mouse ScrollWheel") > 0 )
			{
				_zoomSimulation++;
			}
			else
			{
				_zoomSimulation--;
			}
		}

        return 0;
    }
    
    /// <summary>
    /// Gates only the wheel branch of getMouse.
    /// </summary>
    public void setMouseScrollWheelEnabled(bool enabled)
    {
        mouseScrollWheelEnabled = enabled;
    }

    /// <summary>
    /// Same mapping as getMouse, but it appends to _inputs with buttonId -1 and zooms by a step of
    /// 5 without calling adjustToLimits. It does not check mouseScrollWheelEnabled and also returns
    /// true for wheel input.
    /// </summary>
    private bool getMouse2()
    {
        if (UnityEngine.Input.GetMouseButtonDown(0))
        {
            _inputs.Add( new TouchData( -1, UnityEngine.Input.mousePosition, TouchData.TouchPhase.Began ) );
            return true;
        }
        else if (UnityEngine.Input.GetMouseButtonUp(0))
        {
            _inputs.Add( new TouchData( -1, UnityEngine.Input.mousePosition, TouchData.TouchPhase.Release ) );
			_zoomSimulation = 0;
			_zoomSimulationTimer = 0;
            return true;
        }
        else if (UnityEngine.Input.GetMouseButton(0))
        {
            _inputs.Add( new TouchData( -1, UnityEngine.Input.mousePosition, TouchData.TouchPhase.Moved ) );
            return true;
        }else if( UnityEngine.Input.GetAxis("Mouse ScrollWheel") != 0f )
		{
			TouchCameraInertiaTest camera = Camera.main.GetComponent<TouchCameraInertiaTest>();

			if( _zoomSimulationTimer == 0 )
			{
				_zoomSimulationTimer = Time.timeSinceLevelLoad;
			}

			if( Time.timeSinceLevelLoad - _zoomSimulationTimer < .5f )
			{
				_zoomSimulationTimer = 0;
				_zoomSimulation = 0;
				float value;
				if( UnityEngine.Input.GetAxis("Mouse ScrollWheel") > 0 )
				{
					value = camera.getFinalOrtographicSize() - 5;
					_zoomSimulation++;
				}
				else
				{
					value = camera.getFinalOrtographicSize() + 5;
					_zoomSimulation--;
				}
				camera.setFinalOrtographicSize( value, false );
			}
			else if( UnityEngine.Input.GetAxis("Mouse ScrollWheel") > 0 )
			{
				_zoomSimulation++;
			}
			else
			{
				_zoomSimulation--;
			}

            return true;
        }

        return false;
    }
}
