using System.Collections.Generic;

/// <summary>
/// The app's side of push notifications: asks the device plug-in for notifications that arrived,
/// and keeps the deep links that came in before the app could follow them, handing them to the URL
/// handler once the app has reached its playable phase.
/// </summary>
public class DCUPushNotificationManager
{
	#region Private fields

	private Xenon.IPushNotificationsManager _device;
	private List<string> _queuedURLs = new List<string>();

	#endregion

	public DCUPushNotificationManager()
	{
	}

	#region Life cycle

	public void Setup()
	{
		_device = Xenon.PushNotificationsManagerFactory.CreatePushNotificationsManager("AppProxy", "PushNotificationsCallback");
	}

	/// <summary>
	/// Queued links are kept, so one that arrives during a relaunch is followed afterwards.
	/// </summary>
	public void Teardown()
	{
		_device = null;
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Asks the plug-in to deliver waiting notifications (they come back through AppProxy); with
	/// clearDelivered the ones shown in the tray are removed.
	/// </summary>
	public void ProcessNotifications(bool clearDelivered)
	{
		if (_device == null)
		{
			return;
		}

		_device.CheckForNotifications();
		if (clearDelivered)
		{
			_device.ClearAllNotifications();
		}
	}

	public void QueueExternalURL(string url)
	{
		if (!string.IsNullOrEmpty(url))
		{
			_queuedURLs.Add(url);
		}
	}

	/// <summary>
	/// Follows the queued links if the app is ready for them; otherwise they wait.
	/// </summary>
	public void HandleQueuedNotifications()
	{
		RalveRen app = RalveRen.Instance;
		if (app == null || app.AppNeedsRestart || !app.IsInDeepestPhase() || _queuedURLs.Count == 0)
		{
			return;
		}

		string[] urls = _queuedURLs.ToArray();
		_queuedURLs.Clear();
		foreach (string url in urls)
		{
			app.GetURLHandler().HandleURL(url);
		}
	}

	#endregion
}
