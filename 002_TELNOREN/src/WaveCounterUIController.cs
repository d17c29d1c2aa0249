/*
 * Plays a timed wave banner and then closes itself. Show opens it, and OnEnterWithLayer stores the
 * params and starts Animate. Each step then starts a tween whose finish triggers the next: slide
 * the wave label in, brighten it, optionally fade up the bar, wait, scale up the fight label, and
 * wait again. Finally it slides out, calls onDoneCallback and goes back one UI step. The public
 * fields set the durations.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class WaveCounterUIController : UIElement
{
	public static readonly string UIKey = "wavecounterui";

	public UILabel waveLabel;
	public UIWidget lineTexture;
	public UILabel fightLabel;
	public UILabel fightLabelAnimated;
	public float labelZoomInDuration = 0.2f;
	public float labelResumeFadeIn = 0.1f;
	public float barFadeIn = 0.4f;
	public float afterBarPause = 1f;
	public float fightAnimateDuration = 0.4f;
	public float afterFightPause = 2f;
	public float animateOutDuration = 0.5f;

	private WaveCounterUIControllerParams _params;

	public bool DebugAnimate = false;

	#region Public Params Class

	public class WaveCounterUIControllerParams
	{
		public int waveNumber;
		public int totalWaves;
		public Action onDoneCallback;
		public int layer;
		public bool showFight = true;
	}

	#endregion


	#region Public Static Methods

	public static void Show(WaveCounterUIControllerParams p)
	{
		RalveRen.Instance.GetUIManager().Show(
			WaveCounterUIController.UIKey,
			p,
			UIGroupStack.ShowFlag.Overlay | UIGroupStack.ShowFlag.NewGroup,
			150);
	}

	#endregion

	#region UIElement Overrides

	/// <summary>
	/// Writes the assigned layer into the caller's params object before animating.
	/// </summary>
	protected override void OnEnterWithLayer(int direction, object param, int layer)
	{
		_params = param as WaveCounterUIControllerParams;
		_params.layer = layer;

		Animate();
	}

	/// <summary>
	/// Setting DebugAnimate, also in edit mode, replays the sequence once; missing params default
	/// to wave 0 of 0, shown as 1 of 0.
	/// </summary>
	public void Update()
	{
		if (DebugAnimate)
		{
			if (_params == null)
				_params = new WaveCounterUIControllerParams();
			DebugAnimate = false;
			Animate();
		}
	}

	/// <summary>
	/// Zeroes only x, undoing the ±1000 offsets AnimateOut leaves, so a replay starts centred.
	/// </summary>
	private void ResetPos(GameObject o)
	{
		var localP = o.transform.localPosition;
		o.transform.localPosition = new Vector3(0, localP.y, localP.z);
	}

	public void Animate()
	{
		ResetPos(waveLabel.gameObject);
		ResetPos(lineTexture.gameObject);
		ResetPos(fightLabel.gameObject);
		ResetPos(fightLabelAnimated.gameObject);

		// waveNumber is zero-based: waveNumber 2 with totalWaves 5 passes 3 and 5.
		var text = RalveRen.Instance.GetLocalizationManager().T("tf_wave_counter", "wave", (_params.waveNumber + 1).ToString(), "numWaves", _params.totalWaves.ToString());
		waveLabel.text = text;
		// Captured after ResetPos, so the label slides from x=1000 back to x=0.
		var waveLabelP = waveLabel.transform.localPosition;
		waveLabel.transform.localPosition += Vector3.right * 1000;

		waveLabel.alpha = 0.7f; // barely visible until we fade it up
		lineTexture.alpha = 0;
		fightLabel.alpha = 0;
		fightLabelAnimated.alpha = 0;
		fightLabelAnimated.transform.localScale = Vector3.one;

		// Each hook is added one-shot, so every step advances only once per run.
		EventDelegate.Add(TweenPosition.Begin(waveLabel.gameObject, labelZoomInDuration, waveLabelP).onFinished, FadeUpWaveCounter, true);
	}

	private void FadeUpWaveCounter()
	{
		var t = TweenAlpha.Begin(waveLabel.gameObject, labelResumeFadeIn, 1f); // waveLabel back up to bright
		// Without the fight banner, the bar and fight steps are skipped.
		if (_params.showFight)
			EventDelegate.Add(t.onFinished, FadeUpBar, true);
		else
			EventDelegate.Add(t.onFinished, PauseAgain, true);
	}

	private void FadeUpBar()
	{
		EventDelegate.Add(TweenAlpha.Begin(lineTexture.gameObject, barFadeIn, 1f).onFinished, Pause, true);
	}

	private void Pause()
	{
		EventDelegate.Add(TweenWait.Begin(lineTexture.gameObject, afterBarPause).onFinished, FadeInFight, true);
	}

	private void FadeInFight()
	{
		fightLabel.alpha = 1;
		fightLabelAnimated.alpha = 1;
		TweenAlpha.Begin(fightLabelAnimated.gameObject, fightAnimateDuration, 0);
		EventDelegate.Add(TweenScale.Begin(fightLabelAnimated.gameObject, fightAnimateDuration, Vector3.one * 3).onFinished, PauseAgain, true);
	}

	private void PauseAgain()
	{
		EventDelegate.Add(TweenWait.Begin(lineTexture.gameObject, afterFightPause).onFinished, AnimateOut, true);
	}

	/// <summary>
	/// Only the wave label's tween leads to OnDone; with the default 0.5 and 0.4 seconds, the fight
	/// label and bar finish no later.
	/// </summary>
	private void AnimateOut()
	{
		EventDelegate.Add(TweenPosition.Begin(waveLabel.gameObject, animateOutDuration, waveLabel.transform.localPosition - Vector3.right * 1000).onFinished, OnDone, true);
		TweenPosition.Begin(fightLabel.gameObject, animateOutDuration, fightLabel.transform.localPosition + Vector3.right * 1000);
		TweenAlpha.Begin(lineTexture.gameObject, barFadeIn, 0);
	}

	private void OnDone()
	{
		// notify delegate that we're finished
		if (_params != null && _params.onDoneCallback != null)
			_params.onDoneCallback();

		// close this ui
		RalveRen.Instance.GetUIManager().GoBackBy(1);
	}

	protected override void OnExit( int direction ) { }

	#endregion
}
