/*
 * Popup explaining daily missions with a live countdown. Setup fills in the texts, shows the time
 * left from the missions controller and listens for the daily timer event. Each event updates the
 * countdown with its value, and Teardown stops listening.
 */
using UnityEngine;

public class MissionsDailiesExplanationHub : PopupBehaviour, IEventListener {
	private const int uiLayer = (int)UILayerEnums.DefaultPopupLayer;

	public static readonly string UIKey = "watchtower.missions.dailiesExplanation";

	/// <summary>
	/// Queued on the default popup layer; importance, close callback and group identifier go
	/// straight to the popup manager.
	/// </summary>
	public static void Show(int importance = 50, string uiGroupIdentifier = null, System.Action onCloseCB = null) {
		RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, null, uiLayer, importance, onCloseCB, false, uiGroupIdentifier);
	}

	[SerializeField]
	private UILabel descLabel = null;

	[SerializeField]
	private UILabel closeButtonLabel = null;

	[SerializeField]
	private UILabel dailyTimeLeftLabel = null;
	
	private RalveRen _app;

	protected override void Setup(IPopupData _data, bool _permanent) {
		_app = RalveRen.Instance;

		descLabel.text = _app.GetLocalizationManager().T("tf_missions_dailies_explanation");
		closeButtonLabel.text = _app.GetLocalizationManager().T("tf_continue");

		UpdateTimeLeft();
		_app.GetEventManager().AddListener(this, MissionsUC.DailyMissionTimerEventName);
	}

	protected override void Teardown() {
		_app.GetEventManager().DetachListener(this, MissionsUC.DailyMissionTimerEventName);
		_app = null;
	}

	public bool HandleEvent(IEvent evt) {
		if (evt.GetName().Equals(MissionsUC.DailyMissionTimerEventName)) {
			// The event data is read as the time left, as a long.
			UpdateTimeLeft((long)evt.GetData());
		}
		return false;
	}

	private void UpdateTimeLeft(long timeLeft = -1) {
		// A negative value, including the default -1, means none was given, so the time is fetched
		// from the missions controller.
		if (timeLeft < 0) {
			timeLeft = _app.GetMissionsController().GetDailyMissionTimeLeft();
		}
		dailyTimeLeftLabel.text = _app.GetLocalizationManager().T("tf_missions_daily_time_left_pattern", new string[] {"time", Helpers.PrettyPrintTimeString(timeLeft, true)});
	}
}
