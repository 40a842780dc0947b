/*
 * Tap hint driven entirely by a planner chain. startAnimation hides both hands and, after
 * _delayStarFade, calls fadeIn, which fades the CanvasGroup in and schedules tap. tap shows the
 * tapping hand for _timeTapping, and unTap swaps back and after _timeTappingDelay calls fadeOut.
 * fadeOut fades out and loops back to fadeIn after _delayRepetat. Each step overwrites _invokeId,
 * so the single unregister in finishAnimation stops the loop at whatever step it has reached.
 */
using UnityEngine;
using Cocos2D;

public class TutorialGUIHandScreenSpawnUnits : TutorialGUI
{
	public float _delayStarFade;
	public float _timeTapping;
	public float _timeTappingDelay;
	public float _delayRepetat;

	[Header("Hand Objects")]
	public Transform _handMoving;
	public Transform _handTapping;

	public override bool show(bool show, float delay, bool force = false)
	{
		if (base.show(show, delay, force))
		{
			if (!show)
			{
				finishAnimation();
			}
			return true;
		}
		return false;
	}
	public override void startAnimation()
	{
		_handMoving.gameObject.SetActive(false);
		_handTapping.gameObject.SetActive(false);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _delayStarFade, new InvokeTimeFinish(fadeIn), _delayStarFade).id;
	}
	public void fadeIn()
	{
		// Alpha is set to 1 and the fade action then drives it up from 0.
		GetComponent<CanvasGroup>().alpha = 1f;
		_handMoving.gameObject.SetActive(true);
		_handTapping.gameObject.SetActive(false);
		CCActionManager.Instance.AddAction(new CCActionFadeInCanvasGroup(_animationDuration, 0f, 1f), GetComponent<CanvasGroup>(), false);
		// tap waits for the fade-in plus the tapping delay; e.g. 0.5 + 0.3 gives 0.8 s.
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _animationDuration + _timeTappingDelay, new InvokeTimeFinish(tap), _animationDuration + _timeTappingDelay).id;
	}
	public void tap()
	{
		_handMoving.gameObject.SetActive(false);
		_handTapping.gameObject.SetActive(true);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _timeTapping, new InvokeTimeFinish(unTap), _timeTapping).id;
	}
	public void unTap()
	{
		_handMoving.gameObject.SetActive(true);
		_handTapping.gameObject.SetActive(false);
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _timeTappingDelay, new InvokeTimeFinish(fadeOut), _timeTappingDelay).id;
	}
	public void fadeOut()
	{
		_handMoving.gameObject.SetActive(true);
		_handTapping.gameObject.SetActive(false);
		CCActionManager.Instance.AddAction(new CCActionFadeOutCanvasGroup(_animationDuration, 1f, 0f), GetComponent<CanvasGroup>(), false);
		// One full cycle after startAnimation lasts duration + tapDelay + tapping + tapDelay +
		// duration's fade overlapped with _delayRepetat before fadeIn repeats.
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _delayRepetat, new InvokeTimeFinish(fadeIn), _delayRepetat).id;
	}
	public override void finishAnimation()
	{
		SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
	}
}
