/*
 * Looping "hold to train" hint. Each startAnimation resets the hand and runs three CC sequences on
 * it in parallel: fade in, wait, scale down, hold and fade out; a delayed rotation; and a delayed
 * move. It then schedules repeatAnim after the summed duration. A wave effect starts when the
 * press is reached, and a pulsing localized label is set up once per activation. setPosition must
 * run first because _firstPos anchors the hand, wave and text, and finishAnimation stops the
 * actions and the repeat timer and hides everything.
 */
using UnityEngine;
using UnityEngine.UI;
using Cocos2D;
using TMPro;

public class TutorialGUIHandScreenHoldBarbarianButton : TutorialGUI
{
	[Header("Hand Objects")]
	public Transform _hand;

	[Header("Wave Effect")]
	public Transform _wave;
	public Vector3 _wavePosition;
	public float _waveTimeShowing = 2;
	public float _waveTimeFadingOut = 0.5f;

	[Header("Text")]
	public TextMeshProUGUI _text;
	public Vector3 _textOffsetPos;
	public Color _textColor;
	public float _scaleTime = 0.2f;
	public float _scaleRate = 1.2f;

	Vector3 _firstPos;
	public Vector3 _firstPosOffset;

	public Vector3 _initScale;

	public float _handOpacity;
	public float _fadeInTime;
	public float _fadeInTimeWait;

	public float _scaleDownTime;
	public float _scaleFinal;
	public float _rotateAngle;

	public Vector3 _lastPosOffset;

	public float _waitingHoldingTime;
	public float _fadeOutTime;

	public float _repeatTime;

	float _totalTime;
	int _invokeWaveId;

	bool _active;

	public override void startAnimation()
	{
		gameObject.SetActive(true);
		_hand.gameObject.SetActive(true);

		// Reset state
		_hand.localScale = _initScale;
		_hand.localRotation = Quaternion.identity;

		// Inspector offsets are multiplied by the hand's world scale so the layout keeps its
		// proportions; e.g. scale 0.5 and offset (100,40) put the hand 50 right of and 20 above
		// _firstPos.
		float scale = _hand.lossyScale.x;
		Vector3 newPos = new Vector3(_firstPos.x + _firstPosOffset.x * scale, _firstPos.y + _firstPosOffset.y * scale, 0f);
		_hand.position = newPos;
		_hand.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);

		// Equals the length of the main sequence, so the next cycle starts as the fade-out ends;
		// e.g. 0.3+0.2+0.4+0.5+0.3 gives 1.7 s.
		_totalTime = _fadeInTime + _fadeInTimeWait + _scaleDownTime + _waitingHoldingTime + _fadeOutTime;

		// Basic effects
		CCFadeTo fadeIn = new CCFadeTo(_fadeInTime, _handOpacity);
		CCDelayTime delay = new CCDelayTime(_fadeInTimeWait);
		CCScaleTo scaleDown = new CCScaleTo(_scaleDownTime, _scaleFinal);
		// Rotation and move wait through fade-in plus wait, so they run alongside scaleDown and
		// end with it.
		CCDelayTime delayMove = new CCDelayTime(_fadeInTime + _fadeInTimeWait);
		CCRotateBy rotate = new CCRotateBy(_scaleDownTime, _rotateAngle);
		// The press point is offset from this object's own position, which setPosition sets to
		// _firstPos.
		newPos = new Vector3(transform.position.x + _lastPosOffset.x * scale, transform.position.y + _lastPosOffset.y * scale, 0f);
		CCMoveTo moveTo = new CCMoveTo(_scaleDownTime, newPos);
		CCDelayTime delayWait = new CCDelayTime(_waitingHoldingTime);
		CCFadeTo fadeOut = new CCFadeTo(_fadeOutTime, 0f);

		// Sync different effects
		CCFiniteTimeAction[] actions = { fadeIn, delay, scaleDown, delayWait, fadeOut };
		CCSequence effect = new CCSequence(actions);
		CCActionManager.Instance.AddAction(effect, _hand, false);

		CCSequence deleyedRotate = new CCSequence(delayMove, rotate);
		CCActionManager.Instance.AddAction(deleyedRotate, _hand, false);

		CCSequence deleyedMove = new CCSequence(delayMove, moveTo);
		CCActionManager.Instance.AddAction(deleyedMove, _hand, false);

