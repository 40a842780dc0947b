using UnityEngine;
using Cocos2D;

/// <summary>
/// The hand showing how to cast a spell, in a loop: it fades in on the spell icon, presses it,
/// drags by _dragOffset onto the battlefield, lets go, fades out, and starts again after
/// _delayRepeat. finishAnimation stops the loop; a step already queued does nothing after it.
/// </summary>
public class TutorialGUIHandSpell : TutorialGUI
{
	public float _delayStartFade;
	public float _timeTapping;
	public float _dragTime = 1f;
	public Vector3 _dragOffset;
	public float _delayRepeat;

	[Header("Hand Objects")]
	public Transform _handMoving;
	public Transform _handTapping;

	bool _active;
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
		SpriteRenderer sprite = _handMoving.GetComponent<SpriteRenderer>();
		sprite.color = new Color(1f, 1f, 1f, 0f);
		_handMoving.gameObject.SetActive(true);
		_handTapping.gameObject.SetActive(false);
		CCActionManager.Instance.AddAction(new CCFadeIn(_animationDuration), sprite, false);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _animationDuration, new InvokeTimeFinish(press), _animationDuration).id;
	}

	public void press()
	{
		if (!_active) return;
		_handMoving.gameObject.SetActive(false);
		_handTapping.gameObject.SetActive(true);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _timeTapping, new InvokeTimeFinish(drag), _timeTapping).id;
	}

	public void drag()
	{
		if (!_active) return;
		CCActionManager.Instance.AddAction(new CCMoveBy(_dragTime, _dragOffset), _transform, false);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _dragTime, new InvokeTimeFinish(release), _dragTime).id;
	}

	public void release()
	{
		if (!_active) return;
		_handMoving.gameObject.SetActive(true);
		_handTapping.gameObject.SetActive(false);
		CCActionManager.Instance.AddAction(new CCFadeOut(_animationDuration), _handMoving.GetComponent<SpriteRenderer>(), false);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _animationDuration + _delayRepeat, new InvokeTimeFinish(fadeIn), _animationDuration + _delayRepeat).id;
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
