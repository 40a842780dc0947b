/*
 * Battle-tutorial hand that hands the work to sibling components: startAnimation checks the
 * current battle event, and for EVENT3 disables the spawn-units hand and starts the spell hand,
 * while EVENT5 does the reverse. Other events, or a tutorial that is not a battle, start nothing.
 * show runs finishAnimation only when a hide was actually applied, that is immediately or forced.
 */
using UnityEngine;
using Cocos2D;

public class TutorialGUIHand : TutorialGUI
{
	public TutorialGUIHand()
	{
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
	}
	public override void startAnimation()
	{
		if (Singleton<TutorialDirector>.Instance.tutorialIsBattle())
		{
			TutorialBattle.Events currentEvent = Singleton<TutorialDirector>.Instance.getTutorialBattle().getCurrentEvent();
			if (currentEvent == TutorialBattle.Events.EVENT3)
			{
				GetComponent<TutorialGUIHandSpawnUnitsNew>().enabled = false;
				GetComponent<TutorialGUIHandSpell>().startAnimation();
			}else if (currentEvent == TutorialBattle.Events.EVENT5)
			{
				GetComponent<TutorialGUIHandSpell>().enabled = false;
				GetComponent<TutorialGUIHandSpawnUnitsNew>().startAnimation();
			}
		}
	}
	public override void finishAnimation()
	{
		// When this component is disabled, neither sibling hand is stopped.
		if (this.enabled == false) return;
		if (_transform != null)
		{
			Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(_transform);
		}
		// Both sibling hands are stopped whichever one was started.
		GetComponent<TutorialGUIHandSpawnUnitsNew>().finishAnimation();
		GetComponent<TutorialGUIHandSpell>().finishAnimation();
	}

	void OnDestroy()
	{
		if (CCActionManager.Instance != null)
		{
			// Removes any CC actions still targeting the cached transform when destroyed.
			CCActionManager.Instance.RemoveAllActionsFromTarget(_transform);
		}

	}
}
