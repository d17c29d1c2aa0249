using System;
using System.Collections.Generic;
using UnityEngine;
using Xenon;

/// <summary>
/// A debug overlay that keeps the download spinner and the poor-connection indicator in sync with
/// the asset and data managers on every frame, whether or not the counter is shown. When the
/// counter is shown, it also displays a frame-rate reading capped to the quality settings, camera
/// fill-rate coverage, battery estimates and the current quality setting. The static Show, Hide and
/// Toggle methods put the element on UI layer 250 or dismiss it, and record the result in a flag
/// shared by every instance. Between OnEnter and OnExit the element listens for quality-setting
/// changes and poor-network events, which update the cap and the indicators.
/// </summary>
public class FPSCounterUIController : UIElement, IEventListener
{
	private static readonly string UIKey = "fps.counter";
	public static readonly long TimeToLeaveLabel = 10; // seconds

	private static readonly float updateInterval = 0.5f; // How often should the number update (in seconds)

	/// <summary>
	/// Start of the current FPS sample window and the frames counted in it; Update resets both each
	/// time it produces a reading.
	/// </summary>
	private float _lastTime;
	private int _frames;

	public UILabel FPSLabel;
	public UILabel FPSTextLabel;
	public UILabel FarClipLabel;
	public UILabel FOVLabel;

	public UIGrid loadingAssetContainer;

	public UILabel marmosetCoverageLabel;
	public UILabel marmosetCoveragePercent;

	public UILabel batteryInfoLabel;
	public UILabel batteryDischargeLabel;

	public UIWidget downloadingContainer;
	public UIWidget downloadSpinnerContainer;
	public UIWidget poorConnectionContainer;

	/// <summary>
	/// Static, so Toggle can decide between Show and Hide without an instance; only Show and Hide
	/// write it.
	/// </summary>
	private static bool IsFPSCounterVisible;

	private bool _shouldShowCounter;
	private List<UILabel> _allLabels = new List<UILabel>();
	/// <summary>
	/// Upper clamp for the displayed FPS; Start and the quality-changed event replace this default
	/// with the quality manager's frame rate.
	/// </summary>
	private int _cap = 30;
	private bool _isDownloading;
	/// <summary>
	/// Index into _allLabels of the one enabled number label; it starts at 0, and label 0 begins
	/// disabled, so the first swap is harmless.
	/// </summary>
	private int _lastFPS;
	/// <summary>
	/// -1 makes the first real estimate always differ, so the battery labels are filled in on the
	/// first pass.
	/// </summary>
	private float _lastBatteryEstimate = -1;
	/// <summary>
	/// Time.time of the last frame that reported a download, used by CheckDownloading for its
	/// 2-second grace period.
	/// </summary>
	private float _timeLastDownloading;
	/// <summary>
	/// Count serves as a "nothing saved" marker; nothing in this class changes it, so the quality
	/// label is refreshed on every Update while the counter is shown.
	/// </summary>
	private QualityDefines.QualitySetting _savedQualitySetting = QualityDefines.QualitySetting.Count;

	protected void Start()
	{
		_shouldShowCounter = ShouldShowFPSCounter();

		if (_shouldShowCounter)
		{
			_cap = RalveRen.Instance.GetQualitySettingsManager().FrameRate;

			GameObject fpsLabelGO = FPSLabel.gameObject;
			Transform fpsLabelTransform = fpsLabelGO.transform;
			// Builds one label for each value from 0 to MaxFrameRate inclusive, so a reading is
			// shown by enabling label [fps] instead of rewriting text.
			for (int i = 0; i <= QualitySettingsManager.MaxFrameRate; ++i)
			{
				GameObject labelGO = GameObject.Instantiate<GameObject>(fpsLabelGO);
				Transform labelTransform = labelGO.transform;
				labelTransform.SetParent(fpsLabelTransform.parent);
				labelTransform.localScale = fpsLabelTransform.localScale;
				labelTransform.localPosition = fpsLabelTransform.localPosition;
				labelTransform.localRotation = Quaternion.identity;

				UILabel label = labelGO.GetComponent<UILabel>();
				label.text = i.ToString();
				_allLabels.Add(label);

				label.enabled = false;
			}

			// The template only serves as the source for the clones, so it is hidden.
			FPSLabel.enabled = false;

			marmosetCoverageLabel.enabled = false;
			marmosetCoveragePercent.enabled = false;
			
			batteryInfoLabel.enabled = false;
			batteryDischargeLabel.enabled = false;
		}
		else
		{
			// With the counter off, the counter widgets are deactivated outright rather than just
			// disabled.
			FPSLabel.gameObject.SetActive(false);
			FPSTextLabel.gameObject.SetActive(false);

			marmosetCoverageLabel.gameObject.SetActive(false);
			marmosetCoveragePercent.gameObject.SetActive(false);
			
			batteryInfoLabel.gameObject.SetActive(false);
			batteryDischargeLabel.gameObject.SetActive(false);
		}

		// Kept active but transparent, so CheckDownloading's fade-in starts from alpha 0.
		downloadingContainer.gameObject.SetActive(true);
		downloadingContainer.alpha = 0f;

		if (_shouldShowCounter && _savedQualitySetting == QualityDefines.QualitySetting.Count)
		{
			UpdateQualitySetting(QualityDetection.GetQualitySettingCached());
		}
	}

