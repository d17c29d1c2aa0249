using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Fades a coloured overlay between transparent and opaque, queuing callbacks that run when the
/// current fade finishes. Starting a new fade while one is running first runs every pending
/// callback, and a fade-in ends by deactivating the overlay.
/// </summary>
public class FadeToColorController : UIElement
{
	public UITexture FadeOverlay;

	public static readonly float STANDARD_FADE_DURATION = 0.1f;

	public bool IsFadedOut
	{
		get { return _currentState == FadeState.FadeOut; }
	}

	public bool IsFadedIn
	{
		get { return _currentState == FadeState.FadeIn; }
	}

	public bool IsFading
	{
		get { return _currentTween != null; }
	}

	public enum FadeState
	{
		FadeIn,
		FadeOut,
	}

	private UITweener _currentTween;
	private FadeState _currentState;

	private List<Action> _callbacks = new List<Action>();

	public void AddCallbackOnFadeComplete(Action cb)
	{
		if (cb == null)
			return;

		// With no tween running, the callback runs at once instead of waiting.
		if (IsFading)
		{
			_callbacks.Add(cb);
		}
		else
		{
			cb();
		}
	}

	public void FadeOut(Color color, float time, Action cb = null)
	{
		if (_currentTween != null)
		{
			_currentTween.CancelInvoke();
			ExecuteCB();
		}

		FadeOverlay.color = color;

		// A null cb is still queued; ExecuteCB skips nulls.
		_callbacks.Add(cb);

		FadeOverlay.gameObject.SetActive(true);
		FadeOverlay.alpha = 0f;

		// Already faded out: no tween starts, so the overlay is set back to opaque here.
		if (IsFadedOut)
		{
			FadeOverlay.alpha = 1f;
			if (!IsFading)
			{
				ExecuteCB();
			}
			return;
		}

		_currentState = FadeState.FadeOut;
		// It always starts from 0, because alpha was reset just above.
		_currentTween = TweenAlpha.Begin(FadeOverlay.gameObject, time, 1f, FadeOverlay.alpha);

		// With a zero duration the callbacks run at once rather than waiting for onFinished.
		if (time <= 0f)
		{
			ExecuteCB();
		}
		else
		{
			EventDelegate.Add(_currentTween.onFinished, ExecuteCB, true);
		}
	}

	private void FadedIn()
	{
		FadeOverlay.gameObject.SetActive(false);

		ExecuteCB();
	}

	private void ExecuteCB()
	{
		_currentTween = null;
		// Swaps in a fresh list before invoking, so callbacks that start a new fade queue into the
		// new list and are not run here.
		List<Action> tempList = _callbacks;

		_callbacks = new List<Action>();

		for (int i = 0; i < tempList.Count; ++i)
		{
			var func = tempList[i];
			if (func != null)
				func();
		}

		tempList.Clear();
	}

	public void FadeIn(Color color, float time, Action cb = null)
	{
		if (_currentTween != null)
		{
			_currentTween.CancelInvoke();

			ExecuteCB();
		}

		FadeOverlay.color = color;

		_callbacks.Add(cb);

		FadeOverlay.gameObject.SetActive(true);
		FadeOverlay.alpha = 1f;

		if (IsFadedIn)
		{
			if (!IsFading)
			{
				FadedIn();
			}

			return;
		}

		_currentState = FadeState.FadeIn;
		_currentTween = TweenAlpha.Begin(FadeOverlay.gameObject, time, 0f);

		if (time <= 0f)
		{
			FadedIn();
		}
		else
		{
			// FadedIn hides the overlay and then flushes callbacks.
			EventDelegate.Add(_currentTween.onFinished, FadedIn, true);
		}
	}
}