		// Kept in _invokeId so finishAnimation can cancel the repeat.
		_invokeId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _totalTime, new InvokeTimeFinish(repeatAnim), 1f).id;

		// Wave
		if (_wave != null)
		{
			RectTransform r = _wave.GetComponent<RectTransform>();
			if (r == null)
			{
				_wave.position = _wavePosition;
			}
			else
			{
				// A UI wave is placed relative to _firstPos with its offset scaled; a non-UI wave
				// treats _wavePosition as an absolute world position.
				_wave.position = _firstPos + _wavePosition * r.lossyScale.x;
			}

			_wave.gameObject.SetActive(false);
			// The wave fires when the scale-down ends, the moment the hand reaches the press.
			float timeToInvokeWave = _fadeInTime + _fadeInTimeWait + _scaleDownTime;
			_invokeWaveId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), timeToInvokeWave, new InvokeTimeFinish(startWave), 0.5f).id;
		}

		// Text is set up only while it is hidden, so repeat cycles leave the running pulse alone
		// and do not stack another RepeatForever.
		if (_text != null && _text.gameObject.activeSelf == false)
		{
			// Text
			_text.transform.localScale = Vector3.one;
			_text.gameObject.SetActive(true);
			_text.color = _textColor;
			// The tint is applied and then its alpha zeroed, so the fade-in starts transparent in
			// the configured color.
			_text.color = new Color(_text.color.r, _text.color.g, _text.color.b, 0);
			CCScaleBy scaleUp = new CCScaleBy(_scaleTime, _scaleRate);
			CCScaleTo scaleNormal = new CCScaleTo(_scaleTime, 1);
			CCSequence textScaleEffect = new CCSequence(scaleUp, scaleNormal);
			CCRepeatForever repeatEffect = new CCRepeatForever(textScaleEffect);
			CCActionManager.Instance.AddAction(repeatEffect, _text.transform, false);

			CCFadeIn textFadeIn = new CCFadeIn(_fadeInTime);
			CCActionManager.Instance.AddAction(textFadeIn, _text, false);

			_text.text = TextModel.findByNameAndReplaceLbs(TID.TID_TUTORIAL_HOLD_TO_TRAIN);
			_text.transform.position = new Vector3(_firstPos.x + _textOffsetPos.x * scale, _firstPos.y + _textOffsetPos.y * scale, 0f);
		}
	}
	public void startWave()
	{
		_wave.gameObject.SetActive(true);

		SpriteRenderer spRenderer = _wave.GetComponent<SpriteRenderer>();
		// Handles both sprite and UI image waves and resets them to opaque, since the previous run
		// faded them to zero.
		if (spRenderer != null)
			spRenderer.color = new Color(1f, 1f, 1f, 1f);
		else
		{
			Image im = _wave.GetComponent<Image>();
			im.color = new Color(1f, 1f, 1f, 1f);
		}

		// 2.5 s equals the default _waveTimeShowing plus _waveTimeFadingOut (2 + 0.5).
		_invokeWaveId = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 2.5d, new InvokeTimeFinish(finishWave), 1f).id;

		CCDelayTime delay = new CCDelayTime(_waveTimeShowing);
		CCFadeTo fadeOut = new CCFadeTo(_waveTimeFadingOut, 0);
		CCSequence effect = new CCSequence(delay, fadeOut);
		CCActionManager.Instance.AddAction(effect, _wave, false);

		Animation waveAnimation = _wave.GetComponent<Animation>();
		waveAnimation.Play();
	}
	public void finishWave()
	{
		CCActionManager.Instance.RemoveAllActionsFromTarget(_wave);
		_wave.gameObject.SetActive(false);

		Animation waveAnimation = _wave.GetComponent<Animation>();
		waveAnimation.Stop();
	}

	public void repeatAnim()
	{
		startAnimation();
	}

	public override void finishAnimation()
	{
		// Hiding the text here lets the next startAnimation rebuild its effects.
		if (_text != null)
		{
			_text.gameObject.SetActive(false);
			CCActionManager.Instance.RemoveAllActionsFromTarget(_text);
			CCActionManager.Instance.RemoveAllActionsFromTarget(_text.transform);
		}

		if (_wave != null)
		{
			CCActionManager.Instance.RemoveAllActionsFromTarget(_wave);
		}

		CCActionManager.Instance.RemoveAllActionsFromTarget(_hand);
		SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(_invokeId);
		gameObject.SetActive(false);
		_hand.gameObject.SetActive(false);
		base.finishAnimation();
	}
	public override void setPosition(Vector3 position)
	{
		_firstPos = position;
		base.setPosition(position);
	}
}