	private void UpdateQualitySetting(QualityDefines.QualitySetting quality_setting, string bundleType = "")
	{
		FarClipLabel.gameObject.SetActive(true);
		FarClipLabel.text = quality_setting.ToString() + " " + bundleType;
	}

#region IUIManager.IUIElement Methods
	protected override void OnEnter(int direction, object param)
	{
		// Registers the same two events that OnExit detaches, so entering and exiting must stay
		// paired.
		var eventManager = RalveRen.Instance.GetEventManager();
		eventManager.AddListener(this, QualitySettingsManager.QualitySettingChangedEventName);
		eventManager.AddListener(this, NetworkManager.PoorNetworkConditionEventName);
	}

	protected override void OnExit(int direction)
	{
		var eventManager = RalveRen.Instance.GetEventManager();
		eventManager.DetachListener(this, QualitySettingsManager.QualitySettingChangedEventName);
		eventManager.DetachListener(this, NetworkManager.PoorNetworkConditionEventName);
	}

	public bool HandleEvent(IEvent evt)
	{
		string name = evt.GetName();

		// Refreshes only the cap; the new limit takes effect at the next FPS reading.
		if (name == QualitySettingsManager.QualitySettingChangedEventName)
		{
			RalveRen app = RalveRen.Instance;
			if (app != null)
				_cap = app.GetQualitySettingsManager().FrameRate;
		}
		else if (name == NetworkManager.PoorNetworkConditionEventName)
		{
			PoorConnectionWhileDownloading(isPoorConnection: true);
		}

		// Returns false for every event.
		return false;
	}
#endregion

	public static void Toggle()
	{
		if(IsFPSCounterVisible)
		{
			Hide();
		}
		else
		{
			Show();
		}
	}

	public static void Show()
	{
		if(RalveRen.Instance != null)
		{
			IsFPSCounterVisible = true;
			// Layer 250 is the same layer Hide dismisses.
			RalveRen.Instance.GetUIManager().QueueReplaceLayer(250, UIKey, null);
		}
	}

	public static void Hide()
	{
		// Hide does nothing unless ShouldShowFPSCounter returns true.
		if(RalveRen.Instance != null && ShouldShowFPSCounter())
		{
			IsFPSCounterVisible = false;
			RalveRen.Instance.GetUIManager().DismissAllFromLayer(250, false);
		}
	}

	public static bool IsVisible { get { return IsFPSCounterVisible; } }

