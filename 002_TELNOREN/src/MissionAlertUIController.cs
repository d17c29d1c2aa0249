/*
 * Queues a timed mission alert popup built from a batch of mission alerts. Show builds the data
 * and queues it on the highlight layer unless an alert is already on screen, and Setup copies that
 * data into the labels. Update slides the container in on the first frame and counts down
 * autoDismissTime, after which OnClick fades the popup out and closes it. OnConfirm instead closes
 * at once and queues the event that shows the missions screen.
 */
using System;
using UnityEngine;

/// <summary>
/// Popup data for a mission alert
/// </summary>
public sealed class MissionAlertData : IPopupData {
	public string title;
	public string missionName;
	public string missionCategory;
}

public class MissionAlertUIController : PopupBehaviour {
	/// <summary>
	/// Set in OnEnter and cleared in OnExit; while it is set, Show drops new alert batches rather
	/// than queueing them.
	/// </summary>
	private static bool IsShowingAlerts; 

	private static readonly string UIKey = "missionAlertPopup";

	public static void Show(MissionManager.MissionAlert[] alerts, Action onClosed) {
		if (!IsShowingAlerts) {
			MissionAlertData data = BuildMissionAlertDataFromAlerts(alerts);
			if (!string.IsNullOrEmpty(data.title)) {
				RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, data, (int)UILayerEnums.Highlight, 0, onClosed);
			}
		}
	}

	/// <summary>
	/// data is expected to be MissionAlertData; any other type is logged and leaves the labels
	/// untouched.
	/// </summary>
	protected override void Setup(IPopupData _data, bool permanent) {
		base.Setup(_data, permanent);
		data = _data as MissionAlertData;
		if (data != null) {
			titleLabel.text = data.title;
			missionNameLabel.text = data.missionName;
			if (missionLabel != null) {
				missionLabel.text = RalveRen.Instance.GetLocalizationManager().T("tf_missionsButton");
			}
		}
		else {
			LoggingManager.LogError("Invalid data type " + (_data == null ? "<null>" : _data.GetType().ToString()) + " passed to " + GetType().Name);
		}
	}

	private static MissionAlertData BuildMissionAlertDataFromAlerts(MissionManager.MissionAlert[] alerts) {
		MissionAlertData data = new MissionAlertData();

		ProtoDBManager protoDB = RalveRen.Instance.GetProtoDB();
		LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();
		MissionManager missions = RalveRen.Instance.GetProfile().MissionManager;

		int matchingMissions = 0;
		bool HasActivatedMissions = false;
		bool HasCollectableMissions = false;
		bool HasExpiringMissions = false;
		long timeOfNextExpiration = -1;

		for (int i = 0; i < alerts.Length; ++i) {
			MissionManager.MissionAlert alert = alerts[i];
			MissionPrototype proto = protoDB.GetPrototype<MissionPrototype>(alert.missionProtoID);
			if (proto != null) {
				// Name and category are overwritten for each alert, so the last alert with a known
				// prototype wins; multi-mission titles later clear the name.
				data.missionName = loc.T(proto.Name);
				data.missionCategory = proto.Category;
			}
			switch (alert.alertCode) {
			case MissionManager.MissionAlertStatus.FailureWarning:
				HasExpiringMissions = true;
				MissionInstance missionInstance = missions.GetMissionByProtoID(alert.missionProtoID);
				// Keeps the smallest remaining time, with -1 meaning none seen yet; alerts with
				// 300 and 120 seconds left give 120.
				long timeRemaining = missionInstance.GetSecondsRemaining(protoDB);
				if (timeOfNextExpiration < 0 || timeOfNextExpiration > timeRemaining) {
					timeOfNextExpiration = timeRemaining;
				}
				break;
			case MissionManager.MissionAlertStatus.Activated:
				HasActivatedMissions = true;
				break;
			case MissionManager.MissionAlertStatus.Collectable:
				HasCollectableMissions = true;
				break;
			default:
				// Other alert codes set no flag and skip the counter below.
				continue;
			}
			matchingMissions++;
		}

		// Title priority is expiring first, then mixed new and complete, then new only, then
		// complete; the expiring title and the singular forms keep the mission name.
		if (HasExpiringMissions) {
			string timeText = Helpers.PrettyPrintTimeString(timeOfNextExpiration, true, false, true, false);
			data.title = loc.T("tf_missions_alert_expiring",  new string[] {"0", timeText });
		}
		else if (HasActivatedMissions && HasCollectableMissions) {
			// Mixed example: one activated alert and two collectable alerts give a count of 3.
			data.title = loc.T("tf_missions_alert_mixed", new string[] { "0", matchingMissions.ToString() });
			data.missionName = string.Empty;
		}
		else if (HasActivatedMissions) {
			if (matchingMissions > 1) {
				data.title = loc.T("tf_missions_alert_new_multiple", new string[] { "0", matchingMissions.ToString() });
				data.missionName = string.Empty;
			}
			else {
				data.title = loc.T("tf_missions_alert_new");
			}
		}
		else if (matchingMissions > 1) {
			data.title = loc.T("tf_missions_alert_complete_multiple", new string[] { "0", matchingMissions.ToString() });
			data.missionName = string.Empty;
		}
		else {
			data.title = loc.T("tf_missions_alert_complete");
		}

		return data;
	}

	protected override void OnEnter(int direction, object param) {
		base.OnEnter(direction, param);

		IsShowingAlerts = true;

		// The popup starts at tweenInOrigin, and Update tweens it to the local origin on the first
		// frame.
		containerObject.transform.localPosition = tweenInOrigin;
	}

	protected override void OnExit(int direction) {
		IsShowingAlerts = false;
	}

	public void OnConfirm() {
		Close();
		RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent(MissionsUC.ShowMissionsEventName));
	}

	public void OnClick() {
		// isFading keeps a click during a fade from starting a second fade.
		if (!isFading) {
			isFading = true;

			TweenAlpha tweenAlpha = TweenAlpha.Begin(containerObject.gameObject, tweenTime, 0.0f);
			tweenAlpha.AddOnFinished(delegate() {
				Close();
			});
		}
	}


	private MissionAlertData data;
	private bool isFading;
	private bool isFirstFrame = true;

	public Vector3 tweenInOrigin;
	public UIWidget containerObject;
	public UILabel titleLabel;
	public UILabel missionNameLabel;
	public UIAnchor anchor;
	public UILabel missionLabel;
	public float autoDismissTime = 5.0f;
	public float tweenTime = 0.75f;

	protected void Update() {
		// when the alert hub is displayed, tween to the origin
		if (isFirstFrame) {
			isFirstFrame = false;
			TweenPosition.Begin(containerObject.gameObject, tweenTime, Vector3.zero);
		}
		// With the default 5 seconds, the countdown drops below zero after about 5 seconds of
		// frames and starts the fade once.
		if (autoDismissTime < 0 && !isFading) {
			OnClick();
		}
		autoDismissTime -= Time.deltaTime;
	}
}
