using System;
using System.Collections.Generic;

/// <summary>
/// Which live events the player has looked at, kept in the options store as one JSON object of
/// seen ids. An id names one opening of an event (campaign, map and open time), so each new
/// opening starts unseen.
/// </summary>
public static class EventSeenTracking
{
	/// <summary>
	/// Key in the options store that holds the JSON object of seen event ids.
	/// </summary>
	private const string SeenEventsDataKey = "SeenScheduledEvents";

	public const string SeenDataUpdatedMessage = "SeenScheduledEventsUpdated";

	public static string CreateIdForScheduledEvent(ScheduledEvent scheduledEvent)
	{
		return scheduledEvent.Campaign.ProtoID + ":" + scheduledEvent.MapIndex + ":" + scheduledEvent.Map.MapSetID + ":" + scheduledEvent.OpenTime;
	}

	public static bool WasEventSeen(OptionsManager optionsManager, ScheduledEvent scheduledEvent)
	{
		return Load(optionsManager)[CreateIdForScheduledEvent(scheduledEvent)].AsBoolean;
	}

	public static void MarkEventSeen(OptionsManager optionsManager, ScheduledEvent scheduledEvent)
	{
		Json.Value seen = Load(optionsManager);
		seen[CreateIdForScheduledEvent(scheduledEvent)] = Json.Factory.CreateBoolean(true);
		Save(optionsManager, seen);
	}

	public static void MarkEventUnseen(OptionsManager optionsManager, ScheduledEvent scheduledEvent)
	{
		Json.Value seen = Load(optionsManager);
		seen.Remove(CreateIdForScheduledEvent(scheduledEvent));
		Save(optionsManager, seen);
	}

	/// <summary>
	/// Drops the marks of the events of these campaigns that are no longer in the list, or have
	/// closed; marks of other campaigns' events are left alone (callers collect one kind of event
	/// at a time).
	/// </summary>
	public static void GarbageCollectSeenData(OptionsManager optionsManager, long now, List<ScheduledEvent> activeEvents)
	{
		HashSet<string> keep = new HashSet<string>();
		HashSet<string> campaigns = new HashSet<string>();
		for (int i = 0; i < activeEvents.Count; i++)
		{
			campaigns.Add(activeEvents[i].Campaign.ProtoID + ":");
			if (!activeEvents[i].BelongsToPast(now))
			{
				keep.Add(CreateIdForScheduledEvent(activeEvents[i]));
			}
		}

		Json.Value seen = Load(optionsManager);
		List<string> drop = new List<string>();
		seen.ForeachObject((string id, Json.Value v) =>
		{
			if (keep.Contains(id))
			{
				return;
			}
			foreach (string campaign in campaigns)
			{
				if (id.StartsWith(campaign, StringComparison.Ordinal))
				{
					drop.Add(id);
					return;
				}
			}
		});
		for (int i = 0; i < drop.Count; i++)
		{
			seen.Remove(drop[i]);
		}
		Save(optionsManager, seen);
	}

	private static Json.Value Load(OptionsManager optionsManager)
	{
		Json.Value seen = null;
		try
		{
			seen = Json.Parser.Parse(optionsManager.GetString(SeenEventsDataKey, "{}"));
		}
		catch (Exception)
		{
			seen = null;
		}
		return (seen != null && seen.IsObject) ? seen : Json.Factory.CreateObject();
	}

	private static void Save(OptionsManager optionsManager, Json.Value seen)
	{
		optionsManager.SetString(SeenEventsDataKey, Json.Writer.Write(seen, false));
		RalveRen app = RalveRen.Instance;
		if (app != null && app.GetEventManager() != null)
		{
			app.GetEventManager().QueueEvent(new ObjectEvent(SeenDataUpdatedMessage, null));
		}
	}
}
