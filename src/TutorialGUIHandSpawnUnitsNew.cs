using UnityEngine;
using Cocos2D;

/// <summary>
/// The hand showing how to spawn units, in a loop: it fades in on the unit's icon and taps it,
/// moves by _mapOffset onto the battlefield and taps there _tapsOnMap times, fades out, and starts
/// again after _delayRepeat. finishAnimation stops the loop; a step already queued does nothing
/// after it.
/// </summary>
public class TutorialGUIHandSpawnUnitsNew : TutorialGUI
{
	public float _delayStartFade;
	public float _timeTapping;
	public float _moveTime = 1f;
	public Vector3 _mapOffset;
	public int _tapsOnMap = 3;
	public float _delayRepeat;

	[Header("Hand Objects")]
	public Transform _handMoving;
	public Transform _handTapping;

	bool _active;
	bool _onMap;
	int _tapsLeft;
	Vector3 _startPos;

	public override void startAnimation()
	{
		_active = true;
		enabled = true;
		_startPos = _transform.position;
		_handMoving.gameObject.SetActive(false);
		_handTapping.gameObject.SetActive(false);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _delayStartFade, new InvokeTimeFinish(fadeIn), _delayStartFade).id;
	}

	public void fadeIn()
	{
		if (!_active) return;
		_transform.position = _startPos;
		_onMap = false;
		SpriteRenderer sprite = _handMoving.GetComponent<SpriteRenderer>();
		sprite.color = new Color(1f, 1f, 1f, 0f);
		_handMoving.gameObject.SetActive(true);
		_handTapping.gameObject.SetActive(false);
		CCActionManager.Instance.AddAction(new CCFadeIn(_animationDuration), sprite, false);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _animationDuration, new InvokeTimeFinish(tap), _animationDuration).id;
	}

	public void tap()
	{
		if (!_active) return;
		_handMoving.gameObject.SetActive(false);
		_handTapping.gameObject.SetActive(true);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _timeTapping, new InvokeTimeFinish(unTap), _timeTapping).id;
	}

	/// <summary>After the icon's tap the hand moves to the map; there it taps again until its taps are used.</summary>
	public void unTap()
	{
		if (!_active) return;
		_handMoving.gameObject.SetActive(true);
		_handTapping.gameObject.SetActive(false);
		GlobalTimePlanner planner = SingletonEntity<GlobalTimePlanner>.Instance;
		if (!_onMap)
		{
			_onMap = true;
			_tapsLeft = _tapsOnMap;
			CCActionManager.Instance.AddAction(new CCMoveBy(_moveTime, _mapOffset), _transform, false);
			_invokeId = planner.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _moveTime, new InvokeTimeFinish(tap), _moveTime).id;
		}
		else if (--_tapsLeft > 0)
		{
			_invokeId = planner.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _timeTapping, new InvokeTimeFinish(tap), _timeTapping).id;
		}
		else
		{
			CCActionManager.Instance.AddAction(new CCFadeOut(_animationDuration), _handMoving.GetComponent<SpriteRenderer>(), false);
			_invokeId = planner.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _animationDuration + _delayRepeat, new InvokeTimeFinish(fadeIn), _animationDuration + _delayRepeat).id;
		}
	}

	/// <summary>Stops the loop and puts the hand back on the icon, hidden.</summary>
	public override void finishAnimation()
	{
		if (!_active) return;
		_active = false;
		SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
		CCActionManager.Instance.RemoveAllActionsFromTarget(_transform);
		_transform.position = _startPos;
		_handMoving.gameObject.SetActive(false);
		_handTapping.gameObject.SetActive(false);
	}
}
