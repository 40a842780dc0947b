using Cocos2D;
using UnityEngine;

/// <summary>
/// The hand showing how to spawn units, in a loop (TutorialGUIHandLoop): it fades in on the unit's
/// icon and taps it, moves by _mapOffset onto the battlefield and taps there _tapsOnMap times, and
/// fades out.
/// </summary>
public class TutorialGUIHandSpawnUnitsNew : TutorialGUIHandLoop
{
	public float _moveTime = 1f;
	public Vector3 _mapOffset;
	public int _tapsOnMap = 3;

	bool _onMap;
	int _tapsLeft;

	public override void fadeIn()
	{
		_onMap = false;
		base.fadeIn();
	}

	/// <summary>After the icon's tap the hand moves to the map; there it taps again until its taps are used.</summary>
	protected override void pressed()
	{
		if (!_active) return;
		showPressed(false);
		if (!_onMap)
		{
			_onMap = true;
			_tapsLeft = _tapsOnMap;
			CCActionManager.Instance.AddAction(new CCMoveBy(_moveTime, _mapOffset), _transform, false);
			after(_moveTime, press);
		}
		else if (--_tapsLeft > 0)
			after(_timeTapping, press);
		else
			fadeOutAndRepeat();
	}
}
