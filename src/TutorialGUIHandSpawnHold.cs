/*
 * Hold-to-spawn hint run as a planner chain guarded by _active. startAnimation enables the
 * component and, after _delayStarFade, calls fadeIn, which fades the moving hand in from
 * transparent and schedules tap. tap and unTap then alternate, with _timeTapping on the tapping
 * hand and _delayRepetat before the next tap, so the loop does not fade again. finishAnimation
 * clears _active so any callback still queued returns early, unregisters the pending timer, and
 * also stops the sibling TutorialGUIHand.
 */
using UnityEngine;
using Cocos2D;

public class TutorialGUIHandSpawnHold : TutorialGUI
{
	public float _delayStarFade;
	public float _timeTapping;
	public float _timeTappingDelay;
	public float _delayRepetat;

	[Header("Hand Objects")]
	public Transform _handMoving;
	public Transform _handTapping;

	/// <summary>
	/// Cleared by finishAnimation so queued planner callbacks fire harmlessly.
	/// </summary>
	bool _active;
	public override void startAnimation()
	{
		_active = true;
		enabled = true;
		_handMoving.gameObject.SetActive(false);
		_handTapping.gameObject.SetActive(false);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _delayStarFade, new InvokeTimeFinish(fadeIn), _delayStarFade).id;
	}
	public void fadeIn()
	{
		if (_active == false) return;
		Color c = _handMoving.GetComponent<SpriteRenderer>().color;
		// Alpha zero so the fade-in starts from transparent.
		c = new Color(1f, 1f, 1f, 0);
		_handMoving.GetComponent<SpriteRenderer>().color = c;
		_handMoving.gameObject.SetActive(true);
		_handTapping.gameObject.SetActive(false);
		CCActionManager.Instance.AddAction(new CCFadeIn(_animationDuration), _handMoving.GetComponent<SpriteRenderer>(), false);
		CCActionManager.Instance.AddAction(new CCFadeIn(_animationDuration), _handMoving.GetComponent<SpriteRenderer>(), false);
		// tap comes after the fade-in plus the tapping delay; e.g. 0.5 + 0.3 gives 0.8 s.
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _animationDuration + _timeTappingDelay, new InvokeTimeFinish(tap), _animationDuration + _timeTappingDelay).id;
	}
	public void tap()
	{
		if (_active == false) return;
		_handMoving.gameObject.SetActive(false);
		_handTapping.gameObject.SetActive(true);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _timeTapping, new InvokeTimeFinish(unTap), _timeTapping).id;
	}
	public void unTap()
	{
		if (gameObject == null || _active == false) return;
		_handMoving.gameObject.SetActive(true);
		_handTapping.gameObject.SetActive(false);		
		// Loops back to tap rather than fadeIn, so the hand stays visible between taps.
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _delayRepetat, new InvokeTimeFinish(tap), _delayRepetat).id;
	}
	public void fadeOut()
	{
		if (_active == false) return;
		_handMoving.gameObject.SetActive(true);
		_handTapping.gameObject.SetActive(false);
		CCActionManager.Instance.AddAction(new CCFadeOut(_animationDuration), _handMoving.GetComponent<SpriteRenderer>(), false);
	}
	public override void finishAnimation()
	{
		// Runs at most once per startAnimation: a second call finds _active already false and
		// returns.
		if (gameObject == null || _active == false || this.enabled == false) return;
		_active = false;
		SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
		GetComponent<TutorialGUIHand>().finishAnimation();
	}
}
