// Stand-in for the NGUI plug-in: UITweener, the base of the Tween* components that move a value from `from` to `to` on the frame loop.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
		BounceIn,
		QuadIn,
		QuadOut,
		QuadInOut,
		CubicIn,
		CubicOut,
		SmoothStep,
		Curve,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	/// <summary>The tween whose onFinished list is running.</summary>
	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	/// <summary>Shapes the progress when <see cref="method"/> is Curve (straight line when unset).</summary>
	public AnimationCurve animationCurve;
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	public int tweenGroup;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted;
	float mWaited;
	float mFactor;
	float mDirection = 1f;

	/// <summary>Progress from 0 (from) to 1 (to), before the easing method is applied.</summary>
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	void Update()
	{
		if (!enabled) return;
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!mStarted)
		{
			mStarted = true;
			mWaited = 0f;
		}
		if (mWaited < delay)
		{
			mWaited += delta;
			if (mWaited < delay) return;
			delta = mWaited - delay;
		}

		mFactor += (duration > 0f ? delta / duration : 1f) * mDirection;
		bool finished = false;
		if (style == Style.Loop)
		{
			if (mFactor > 1f || mFactor < 0f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f) { mFactor = 2f - mFactor; mDirection = -mDirection; }
			else if (mFactor < 0f) { mFactor = -mFactor; mDirection = -mDirection; }
			mFactor = Mathf.Clamp01(mFactor);
		}
		else if ((mDirection > 0f && mFactor >= 1f) || (mDirection < 0f && mFactor <= 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			finished = true;
		}

		Sample(mFactor, finished);
		if (finished) Finish();
	}

	/// <summary>A tween that reached its end stops and runs its onFinished list (one-shot entries once).</summary>
	void Finish()
	{
		enabled = false;
		UITweener previous = current;
		current = this;
		try
		{
			EventDelegate.Execute(onFinished);
		}
		finally
		{
			current = previous;
		}
	}

	/// <summary>Puts the value at the given progress, after the easing method.</summary>
	public void Sample(float factor, bool isFinished)
	{
		OnUpdate(Ease(Mathf.Clamp01(factor)), isFinished);
	}

	float Ease(float f)
	{
		switch (method)
		{
			case Method.EaseIn: return 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - f));
			case Method.EaseOut: return Mathf.Sin(0.5f * Mathf.PI * f);
			case Method.EaseInOut: return f - Mathf.Sin(2f * Mathf.PI * f) / (2f * Mathf.PI);
			case Method.BounceIn: return 1f - Bounce(1f - f);
			case Method.QuadIn: return f * f;
			case Method.QuadOut: return 1f - (1f - f) * (1f - f);
			case Method.QuadInOut: return f < 0.5f ? 2f * f * f : 1f - 2f * (1f - f) * (1f - f);
			case Method.CubicIn: return f * f * f;
			case Method.CubicOut: return 1f - (1f - f) * (1f - f) * (1f - f);
			case Method.SmoothStep: return f * f * (3f - 2f * f);
			case Method.Curve: return animationCurve != null ? animationCurve.Evaluate(f) : f;
			default: return f;
		}
	}

	/// <summary>A ball dropped to the end: three rebounds of falling height, landing at 1.</summary>
	static float Bounce(float f)
	{
		if (f < 1f / 2.75f) return 7.5625f * f * f;
		if (f < 2f / 2.75f) { f -= 1.5f / 2.75f; return 7.5625f * f * f + 0.75f; }
		if (f < 2.5f / 2.75f) { f -= 2.25f / 2.75f; return 7.5625f * f * f + 0.9375f; }
		f -= 2.625f / 2.75f;
		return 7.5625f * f * f + 0.984375f;
	}

	/// <summary>Sets the animated value for the eased progress (0 = from, 1 = to).</summary>
	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play() { Play(true); }

	/// <summary>Runs the tween toward `to` (forward) or back toward `from`, from where it stands now.</summary>
	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward() { Play(true); }

	public void PlayReverse() { Play(false); }

	/// <summary>Reverses the direction of play and runs on.</summary>
	public void Toggle()
	{
		Play(mFactor > 0f ? mDirection < 0f : true);
	}

	/// <summary>Goes back to the start of the current direction (from when playing forward) and waits for the delay again.</summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }

	public void SetOnFinished(EventDelegate del)
	{
		onFinished.Clear();
		EventDelegate.Add(onFinished, del);
	}

	public void AddOnFinished(EventDelegate.Callback del) { EventDelegate.Add(onFinished, del); }

	public void AddOnFinished(EventDelegate del) { EventDelegate.Add(onFinished, del); }

	/// <summary>
	/// The tween of type T on the object (added if missing), set to run once forward from its start over the
	/// duration.
	/// </summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.duration = duration;
		comp.delay = 0f;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}

	/// <summary>
	/// Used by the Begin of each tween after from/to are set: with a zero duration (and no delay) the value is put at the end at
	/// once, and the tween finishes (running onFinished) on its next frame.
	/// </summary>
	protected static void EndIfInstant(UITweener comp)
	{
		if (comp.duration > 0f || comp.delay > 0f) return;
		comp.Sample(1f, false);
	}
}
