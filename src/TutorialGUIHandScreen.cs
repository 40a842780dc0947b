/*
 * Village-tutorial hand that drives a sibling TutorialGUIHandScreenHoldBarbarianButton. init
 * fetches and disables it, setPosition forwards positions to it, and startAnimation runs it only
 * during the train-army tutorial. init must come before setPosition and startAnimation, which use
 * the cached reference without a null check.
 */
using UnityEngine;
using Cocos2D;

public class TutorialGUIHandScreen : TutorialGUI
{
	TutorialGUIHandScreenHoldBarbarianButton _barbarianButton;
	public override void init()
	{
		base.init();
		_barbarianButton = GetComponent<TutorialGUIHandScreenHoldBarbarianButton>();
		_barbarianButton.enabled = false;
	}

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
	public override void setPosition(Vector3 position)
	{
		base.setPosition(position);
		_barbarianButton.setPosition(position);
	}
	public override void startAnimation()
	{
		if (Singleton<TutorialDirector>.Instance.isTutorialVillageTrainArmy())
		{
			gameObject.SetActive(true);
			_barbarianButton.enabled = true;
			_barbarianButton.startAnimation();
		}else
			_barbarianButton.enabled = false;
	}
	public override void finishAnimation()
	{
		if (this.enabled == false) return;
		if(_transform != null)
		{
			Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(_transform);
		}
		if(_barbarianButton != null)
		{
			// The button is disabled before its own finishAnimation clears its actions and timer.
			_barbarianButton.enabled = false;
			_barbarianButton.finishAnimation();
		}
	}
}
