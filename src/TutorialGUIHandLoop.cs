using UnityEngine;
using Cocos2D;

/// <summary>
/// A tutorial hand that shows a gesture in a loop: after _delayStartFade it fades in at its start
/// position and presses (the tapping hand for _timeTapping); what it does pressed is the gesture's own
/// (pressed); fadeOutAndRepeat fades it out and starts again after _delayRepeat. finishAnimation stops
/// the loop; a step already queued does nothing after it.
/// </summary>
public abstract class TutorialGUIHandLoop : TutorialGUI
{
	public float _delayStartFade;
	public float _timeTapping;
	public float _delayRepeat;

	[Header("Hand Objects")]
	public Transform _handMoving;
	public Transform _handTapping;

	protected bool _active;
	Vector3 _startPos;

	public override void startAnimation()
	{
		_active = true;
		enabled = true;
		_startPos = _transform.position;
		_handMoving.gameObject.SetActive(false);
		_handTapping.gameObject.SetActive(false);
		after(_delayStartFade, fadeIn);
	}

	public virtual void fadeIn()
	{
		if (!_active) return;
		_transform.position = _startPos;
		SpriteRenderer sprite = _handMoving.GetComponent<SpriteRenderer>();
		sprite.color = new Color(1f, 1f, 1f, 0f);
		showPressed(false);
		CCActionManager.Instance.AddAction(new CCFadeIn(_animationDuration), sprite, false);
		after(_animationDuration, press);
	}

	public void press()
	{
		if (!_active) return;
		showPressed(true);
		after(_timeTapping, pressed);
	}

	/// <summary>The gesture's step once the hand has pressed for _timeTapping.</summary>
	protected abstract void pressed();

	/// <summary>The tapping hand shows while pressed, the moving one otherwise.</summary>
	protected void showPressed(bool pressed)
	{
		_handMoving.gameObject.SetActive(!pressed);
		_handTapping.gameObject.SetActive(pressed);
	}

	protected void fadeOutAndRepeat()
	{
		CCActionManager.Instance.AddAction(new CCFadeOut(_animationDuration), _handMoving.GetComponent<SpriteRenderer>(), false);
		after(_animationDuration + _delayRepeat, fadeIn);
	}

	/// <summary>Runs next after seconds; finishAnimation cancels it.</summary>
	protected void after(float seconds, InvokeTimeFinish next)
	{
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), seconds, next, seconds).id;
	}

	/// <summary>Stops the loop and puts the hand back at its start, hidden.</summary>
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
