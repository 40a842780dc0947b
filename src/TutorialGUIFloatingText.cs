/*
 * Text label that is reset to 173 units below the position captured by init and faded in on each
 * show. On hide it moves a further 173 down while fading out. The hide animation is scheduled at
 * the requested delay, and the base deactivates the object _animationDuration later.
 */
using UnityEngine;
using Cocos2D;
using TMPro;

public class TutorialGUIFloatingText : TutorialGUI {
	public Vector3 _originalPos;
	public override void init()
	{
		base.init();
		// init must run after the label is placed; every later startAnimation starts from this
		// captured position.
		_originalPos = _transform.position;
	}
	public override bool show(bool show, float delay = 0, bool force = false)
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
	public override void setText(string text)
	{
		GetComponent<TextMeshProUGUI>().text = text;
	}

	public override void startAnimation()
	{
		// Resetting from _originalPos first keeps repeated shows from drifting by another 173 each
		// time.
		_transform.position = _originalPos;
		_transform.position -= Vector3.up * 173;
		CCActionManager.Instance.AddAction(new CCFadeIn(_animationDuration), GetComponent<TextMeshProUGUI>(), false);
	}
	public override void finishAnimation()
	{
		// Does nothing when disabled.
		if (this.gameObject == null || this.enabled == false) return;
		CCActionManager.Instance.AddAction(new CCMoveBy(_animationDuration, -Vector3.up * 173), _transform, false);
		CCActionManager.Instance.AddAction(new CCFadeOut(_animationDuration), GetComponent<TextMeshProUGUI>(), false);
	}
}
