/*
 * Drives the daily-spin lantern and floater in the watchtower. It listens for the room-ready and
 * info-loaded events, and each frame it asks the spin controller to refresh until its data is
 * marked loaded. The floater is only touched after the room-ready event, and from then on it is
 * kept in step with whether a free spin is available.
 */
using UnityEngine;

public class DailySpinPrizeWheelController : MonoBehaviour, IEventListener {
	public GameObject dailySpinLantern;
	public GameObject dailySpinFloater;

	private RalveRen _app;
	private DailySpinUIController _controller;

	private bool dailySpinActive = false;
	private bool freeSpinAvailable = false;

	void Start()
	{
		_app = RalveRen.Instance;
		if(_app != null)
		{
			_app.GetEventManager().AddListener(this, DailySpinWatchtowerRoom.DailySpinRoomReadyEventName);
			_app.GetEventManager().AddListener(this, DailySpinUIController.DailySpinControllerInfoLoaded);

			_controller = _app.GetDailySpinUIController();
			// Marks the data as not loaded, so Update keeps calling RefreshSpinData while the
			// profile is Ready and this flag stays false.
			_controller.dataLoaded = false;
		}
	}

	void OnDestroy()
	{
		if (_app != null)
		{
			_app.GetEventManager().DetachListener(this, DailySpinWatchtowerRoom.DailySpinRoomReadyEventName);
			_app.GetEventManager().DetachListener(this, DailySpinUIController.DailySpinControllerInfoLoaded);
		}
	}
	
	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName().Equals(DailySpinWatchtowerRoom.DailySpinRoomReadyEventName))
		{
			// Showing the lantern and setting dailySpinActive lets Update start managing the
			// floater.
			dailySpinLantern.SetActive(true);
			dailySpinActive = true;
		}

		if (evt.GetName().Equals(DailySpinUIController.DailySpinControllerInfoLoaded))
		{
			// Free-spin availability is read only when this event arrives, so the floater shows
			// the value from the latest load.
			freeSpinAvailable = _controller.FreeSpinAvailable();
		}

		return false;
	}

	void Update()
	{
		if (_app.GetProfile().Ready && !_controller.dataLoaded)
		{
			_controller.RefreshSpinData();
		}

		// Calls SetActive only when the floater's state differs from the wanted state, which
		// avoids setting it on every frame.
		if (dailySpinActive && dailySpinFloater.activeSelf != freeSpinAvailable)
		{
			dailySpinFloater.SetActive(freeSpinAvailable);
		}
	}
}
