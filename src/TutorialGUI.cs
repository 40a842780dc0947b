/*
 * Base for tutorial overlay widgets: show turns the game object on or off either at once or after
 * a delay scheduled through the GlobalTimePlanner. It keeps the id of the last scheduled timer in
 * _invokeId so that subclasses, OnDisable and OnDestroy can cancel it. Subclasses override show,
 * init and the animation hooks, while setPosition and flip act on the transform cached in Awake.
 */
using UnityEngine;

public class TutorialGUI : MonoBehaviour
{
	protected Transform _transform;
	public float _animationDuration;
	/// <summary>
	/// Requested visibility saved for the deferred call; showDelayed replays it with force so it is
	/// not postponed a second time.
	/// </summary>
	bool _showDelayed;
	/// <summary>
	/// Id of the pending planner callback; 0 means none was registered, which the disable and
	/// destroy handlers test before unregistering.
	/// </summary>
	protected int _invokeId;
	void Awake()
	{
		_transform = transform;
	}
	void Start()
	{

	}
	public virtual void init() { }
	public virtual bool show(bool show, float delay = 0, bool force = false)
	{
		if (gameObject == null)
			return false;

		// A non-zero delay without force only schedules showDelayed and returns false, so false
		// means "not applied yet"; e.g. show(true, 2) returns false and activates the object about
		// 2 seconds later.
		if (!force && delay != 0)
		{
			_showDelayed = show;
			WorldTimeSecond time = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), (float)delay, new InvokeTimeFinish(showDelayed), delay);
			_invokeId = time.id;
			return false;
		}
		this.gameObject.SetActive(show);
		return true;
	}

	public virtual void setText(string text) { }
	public virtual void startAnimation() { }
	public virtual void finishAnimation() { }

	public virtual void setPosition(Vector3 position)
	{
		_transform.position = position;
	}
	/// <summary>
	/// flip(true) resets the scale to one; otherwise x is negated, so two plain calls restore the
	/// original facing.
	/// </summary>
	public virtual void flip(bool original = false)
	{
		if (original == true)
			_transform.localScale = Vector3.one;
		else
			_transform.localScale = new Vector3(_transform.localScale.x * -1, _transform.localScale.y, _transform.localScale.z);
	}
	public bool isVisible()
	{
		return gameObject.activeSelf;
	}
	public virtual void showDelayed()
	{
		show(_showDelayed, 0, true);
	}
	public float getAnimationTime()
	{
		return _animationDuration;
	}
	public void setAnimationTime(float animationTime)
	{
		_animationDuration = animationTime;
	}

	void OnDisable()
	{
		if (_invokeId != 0 && SingletonEntity<GlobalTimePlanner>.Instance != null)
			SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
	}
	void OnDestroy()
	{
		// During a reload or quit the planner is left alone.
		if (GarnoVik.Loading.StartGameFlow.reLoading == true || GameApplication.quitting == true)
			return;

		if (_invokeId != 0 && SingletonEntity<GlobalTimePlanner>.Instance != null)
			SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
	}
}
