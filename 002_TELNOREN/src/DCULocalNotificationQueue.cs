using System;
using System.Collections.Generic;

/// <summary>
/// Turns game events into scheduled local notifications: every enabled notification that the
/// notification data lists for the event's trigger is scheduled with the device, offset from now by
/// the given seconds plus its own offset, moved into its local-time window, and repeated up to its
/// simultaneous maximum. The total stays within the data's overall maximum.
/// </summary>
public class DCULocalNotificationQueue
{
	#region Public triggers

	public static readonly string NotificationAppLaunch = "AppLaunch";
	public static readonly string NotificationSpecialOfferExpire = "SpecialOfferExpire";

	#endregion

	#region Private fields

	private RalveRen _app;
	private int _scheduledCount = 0;
	private Dictionary<string, int> _scheduledById = new Dictionary<string, int>();

	#endregion

	public DCULocalNotificationQueue()
	{
	}

	#region Life cycle

	public void Setup(RalveRen app)
	{
		_app = app;
		_scheduledCount = 0;
		_scheduledById.Clear();
	}

	public void Teardown()
	{
		_app = null;
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Schedules the notifications configured for the trigger, secondsFromNow after now.
	/// </summary>
	public void AddLocalNotifsForEventTrigger(string eventTrigger, long secondsFromNow)
	{
		if (_app == null)
		{
			return;
		}

		RALTARIOLocalNotificationDataManager data = _app.GetLocalNofitDataManager();
		Xenon.LocalNotificationsManager device = _app.GetLocalNotificationsManager();
		int maxTotal = data.GetMaxTotalSimultaneousLocalNotifications();

		foreach (string id in data.GetLocalNotifIDsForEventTrigger(eventTrigger))
		{
			LocalNotificationConfig config = data.GetConfigForId(id);
			if (config == null || !config.enabled || !IsLive(config))
			{
				continue;
			}

			string title = _app.GetLocalizationManager().T(config.title);
			string body = _app.GetLocalizationManager().T(PickBody(config));

			// A new schedule replaces the old one of the same notification, and frees its places.
			device.CancelPendingNotifications(config.ID);
			int replaced;
			if (_scheduledById.TryGetValue(config.ID, out replaced))
			{
				_scheduledCount -= replaced;
				_scheduledById.Remove(config.ID);
			}

			int count = Math.Max(1, config.repeatInterval > 0 ? config.maximumSimultaneous : 1);
			for (int i = 0; i < count; i++)
			{
				if (maxTotal > 0 && _scheduledCount >= maxTotal)
				{
					return;
				}

				long offset = secondsFromNow + config.scheduleOffset + i * config.repeatInterval;
				double delay = IntoWindow(config, Math.Max(0L, offset));
				device.ScheduleLocalNotification(delay, title, body, config.badgeNumber, string.Empty, config.ID, config.broadcastID);
				_scheduledCount++;
				_scheduledById[config.ID] = (_scheduledById.TryGetValue(config.ID, out replaced) ? replaced : 0) + 1;
			}
		}
	}

	#endregion

	#region Private methods

	private static bool IsLive(LocalNotificationConfig config)
	{
		long now = ServerTime.Now;
		if (config.startTimestamp > 0 && now < config.startTimestamp)
		{
			return false;
		}
		if (config.endTimestamp > 0 && now > config.endTimestamp)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The body for the player's variant of the config's experiment, or the first body.
	/// </summary>
	private string PickBody(LocalNotificationConfig config)
	{
		if (config.experimentBody == null || config.experimentBody.Count == 0)
		{
			return string.Empty;
		}

		int variant = 0;
		if (!string.IsNullOrEmpty(config.experimentID))
		{
			variant = _app.GetExperimentManager().GetCurrentVariantForExperiment(config.experimentID);
		}
		if (variant < 0 || variant >= config.experimentBody.Count)
		{
			variant = 0;
		}
		return config.experimentBody[variant];
	}

	/// <summary>
	/// Delays a delivery that falls outside the config's local time-of-day window to the next start
	/// of the window. A window whose start equals its end is open all day.
	/// </summary>
	private static double IntoWindow(LocalNotificationConfig config, long secondsFromNow)
	{
		TimeSpan start = config.startWindowLocalTime.TimeOfDay;
		TimeSpan end = config.endWindowLocalTime.TimeOfDay;
		if (start == end)
		{
			return secondsFromNow;
		}

		DateTime delivery = DateTime.Now.AddSeconds(secondsFromNow);
		TimeSpan at = delivery.TimeOfDay;
		bool inside = start < end ? (at >= start && at <= end) : (at >= start || at <= end);
		if (inside)
		{
			return secondsFromNow;
		}

		DateTime next = delivery.Date + start;
		if (next < delivery)
		{
			next = next.AddDays(1);
		}
		return secondsFromNow + (next - delivery).TotalSeconds;
	}

	#endregion
}
