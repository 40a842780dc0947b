using Cocos2D;
using UnityEngine;

/// <summary>
/// The hand showing how to cast a spell, in a loop (TutorialGUIHandLoop): it fades in on the spell
/// icon, presses it, drags by _dragOffset onto the battlefield, lets go and fades out.
/// </summary>
public class TutorialGUIHandSpell : TutorialGUIHandLoop
{
	public float _dragTime = 1f;
	public Vector3 _dragOffset;

	protected override void pressed()
	{
		if (!_active) return;
		CCActionManager.Instance.AddAction(new CCMoveBy(_dragTime, _dragOffset), _transform, false);
		after(_dragTime, release);
	}

	public void release()
	{
		if (!_active) return;
		showPressed(false);
		fadeOutAndRepeat();
	}
}
