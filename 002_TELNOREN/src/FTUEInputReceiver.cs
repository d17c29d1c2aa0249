using UISystem;

/// <summary>
/// Takes input while the first-time-user experience is showing: OnUpdate registers or unregisters
/// it with the UI input processor as FTUE visibility changes, and OnBack toggles the quit dialog.
/// Setup must run before OnUpdate does anything, and Teardown unregisters and drops the app.
/// </summary>
public class FTUEInputReceiver : IInputReceiver
{
	private RalveRen _app;
	private bool _active = false;

	public void Setup(RalveRen app)
	{
		_app = app;
	}

	public void Teardown()
	{
		_app.GetUIManager().InputProcessor.UnregisterReceiver(this);
		_app = null;
	}

	public void OnUpdate()
	{
		if (_app == null)
			return;

		bool isFTUEShowing = _app.GetFTUEManager().IsFTUEShowing();

		// Registration happens only on a state change, so the receiver is never registered twice.
		if (!_active && isFTUEShowing)
		{
			// FTUE just came up, register
			_app.GetUIManager().InputProcessor.RegisterReceiver(this);
		}
		else if (_active && !isFTUEShowing)
		{
			// FTUE was showing, now gone - unregister
			_app.GetUIManager().InputProcessor.UnregisterReceiver(this);
		}

		// Set and cache state
		_active = isFTUEShowing;
	}

	public int InputReceiverPriority { get { return 50; } }

	public void OnBack()
	{
		if (_app == null)
			return;

		if (WatchtowerUIController.ShowingAndroidQuitDialog)
			WatchtowerUIController.CancelQuitDialog();
		else
			WatchtowerUIController.ShowQuitDialog();
	}
}
