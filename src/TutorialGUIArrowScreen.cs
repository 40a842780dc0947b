/*
 * Arrow that bounces between a base position and that position plus _movementPosition, and can
 * track a named scene object. startAnimation and revertAnimation each start a CCMoveTo lasting
 * _animationDuration and schedule the other through the planner, so the ping-pong runs until
 * finishAnimation or a forced hide unregisters _invokeId and clears the actions. followObjetive
 * places the arrow at the target plus an offset, using a Building's center when the target has
 * one. It then polls checkIfMoveObjetive, which re-places the arrow and restarts the bounce when
 * the target moves in x or y.
 */
using UnityEngine;
using Cocos2D;

public class TutorialGUIArrowScreen : TutorialGUI
{
	public Vector2 _movementPosition;
	Vector2 _originalMovement;
	Transform _objetive;
	string _objetiveName;
	Vector3 _offset;
	bool _following;
	Vector3 _lastPos;
	Vector3 _originalPos;
	Vector3 _moveTo;
	public override void init()
	{
		base.init();
		// init must run before any hide, because finishAnimation and forced hides restore
		// _movementPosition from this copy.
		_originalMovement = _movementPosition;
	}
	public override bool show(bool show, float delay, bool force = false)
	{
		if (show)
		{
			if (base.show(show, delay, force))
			{
				startAnimation();
				return true;
			}
		}
		else
		{
			// Deactivation is pushed back by one animation length so it follows finishAnimation;
			// e.g. delay 1 and duration 0.5 run finishAnimation at 1 s and SetActive(false) at 1.5
			// s.
			delay += _animationDuration;
			base.show(show, delay, force);

			if (!force)
			{
				WorldTimeSecond timer2 = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), (float)(delay - _animationDuration), new InvokeTimeFinish(finishAnimation), delay - _animationDuration);
				_invokeId = timer2.id;
			}
			else
			{
				// A forced hide deactivates at once, so movement, the pending timer and the
				// movement vector are reset immediately.
				CCActionManager.Instance.RemoveAllActionsFromTarget(_transform);
				SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
				_following = false;
				_movementPosition = _originalMovement;
			}
			return true;
		}

		return false;
	}

	public void startAnimation()
	{
		// Cancels whatever timer is pending before chaining the next leg.
		SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
		CCActionManager.Instance.AddAction(new CCMoveTo(_animationDuration, _moveTo), _transform, false);


		WorldTimeSecond timer2 = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), (float)(_animationDuration), new InvokeTimeFinish(revertAnimation), _animationDuration);
		_invokeId = timer2.id;

	}
	public void revertAnimation()
	{
		SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
		CCActionManager.Instance.AddAction(new CCMoveTo(_animationDuration, _originalPos), _transform, false);

		WorldTimeSecond timer2 = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), (float)(_animationDuration), new InvokeTimeFinish(startAnimation), _animationDuration);
		_invokeId = timer2.id;
	}
	public override void finishAnimation()
	{
		CCActionManager.Instance.RemoveAllActionsFromTarget(_transform);
		SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
		_following = false;
		_movementPosition = _originalMovement;
	}
	public override void setPosition(Vector3 position)
	{
		CCActionManager.Instance.RemoveAllActionsFromTarget(_transform);
		base.setPosition(position);
		// _originalPos is the bounce's base; setMovement derives the far end from it, e.g. base
		// (0,0,0) and movement (0,20) give _moveTo (0,20,0).
		_originalPos = position;
		setMovement(_movementPosition);
	}

	public void setMovement(Vector2 newMovement)
	{
		_movementPosition = newMovement;
		_moveTo = _originalPos + (Vector3)newMovement;
	}
	public void stopFollow()
	{
		_following = false;
	}
	public void followObjetive(string objetiveName, Vector3 offset)
	{
		// Returns without following if no object has that name.
		GameObject obj = GameObject.Find(objetiveName);
		if (obj == null)
			return;
		_objetiveName = objetiveName;
		_objetive = obj.transform;
		_offset = offset;
		_following = true;

		Vector3 position = Vector3.zero;
		Building building = _objetive.GetComponent<Building>();
		if (building != null)
		{
			position = (Vector3)building.getCenter();
		}
		else
		{
			position = _objetive.position;
		}

		setPosition(position + _offset);
		// Stores the raw transform position rather than the building center, so the poll compares
		// like with like.
		_lastPos = _objetive.position;

		// Polls about every frame; the poll cancels itself once following stops (stopFollow or a
		// hide) or the target can no longer be found by name.
		InvokeRepeating("checkIfMoveObjetive", 0.001f, 0.001f);
	}
	public void checkIfMoveObjetive()
	{
		if (_following == false)
		{
			CancelInvoke("checkIfMoveObjetive");
			return;
		}
		//If lost objetive, find him
		if (_objetive == null)
		{
			GameObject obj = GameObject.Find(_objetiveName);
			if (obj != null)
			{
				_objetive = obj.transform;
			}
			else
			{
				CancelInvoke("checkIfMoveObjetive");
				return;
			}
		}

		// Only x and y are compared; a change in z alone does not move the arrow.
		if (_objetive.position.x != _lastPos.x || _objetive.position.y != _lastPos.y)
		{
			Vector3 position = Vector3.zero;
			Building building = _objetive.GetComponent<Building>();
			if (building != null)
			{
				position = (Vector3)building.getCenter();
			}
			else
			{
				position = _objetive.position;
			}
			setPosition(position + _offset);
			_lastPos = _objetive.position;
			// Stops the running leg and its timer before restarting the bounce from the new base.
			CCActionManager.Instance.RemoveAllActionsFromTarget(transform);
			SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
			_following = true;
			startAnimation();
		}
	}

	void OnDestroy()
	{
		if (CCActionManager.Instance != null)
		{
			// Removes any CC actions still targeting this transform when it is destroyed.
			CCActionManager.Instance.RemoveAllActionsFromTarget(transform);
		}
	}
}
