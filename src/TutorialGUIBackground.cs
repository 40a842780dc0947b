/*
 * Dimming background whose Image alpha fades from 0 to 0.5 on show and back to 0 on hide. A hide
 * schedules the fade-out at the requested delay, while the base deactivates the object
 * _animationDuration later.
 */
using UnityEngine;
using Cocos2D;
using UnityEngine.UI;

public class TutorialGUIBackground : TutorialGUI {

	Vector3 _originalPosition;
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
			delay += _animationDuration;
			base.show(show, delay, force);
			if (!force)
			{
				WorldTimeSecond timer2 = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), (float)(delay - _animationDuration), new InvokeTimeFinish(finishAnimation), delay - _animationDuration);
				_invokeId = timer2.id;
			}
			return true;
		}

		return false;
	}
	public override void startAnimation()
	{
		CCActionManager.Instance.AddAction(new CCActionFadeInImage(_animationDuration, 0f, 0.5f), gameObject.GetComponent<Image>(), false);
	}
	public override void finishAnimation()
	{
		// A disabled component skips the fade.
		if (this.enabled == false) return;
		CCActionManager.Instance.AddAction(new CCActionFadeOutImage(_animationDuration, 0.5f, 0f), gameObject.GetComponent<Image>(), false);
	}
}