	// Update is called once per frame
	protected void Update()
	{
		RalveRen app = RalveRen.Instance; // Cache access
		if (app == null)
			return;

		AssetManager assetMgr = app.GetAssetManager(); // Cache access
		if (assetMgr == null)
			return;

		// Local access
		AssetManager dataMgr = app.GetDataManager();
		if (dataMgr == null)
			return;

		// Watch for downloads and show/hide spinner as appropriate
		CheckDownloading(assetMgr.Downloading || dataMgr.Downloading);

		if (_shouldShowCounter && _allLabels != null)
		{
			// FPS label
			_frames += 1;

			float timeNow = Time.realtimeSinceStartup;

			// Example: 35 frames over 0.6 s gives 58.3, which Ceil turns into 59 and a cap of 30
			// clamps to 30.
			if (timeNow > _lastTime + updateInterval)
			{
				float fps = _frames / (timeNow - _lastTime);
				_frames = 0;
				_lastTime = timeNow;

				int fpsClamped = Mathf.Clamp((int)Mathf.Ceil(fps), 0, _cap);

				// Update the numeric display
				if (_lastFPS != fpsClamped)
				{
					// Swaps the enabled label only when the value changes, leaving exactly one
					// number visible.
					_allLabels[_lastFPS].enabled = false;
					_lastFPS = fpsClamped;
					_allLabels[_lastFPS].enabled = true;
				}

			}

			// Fillrate label
			Camera cam = Camera.main;

			if (cam != null)
			{
				FillrateTool fillrate = FillrateTool.SharedInstance;

				if (fillrate != null)
				{
					if (!marmosetCoverageLabel.enabled)
					{
						marmosetCoverageLabel.enabled = marmosetCoveragePercent.enabled = true;
					}

		            float coverage = fillrate.CurrentCoverage;
					// The cast truncates, so a coverage of 42.9 shows as "42%".
					marmosetCoveragePercent.text = ((int)(coverage)).ToString() + "%";
				}
				else
				{
					if (marmosetCoverageLabel.enabled)
					{
						marmosetCoverageLabel.enabled = marmosetCoveragePercent.enabled = false;
					}
				}
			}

			AppProxy app_proxy = AppProxy.Instance;
			if (app_proxy != null)
			{
				BatteryUsageTool batteryUsageTool = app_proxy.gameObject.GetComponent<BatteryUsageTool>();
				if (batteryUsageTool != null)
				{
					if(!batteryInfoLabel.enabled)
					{
						batteryInfoLabel.enabled = true;
					}

					if(!batteryDischargeLabel.enabled)
					{
						batteryDischargeLabel.enabled = true;
					}

					if (batteryUsageTool.HasTimeEstimate())
					{
						float batteryTimeEstimate = batteryUsageTool.EstimateTotalBatteryDurationCompleteSession();

						// Labels are rebuilt only when the estimate changes; TimeSpan.Hours drops
						// whole days, so 5400 s shows as "01h:30m".
						if (batteryTimeEstimate != _lastBatteryEstimate)
						{
							float batteryTimeRemaining = batteryTimeEstimate;

							var timeSpan = TimeSpan.FromSeconds(batteryTimeRemaining);

							string hms = string.Format("{0:D2}h:{1:D2}m", timeSpan.Hours, timeSpan.Minutes);
							batteryInfoLabel.text = "Battery Life: " + hms;

							_lastBatteryEstimate = batteryTimeRemaining;

							BatteryUsageTool.BatteryDischargeRate dischargeRate = batteryUsageTool.EstimateDischargeRate();
							batteryDischargeLabel.text = "Battery Discharge Rate: " + dischargeRate.ToString();
						}
					}
				}
				else
				{
					if(batteryInfoLabel.enabled)
					{
						batteryInfoLabel.enabled = false;
					}

					if(batteryDischargeLabel.enabled)
					{
						batteryDischargeLabel.enabled = false;
					}
				}
			}
		}

		if (_shouldShowCounter && _savedQualitySetting == QualityDefines.QualitySetting.Count)
		{
			string bundle_type = Platforms.SavedBundleType;
			string cut_str = "Android";
			int find_index = bundle_type.IndexOf(cut_str);
			if(find_index >= 0)
			{
				// Drops the first cut_str.Length characters, so "AndroidETC2" becomes "ETC2".
				bundle_type = bundle_type.Substring(cut_str.Length);
			}

			UpdateQualitySetting(QualityDetection.GetQualitySettingCached(), bundle_type);
		}
	}

	// Show/hide downloadingContainer as downloads begin and complete
	private void CheckDownloading(bool isDownloading)
	{
		bool wasDownloading = _isDownloading;

		float t = Time.time;
		// While downloads continue, _timeLastDownloading is refreshed every frame, so this stays
		// true; it turns false only 2 s after the last downloading frame.
		bool justStartedPoorConnection = (t - _timeLastDownloading < 2f);

		// Download start: fade the container in and snap the spinner to visible and the
		// poor-connection sign to hidden.
		if (!wasDownloading && isDownloading)
		{
			// Just started downloading
			GameObject go = downloadingContainer.gameObject;
			go.SetActive(true);
			_isDownloading = true;

			// Fade in
			TweenAlpha.Begin(go, 0.14f, 1f);

			PoorConnectionWhileDownloading(isPoorConnection: false, force: true);
		}
		else if (wasDownloading && !justStartedPoorConnection)
		{
			// Fade-out happens once, after the grace period; clearing _isDownloading stops it from
			// repeating, and the container is deactivated when the tween finishes.
			GameObject go = downloadingContainer.gameObject;
			go.SetActive(true);
			_isDownloading = false;

			// Fade out
			TweenAlpha tween = TweenAlpha.Begin(go, 0.14f, 0f);
			EventDelegate.Add(tween.onFinished, OnDownloadingContainerTweenFinished, true);
		}

		if (isDownloading)
		{
			_timeLastDownloading = t;
		}
	}

	private void OnDownloadingContainerTweenFinished()
	{
		downloadingContainer.gameObject.SetActive(false);
	}

	private void PoorConnectionWhileDownloading(bool isPoorConnection, bool force = false)
	{
		// force makes the swap instant by using a zero-length tween.
		float duration = (force ? 0f : 0.14f);
		TweenAlpha.Begin(downloadSpinnerContainer.gameObject, duration, (isPoorConnection ? 0f : 1f));
		TweenAlpha.Begin(poorConnectionContainer.gameObject, duration, (isPoorConnection ? 1f : 0f));
	}

	private static bool ShouldShowFPSCounter()
	{
		// Returns a constant false, which Start and Hide both consult.
		return false;
	}
}
