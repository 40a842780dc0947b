/*
 * Slides two cloud transforms apart from the origin to ±_limitX when opening, or from ±_limitX
 * back to the origin when closing. openClouds and closeClouds set the start and end positions and
 * the state, and they do nothing unless setActive(true) was called first. Update only runs while
 * the component is enabled. It lerps both clouds by elapsed time over _timeToRemove. When the
 * right cloud crosses its threshold, Update sets the state to opened or closed and disables
 * itself; opening also deactivates the game object. setPlayInstantly makes each tick jump straight
 * to the end positions.
 */
using UnityEngine;

public class CloudsController : MonoBehaviour 
{
	bool openingForFirstTime;
	[SerializeField]
	public Transform _left;
	[SerializeField]
	public Transform _right;
	[SerializeField]
	public float _timeToRemove;
	[SerializeField]
	public float _limitX;
	[SerializeField]
	public float _delay;

	bool _firstTick = false;
	bool _playInstantly = false;
	bool active;

	private enum State : byte
	{
		opened = 0,
		opening,
		closing,
		closed,
	}

	State state;

	float _elapsed;

	Vector3 _startPosRight;
	Vector3 _finalPosRight;

	Vector3 _startPosLeft;
	Vector3 _finalPosLeft;

	/// <summary>
	/// Starts disabled and closed, so Update does not run until openClouds or closeClouds enables
	/// the component.
	/// </summary>
	void Awake()
	{
		enabled = false;
		state = State.closed;
		active = false;
	}

	void Update()
	{
		// Instant mode pins elapsed at no less than _timeToRemove, which completes the lerp at once.
		if(_playInstantly)
		{
			// Vector3.Lerp clamps t to 1, so a ratio above 1 still lands exactly on the final
			// positions. For example, with _timeToRemove at 0.5 the ratio is 1 / 0.5 = 2.
			_elapsed = Mathf.Max(1f, _timeToRemove);
		}
		else if(_firstTick)
		{
			// On the first tick after an open or close, elapsed is reset instead of adding
			// deltaTime, so that frame shows the start position.
			_elapsed = 0f;
			_firstTick = false;
		}
		else
		{
			_elapsed += Time.deltaTime;
		}

		// The ratio is elapsed over duration. With _timeToRemove at 0.5 and 0.25 s elapsed, t is
		// 0.5 and both clouds are halfway.
		_left.localPosition = Vector3.Lerp(_startPosLeft, _finalPosLeft, _elapsed / _timeToRemove);
		_right.localPosition = Vector3.Lerp(_startPosRight, _finalPosRight, _elapsed / _timeToRemove);

		if(state == State.opening)
		{
			// The final right x equals _limitX, so this is met once the lerp completes.
			if(_right.localPosition.x >= _limitX)
			{
				state = State.opened;
				enabled = false;
				gameObject.SetActive(false);				
			}
		}

		if(state == State.closing)
		{
			// Closing ends when the right cloud is back at or left of x = 0, its final position.
			if(_right.localPosition.x <= 0f)
			{
				state = State.closed;
				enabled = false;
			}
		}
	}

	public void openClouds()
	{
		if(active)
		{
			_firstTick = true;
			enabled = true;
			_startPosRight = _startPosLeft = _left.localPosition = _right.localPosition = Vector3.zero;
			_finalPosLeft = Vector3.left * _limitX;
			_finalPosRight = Vector3.right * _limitX;
			state = State.opening;
			gameObject.SetActive(true);
		}
	}

	public void closeClouds()
	{
		if(active)
		{
			_firstTick = true;
			enabled = true;
			_finalPosLeft = _finalPosRight = Vector3.zero;
			_left.localPosition = _startPosLeft = Vector3.left * _limitX;
			_right.localPosition = _startPosRight = Vector3.right * _limitX;
			state = State.closing;
			gameObject.SetActive(true);
		}
	}

	public float getTravelTime()
	{
		// Returns _timeToRemove plus 0.016.
		return _timeToRemove + 0.016f;
	}

	public void setPlayInstantly(bool playInstantly)
	{
		_playInstantly = playInstantly;
		// Instant playback also makes the whole hierarchy invisible, and turning it off makes it
		// visible again.
		transform.setVisibleRecursive(!playInstantly);
	}

	public bool areOpen()
	{
		return state == State.opened;
	}

	public bool areOpening()
	{
		return state == State.opening;
	}

	public bool areClosed()
	{
		return state == State.closed;
	}

	public bool areClosing()
	{
		return state == State.closing;
	}

	/// <summary>
	/// This only gates openClouds and closeClouds; it does not move or show anything itself.
	/// </summary>
	public void setActive(bool active)
	{
		this.active = active;
	}
}
