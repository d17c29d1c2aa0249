/*
 * Daily drip watchtower room. Setup instantiates a daily drip UI, pins it as a floater over the
 * room's PickNode child, and hides or shows it on cutscene start and end. A click shows the hold
 * text during cooldown, or collects the drip when it is active or full. A successful collect plays
 * a sound, asks for a refresh and floats a localized text with the hero points from the response.
 * OnTeardown undoes setup: it detaches the listeners, tears down the text manager, unbinds the
 * floater and destroys the instantiated object.
 */
using System.Collections;
using UnityEngine;

public class DailyDripWatchtowerRoom : WatchtowerRoom
{
	public static readonly string RoomName = "DailyDripRoom";

	/// <summary>
	/// Names of events this room sends to other listeners.
	/// </summary>
	public static readonly string DailyDripRefreshEventName = "DailyDripRefresh";

	public static readonly string DailyDripShowHoldTextEventName = "DailyDripShowHoldText";

	public static readonly string DailyDripAttachTappedVFX = "DailyDripAttachTappedVFX";

	public static readonly string DailyDripAttachUnlockedVFX = "DailyDripAttachUnlockedVFX";

	public CombatTextPlayer textPlayer;

	public GameObject dailyDripPrefab;

	private DailyDripUIController _dailyDrip;

	private FloatersUIController _floatersUI;

	private CombatTextManager _combatTextManager = new CombatTextManager();

	protected override void OnSetup()
	{
		_combatTextManager.Setup();
		// The clone is owned by this room and destroyed in OnTeardown.
		GameObject dailyDripObject = Object.Instantiate(dailyDripPrefab);
		_dailyDrip = dailyDripObject.GetComponent<DailyDripUIController>();
		_dailyDrip.Setup();
		_floatersUI = Object.FindObjectOfType<FloatersUIController>();
		if (_floatersUI != null)
		{
			// The floater is bound to this room's PickNode child, and the drip UI also keeps that
			// node as its tracked object.
			Transform pickNode = base.transform.FindChild("PickNode");
			_dailyDrip.tempTrackObject = pickNode.gameObject;
			int floaterID;
			// The floater ID is stored on the drip UI so OnTeardown can unbind it.
			_floatersUI.BindFloaterToObject(pickNode, _dailyDrip.gameObject, 4, out floaterID, false);
			_dailyDrip.floaterID = floaterID;
		}
		_app.GetEventManager().AddListener(this, CutsceneUIController.EVENT_CUTSCENE_STARTED);
		_app.GetEventManager().AddListener(this, CutsceneUIController.EVENT_CUTSCENE_ENDED);
	}

	protected override void OnTeardown()
	{
		_app.GetEventManager().DetachListener(this, CutsceneUIController.EVENT_CUTSCENE_STARTED);
		_app.GetEventManager().DetachListener(this, CutsceneUIController.EVENT_CUTSCENE_ENDED);
		_combatTextManager.Teardown();
		if (_dailyDrip != null)
		{
			// Unbinds only when the floater UI was found at setup.
			if (_floatersUI != null)
			{
				_floatersUI.UnbindFloater(_dailyDrip.floaterID);
			}
			_dailyDrip.Teardown();
			Object.Destroy(_dailyDrip.gameObject);
			_dailyDrip = null;
		}
	}

	public override void OnUnlocked()
	{
		_app.GetTrackingManager().TrackWatchtowerRoomUnlock(RoomName);
		_app.GetEventManager().TriggerEvent(new ObjectEvent(DailyDripRefreshEventName, null));
	}

	protected override IEnumerator RoomEnterCoroutine(object param)
	{
		yield return null;
	}

	public override void DoClick()
	{
		DailyDripManager dailyDripManager = _app.GetProfile().DailyDripManager;
		// Other display states ignore the click.
		switch (dailyDripManager.GetDisplayState())
		{
		case DailyDripState.InCooldown:
			_app.GetEventManager().TriggerEvent(new ObjectEvent(DailyDripShowHoldTextEventName, null));
			break;
		case DailyDripState.Active:
		case DailyDripState.Full:
			dailyDripManager.PerformCollectDailyDrip(OnDailyDripCollectSuccess, null);
			// The tap VFX event fires as soon as the collect request is made, without waiting for
			// success.
			_app.GetEventManager().TriggerEvent(new ObjectEvent(DailyDripAttachTappedVFX, null));
			break;
		}
	}

	public void OnDailyDripCollectSuccess(Json.Value response)
	{
		// The response may arrive late, so all work is skipped once the app reference compares as
		// null.
		if (!(_app == null))
		{
			_app.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.DailyDrip.ToString()));
			_app.GetEventManager().TriggerEvent(new ObjectEvent(DailyDripRefreshEventName, null));
			// Fills the "count" placeholder with HeroPoints from the response, formatted for the
			// current culture.
			string text = _app.GetLocalizationManager().T("tf_dailydrip_collect_floater", new string[2]
			{
				"count",
				response["HeroPoints"].AsInt.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture)
			});
			if (textPlayer != null && _combatTextManager != null)
			{
				// The floating text appears only when a text player is assigned.
				textPlayer.ShowCombatText(_combatTextManager, text, "Heal", CombatTextPlayer.CombatTextBehavior.FloatUp, true, 0.6f, "daily_drip_flyout_icon", 0f, 1f);
			}
		}
	}

	public override bool SubclassHandleEvent(IEvent evt)
	{
		if (evt.GetName() == CutsceneUIController.EVENT_CUTSCENE_STARTED && _dailyDrip != null)
		{
			_dailyDrip.gameObject.SetActive(false);
		}
		if (evt.GetName() == CutsceneUIController.EVENT_CUTSCENE_ENDED && _dailyDrip != null)
		{
			_dailyDrip.gameObject.SetActive(true);
		}
		return false;
	}
}
