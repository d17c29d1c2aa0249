/*
 * Drives one card's transform through a single animation mode at a time, held in a private state
 * field and advanced each frame in Update. The public start, stop, MoveTo and ScaleTo methods only
 * set the mode and its target. Update then spins the card, wobbles it, lerps its position or
 * scale, or leans it toward its direction of travel. Moving and Scaling end on their own by
 * snapping to the target, returning to None and firing a one-shot callback. Queued actions run one
 * per frame, and only while the card is idle or tilting in place, so they follow a finished move
 * or scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class CardController : MonoBehaviour
{
	/// <summary>
	/// Only one mode is active at a time; starting any animation replaces the current one,
	/// including a pending move or scale.
	/// </summary>
	private enum AnimState
	{
		None,
		Tilting,
		Rotating,
		ResetRotation,
		Moving,
		Scaling,
		LerpingTilt
	}

	public enum CardMotion
	{
		NoAnimation,
		Animated
	}

	public RewardCard.CardRarity cardRarity;

	/// <summary>
	/// Spin-up rate used by Rotating. With the defaults of 4 and 30, full speed is reached after 30
	/// / 4 = 7.5 seconds.
	/// </summary>
	public float rotationFrequencyAccel = 4f;

	/// <summary>
	/// Top spin rate in revolutions per second; each Hz adds 360 degrees of yaw per second.
	/// </summary>
	public float rotationFrequencyMaxHz = 30f;

	public Vector3 resetAngles = new Vector3(0f, 0f, 0f);

	public float cardReturnLerpSpeed = 1f;

	/// <summary>
	/// Compared against a squared distance, so this is a squared length; at zero a move ends only
	/// when the squared distance is exactly zero.
	/// </summary>
	public float cardReturnSnapDistance;

	public float cardScaleLerpSpeed = 5f;

	/// <summary>
	/// Also a squared length, compared against the squared difference between the current and
	/// target scale.
	/// </summary>
	public float cardScaleSnapDistance = 0.001f;

	public float tiltAmplitude = 10f;

	public float tiltSpeed = 2f;

	public float tiltPhase;

	public float cardTiltLerpSpeed = 10f;

	/// <summary>
	/// Divided by 90 to give the lean blend weight: the default 45 gives 0.5, halfway between the
	/// rest forward and the direction of motion.
	/// </summary>
	public float cardTiltMax = 45f;

	private AnimState _state;

	/// <summary>
	/// Shared by Rotating as accumulated yaw and by Tilting as the sine offset; neither start
	/// method resets it, so a spin continues from the last stored angle.
	/// </summary>
	private float _currentAngle;

	private Vector3 _finalScale = Vector3.one;

	private float _rotationFrequencyHz;

	private Vector3 _moveDest;

	/// <summary>
	/// Shared clock: spin-up time in Rotating and sine input in Tilting; StartRotating and
	/// StopTilting zero it, but StartTiltInPlace does not.
	/// </summary>
	private float _time;

	/// <summary>
	/// One callback for the pending move or scale; a later MoveTo or ScaleTo replaces it.
	/// </summary>
	private Action _animEndAction;

	private Queue<Action> _actionQueue = new Queue<Action>();

	private Material _cardMaterial;

	private Vector3 _lastPosition;

	/// <summary>
	/// Rest orientation captured in Start; leaning blends toward it and StopTilting restores it.
	/// </summary>
	private Vector3 _defaultForward;

	private Vector3 _tiltLerpDest;

	/// <summary>
	/// Copies only the tuning fields; the animation state, queue, callback and cached transforms
	/// stay with each instance.
	/// </summary>
	public void CloneInto(CardController other)
	{
		other.cardRarity = cardRarity;
		other.rotationFrequencyAccel = rotationFrequencyAccel;
		other.rotationFrequencyMaxHz = rotationFrequencyMaxHz;
		other.resetAngles = new Vector3(resetAngles.x, resetAngles.y, resetAngles.z);
		other.cardReturnLerpSpeed = cardReturnLerpSpeed;
		other.cardReturnSnapDistance = cardReturnSnapDistance;
		other.cardScaleLerpSpeed = cardScaleLerpSpeed;
		other.cardScaleSnapDistance = cardScaleSnapDistance;
		other.tiltAmplitude = tiltAmplitude;
		other.tiltPhase = tiltPhase;
		other.tiltSpeed = tiltSpeed;
		other.cardTiltLerpSpeed = cardTiltLerpSpeed;
		other.cardTiltMax = cardTiltMax;
	}

	/// <summary>
	/// Sets the mode to None without touching the transform, a stored callback or the queue.
	/// </summary>
	public void ResetState()
	{
		_state = AnimState.None;
	}

	public bool IsAnimating()
	{
		return _state != AnimState.None;
	}

	public void QueueAction(Action action)
	{
		_actionQueue.Enqueue(action);
	}

	/// <summary>
	/// With NoAnimation the card jumps and onFinish runs before this returns; when animated,
	/// onFinish runs from Update on arrival.
	/// </summary>
	public void MoveTo(Vector3 destination, CardMotion animate, Action onFinish = null)
	{
		if (animate == CardMotion.NoAnimation)
		{
			base.gameObject.transform.position = destination;
			if (onFinish != null)
			{
				onFinish();
			}
		}
		else
		{
			_state = AnimState.Moving;
			_moveDest = destination;
			_animEndAction = onFinish;
		}
	}

	public void ScaleTo(Vector3 scale, CardMotion animate, Action onFinish = null)
	{
		if (animate == CardMotion.NoAnimation)
		{
			base.gameObject.transform.localScale = scale;
			if (onFinish != null)
			{
				onFinish();
			}
		}
		else
		{
			_finalScale = scale;
			_state = AnimState.Scaling;
			_animEndAction = onFinish;
		}
	}

	/// <summary>
	/// _time is not reset here, so the wobble continues from the accumulated time plus the new
	/// phase.
	/// </summary>
	public void StartTiltInPlace(float phase)
	{
		tiltPhase = phase;
		_state = AnimState.Tilting;
	}

	public void StopTiltInPlace()
	{
		_state = AnimState.None;
	}

	public void StartTilting()
	{
		if (_state != AnimState.LerpingTilt)
		{
			_state = AnimState.LerpingTilt;
		}
	}

	public void StopTilting()
	{
		_state = AnimState.None;
		// Snaps straight back to the rest forward instead of easing.
		base.gameObject.transform.forward = _defaultForward;
		_time = 0f;
	}

	public void StartRotating()
	{
		_state = AnimState.Rotating;
		_time = 0f;
	}

	public void StopRotating()
	{
		// ResetRotation holds the card at resetAngles every frame until another mode is set.
		// Zeroing the frequency makes the next StartRotating spin up again from zero, because
		// Update stops recomputing it once it reaches the maximum.
		_state = AnimState.ResetRotation;
		_rotationFrequencyHz = 0f;
	}

	public void Start()
	{
		_currentAngle = resetAngles.y;
		_lastPosition = base.gameObject.transform.position;
		_defaultForward = base.gameObject.transform.forward.normalized;
	}

	public void Update()
	{
		if (_state == AnimState.Rotating)
		{
			if (_rotationFrequencyHz < rotationFrequencyMaxHz)
			{
				// Lerp clamps t to [0,1], so the frequency reaches its maximum when _time equals
				// max / accel; with the defaults, after 3.75 s it is 15 Hz.
				_rotationFrequencyHz = Mathf.Lerp(0f, rotationFrequencyMaxHz, _time / (rotationFrequencyMaxHz / rotationFrequencyAccel));
				_time += Time.deltaTime;
			}
			// Frequency times 360 degrees per second: at 30 Hz and a 1/60 s frame, the angle
			// advances 180 degrees per frame.
			_currentAngle += Time.deltaTime * _rotationFrequencyHz * 2f * 180f;
			base.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0f, _currentAngle, 0f));
		}
		else if (_state == AnimState.ResetRotation)
		{
			base.gameObject.transform.rotation = Quaternion.Euler(resetAngles);
		}
		else if (_state == AnimState.Tilting)
		{
			_time += Time.deltaTime * tiltSpeed;
			// The degree-to-radian conversions cancel, so the offset is sin(_time + tiltPhase) *
			// tiltAmplitude degrees, for example ±10 around resetAngles.y.
			_currentAngle = Mathf.Sin(_time + tiltPhase) * (tiltAmplitude * Mathf.PI / 180f) * 180f / Mathf.PI;
			base.gameObject.transform.rotation = Quaternion.Euler(new Vector3(resetAngles.x, resetAngles.y + _currentAngle, resetAngles.z));
		}
		else if (_state == AnimState.Moving)
		{
			if (Vector3.SqrMagnitude(base.gameObject.transform.position - _moveDest) > cardReturnSnapDistance)
			{
				// Each frame covers the fraction deltaTime * speed of the remaining gap, so the
				// move eases out. The return skips the queue check for this frame.
				base.gameObject.transform.position = Vector3.Lerp(base.gameObject.transform.position, _moveDest, Time.deltaTime * cardReturnLerpSpeed);
				return;
			}
			// Snaps exactly onto the destination to close the gap that lerping leaves.
			base.gameObject.transform.position = _moveDest;
			_state = AnimState.None;
			if (_animEndAction != null)
			{
				_animEndAction();
				_animEndAction = null;
			}
		}
		else if (_state == AnimState.Scaling)
		{
			if (Vector3.SqrMagnitude(base.gameObject.transform.localScale - _finalScale) > cardScaleSnapDistance)
			{
				base.gameObject.transform.localScale = Vector3.Lerp(base.gameObject.transform.localScale, _finalScale, Time.deltaTime * cardScaleLerpSpeed);
				return;
			}
			base.gameObject.transform.localScale = _finalScale;
			// The stored target returns to one once the scale is done.
			_finalScale = Vector3.one;
			_state = AnimState.None;
			if (_animEndAction != null)
			{
				_animEndAction();
				_animEndAction = null;
			}
		}
		else if (_state == AnimState.LerpingTilt)
		{
			Vector3 position = base.gameObject.transform.position;
			// Movement since the last sample point. A new lean target is taken only after more
			// than 0.01 units of travel, so slow drift adds up across frames until it passes that
			// threshold.
			Vector3 vector = position - _lastPosition;
			if (vector.magnitude > 0.01f)
			{
				vector.Normalize();
				_tiltLerpDest = Vector3.Lerp(_defaultForward, vector, cardTiltMax / 90f);
				_lastPosition = position;
			}
			if ((base.gameObject.transform.forward - _tiltLerpDest).magnitude > 0.01f)
			{
				float lerpT = Time.deltaTime * cardTiltLerpSpeed;
				base.gameObject.transform.forward = Vector3.Lerp(base.gameObject.transform.forward, _tiltLerpDest, lerpT);
				// The target also decays toward the rest forward each frame, so the card eases
				// back upright once it stops moving.
				_tiltLerpDest = Vector3.Lerp(_tiltLerpDest, _defaultForward, lerpT);
			}
			else
			{
				base.gameObject.transform.forward = _tiltLerpDest;
			}
		}
		// At most one queued action runs per frame, and only in None or Tilting; queued actions
		// wait through moving, scaling, spinning, resetting and leaning.
		if ((_state == AnimState.None || _state == AnimState.Tilting) && _actionQueue.Count != 0)
		{
			Action action = _actionQueue.Dequeue();
			action();
		}
	}
}
