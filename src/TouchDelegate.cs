/*
 * Holds single pointer readings and the base class for touch listeners. TouchData stores an id, a
 * screen position and one of three phases. TouchDelegate components register with TouchController
 * when enabled for the current scene, then receive began, moved and released events, returning
 * true to stop lower-priority listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TouchData
{
    public int buttonId;
    public Vector2 position;
    
    public TouchPhase phase;
    public enum TouchPhase
    {
        Began = 0,
        Moved,
        Release,
        Size
    }

    public TouchData(int buttonId, Vector2 position, TouchPhase phase)
    {
        this.buttonId = buttonId;
        this.position = position;
        this.phase = phase;
    }
    
    public TouchData(Touch touch)
    {
        buttonId = touch.fingerId;
        position = touch.position;
        phase = fromPhaseUnityToPhase(touch.phase);
    }

    public TouchData()
    {
    }
    
    /// <summary>
    /// Stationary becomes Moved and Canceled becomes Release; any other phase maps to Size, which
    /// TouchController raises no event for.
    /// </summary>
    public static TouchPhase fromPhaseUnityToPhase(UnityEngine.TouchPhase phase)
    {
        switch (phase)
        {
            case UnityEngine.TouchPhase.Began: return TouchData.TouchPhase.Began;
            case UnityEngine.TouchPhase.Moved:
            case UnityEngine.TouchPhase.Stationary: return TouchData.TouchPhase.Moved;
            case UnityEngine.TouchPhase.Ended:
            case UnityEngine.TouchPhase.Canceled: return TouchData.TouchPhase.Release;
            default: return TouchData.TouchPhase.Size;
        }
    }

    override public string ToString()
    {
        return "Touch: id " + buttonId + " Pos: " + position + " Phase " + phase;
    }
}

public abstract class TouchDelegate : MonoBehaviour
{
	public TouchController.Priority _priority;
	public bool _always; //if it is false, it depends on the scene
	public List<EScene> _whenBattleField;

	/// <summary>
	/// When neither _always is set nor the current scene's open mode is listed, the object is
	/// deactivated and not registered.
	/// </summary>
	public virtual void init()
	{
		if( _always || _whenBattleField.Contains( Singleton<SceneManager>.Instance.getCurScene().getOpenMode() ) )
		{
			Singleton<TouchController>.Instance.addListener(this);
			gameObject.SetActive( true );
		}
		else
		{
			gameObject.SetActive( false );
		}
	}

	public TouchController.Priority getPriority()
	{
		return _priority;
	}

    public abstract bool onTouchBegan(TouchData[] touch, TouchController.TouchState state, int numberTouches);
    public abstract bool onTouchMoved(TouchData[] touch, TouchController.TouchState state, int numberTouches);
    public abstract bool onTouchReleased(TouchData[] touch, TouchController.TouchState state, int numberTouches);
}
