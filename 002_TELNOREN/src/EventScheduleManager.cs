using System;
using System.Collections.Generic;

/// <summary>
/// Knows when live-event campaigns and their maps are open. A live-event campaign opens once at
/// its InitialStartTime for OpenDuration hours; inside that window each map opens
/// RelativeStartTimeOfDay hours after the campaign, stays open for its own OpenDuration hours and
/// then stays locked for its LockedInterval hours before it opens again (a map with no
/// OpenDuration is open whenever its campaign is). Campaigns of other types are always active.
///
/// Lists the coming openings ("scheduled events") of each kind of live event for the event
/// screens, and on every change of the schedule queues one of the LiveEvent* messages, whose data
/// is the EventSchedulePrototype of the campaign (null when it has none).
/// </summary>
public class EventScheduleManager
{
	#region Constants

	public static readonly string LiveEventBecameVisibleMessage = "LiveEventBecameVisible";
	public static readonly string LiveEventScheduleActivatedMessage = "LiveEventScheduleActivated";
	public static readonly string LiveEventScheduleDeactivatedMessage = "LiveEventScheduleDeactivated";
	public static readonly string LiveEventOpenedMessage = "LiveEventOpened";
	public static readonly string LiveEventClosedMessage = "LiveEventClosed";

	private const long Hour = 3600L;
	private const long Day = 24L * Hour;

	#endregion

	#region Private types

	/// <summary>
	/// What OnUpdate last saw of one live-event campaign.
	/// </summary>
	private class CampaignState
	{
		public bool visible;
		public bool active;
		public bool[] mapsOpen;
	}

	#endregion

	#region Private fields

	private RalveRen _app;
	private Dictionary<string, ScheduledEventsList> _cache = new Dictionary<string, ScheduledEventsList>();
	private Dictionary<string, CampaignState> _states = new Dictionary<string, CampaignState>();
	private long _lastUpdateTime = long.MinValue;

	#endregion

	#region Properties

	/// <summary>
	/// Opens every live event and map whatever the schedule says (a test account's switch).
	/// </summary>
	public bool ForceUnlockAll { get; set; }

	#endregion

	public EventScheduleManager()
	{
	}

	#region Life cycle

	public void Setup(RalveRen app)
	{
		_app = app;
		_cache.Clear();
		_states.Clear();
		_lastUpdateTime = long.MinValue;
	}

	public void Teardown()
	{
		_cache.Clear();
		_states.Clear();
		_app = null;
	}

	/// <summary>
	/// Once per server second, compares every live-event campaign with what it was and queues a
	/// message for each change. The first look at a campaign only records it.
	/// </summary>
	public void OnUpdate()
	{
		long now = ServerTime.Now;
		if (_app == null || now == _lastUpdateTime || _app.GetProfile() == null || !_app.GetProfile().IsLoaded)
		{
			return;
		}
		_lastUpdateTime = now;

		List<CampaignPrototype> campaigns = _app.GetCampaignManager().AvailableCampaigns;
		if (campaigns == null)
		{
			return;
		}

		bool changed = false;
		for (int i = 0; i < campaigns.Count; i++)
		{
			CampaignPrototype campaign = campaigns[i];
			if (campaign.Type != CampaignType.LiveEvent)
			{
				continue;
			}

			CampaignState state = new CampaignState();
			state.visible = IsCampaignVisible(campaign, now);
			state.active = IsCampaignActive(campaign, now);
			state.mapsOpen = new bool[campaign.Maps.Length];
			for (int m = 0; m < campaign.Maps.Length; m++)
			{
				state.mapsOpen[m] = state.active && IsMapOpen(campaign, m, now);
			}

			CampaignState last;
			if (_states.TryGetValue(campaign.ProtoID, out last))
			{
				changed |= QueueChanges(campaign, last, state);
			}
			_states[campaign.ProtoID] = state;
		}

		if (changed)
		{
			_cache.Clear();
		}
	}

	#endregion

	#region Campaign queries

	/// <summary>
	/// A live event is shown from the time it comes within the days the event screens look ahead
	/// (GlobalConfig eventSettings.subsequentDaysToView) until it is over; other campaigns always.
	/// </summary>
	public bool IsCampaignVisible(CampaignPrototype campaign, long now)
	{
		if (campaign == null)
		{
			return false;
		}
		if (ForceUnlockAll || campaign.Type != CampaignType.LiveEvent || campaign.OpenDuration <= 0)
		{
			return true;
		}
		long untilOpen = CampaignPrototype.GetTimeUntilCampaignOpens(campaign, now);
		if (untilOpen < 0)
		{
			return false;
		}
		return campaign.InitialStartTime < ViewWindowEnd(now);
	}

	/// <summary>
	/// A live event is active while its campaign is open; other campaigns always.
	/// </summary>
	public bool IsCampaignActive(CampaignPrototype campaign, long now)
	{
		if (campaign == null)
		{
			return false;
		}
		if (ForceUnlockAll || campaign.Type != CampaignType.LiveEvent)
		{
			return true;
		}
		return CampaignPrototype.IsCampaignOpen(campaign, now);
	}

	/// <summary>
	/// Whether the map (normal or hard, or its map set) can be played now: the campaign is active
	/// and, for a live event, the map is in an open window. An id that is not a map of the campaign
	/// is not active.
	/// </summary>
	public bool IsCampaignWithMapActive(CampaignPrototype campaign, string mapId, long now)
	{
		if (!IsCampaignActive(campaign, now))
		{
			return false;
		}
		int mapIndex = GetMapIndex(campaign, mapId);
		if (mapIndex < 0)
		{
			return false;
		}
		return ForceUnlockAll || campaign.Type != CampaignType.LiveEvent || IsMapOpen(campaign, mapIndex, now);
	}

	/// <summary>
	/// Whether the map on which the battle is played can be played now.
	/// </summary>
	public bool IsCampaignWithBattleIDActive(CampaignPrototype campaign, long now, string battleId)
	{
		if (campaign == null || campaign.Maps == null)
		{
			return false;
		}
		for (int i = 0; i < campaign.Maps.Length; i++)
		{
			string mapId = campaign.Maps[i].GetMapIDForBattle(battleId);
			if (mapId != null)
			{
				return IsCampaignWithMapActive(campaign, mapId, now);
			}
		}
		return false;
	}

	/// <summary>
	/// Seconds until the map can no longer be played: the end of its open window, which never
	/// passes the end of the campaign. 0 when it is not open, or when it never closes.
	/// </summary>
	public long GetLeastLogicalTimeRemaining(CampaignPrototype campaign, string mapId, long now)
	{
		if (campaign == null || campaign.Type != CampaignType.LiveEvent || !CampaignPrototype.IsCampaignOpen(campaign, now))
		{
			return 0;
		}
		long remaining;
		int mapIndex = GetMapIndex(campaign, mapId);
		if (mapIndex >= 0)
		{
			remaining = CampaignPrototype.GetTimeUntilCampaignMapCloses(campaign, mapIndex, now);
		}
		else
		{
			remaining = CampaignPrototype.GetTimeUntilCampaignCloses(campaign, now);
		}
		return remaining == long.MaxValue ? 0 : remaining;
	}

	#endregion

	#region Scheduled events

	/// <summary>
	/// The openings of the live events of the sub type that are open now or open before the end of
	/// the look-ahead window, at most eventSettings.eventLimitPerSchedule per campaign and
	/// eventLimitTotal in all (negative for no limit). Not sorted.
	/// </summary>
	public List<ScheduledEvent> GetScheduledEvents(long now, CampaignSubType subType)
	{
		List<ScheduledEvent> events = new List<ScheduledEvent>();
		if (_app == null || _app.GetCampaignManager() == null)
		{
			return events;
		}
		List<CampaignPrototype> campaigns = _app.GetCampaignManager().AvailableCampaigns;
		if (campaigns == null)
		{
			return events;
		}

		GlobalConfigManager.EventSettings settings = _app.GetGlobalConfig() != null ? _app.GetGlobalConfig().eventSettings : null;
		int limitTotal = settings != null ? settings.eventLimitTotal : -1;
		int limitPerSchedule = settings != null ? settings.eventLimitPerSchedule : -1;
		long windowEnd = ViewWindowEnd(now);

		for (int c = 0; c < campaigns.Count; c++)
		{
			CampaignPrototype campaign = campaigns[c];
			if (campaign.Type != CampaignType.LiveEvent || campaign.SubType != subType || campaign.OpenDuration <= 0 || campaign.Maps == null)
			{
				continue;
			}

			List<ScheduledEvent> campaignEvents = new List<ScheduledEvent>();
			for (int m = 0; m < campaign.Maps.Length; m++)
			{
				AddMapWindows(campaign, m, now, windowEnd, campaignEvents);
			}
			campaignEvents.Sort(ScheduledEvent.TimeSortComparer);
			if (limitPerSchedule >= 0 && campaignEvents.Count > limitPerSchedule)
			{
				campaignEvents.RemoveRange(limitPerSchedule, campaignEvents.Count - limitPerSchedule);
			}
			events.AddRange(campaignEvents);
		}

		if (limitTotal >= 0 && events.Count > limitTotal)
		{
			events.Sort(ScheduledEvent.TimeSortComparer);
			events.RemoveRange(limitTotal, events.Count - limitTotal);
		}
		return events;
	}

	/// <summary>
	/// The sorted scheduled events of the sub type, kept under the id until one of them changes
	/// state (or the schedule changes); a stale list is rebuilt in place.
	/// </summary>
	public ScheduledEventsList GetCachedSortedScheduledEvents(string id, long now, CampaignSubType subType)
	{
		ScheduledEventsList list;
		if (_cache.TryGetValue(id, out list))
		{
			list.RefreshDataIfNeeded();
			return list;
		}

		// The list is built with the caller's clock; later rebuilds keep the same offset from
		// server time.
		long offset = now - ServerTime.Now;
		long refreshTime = long.MaxValue;
		list = new ScheduledEventsList(id, delegate()
		{
			long time = ServerTime.Now + offset;
			List<ScheduledEvent> data = GetScheduledEvents(time, subType);
			data.Sort(ScheduledEvent.TimeSortComparer);
			refreshTime = long.MaxValue;
			for (int i = 0; i < data.Count; i++)
			{
				refreshTime = Math.Min(refreshTime, data[i].GetNextStateChangeTime(time));
			}
			return data;
		}, delegate(ScheduledEventsList l)
		{
			return refreshTime != long.MaxValue && ServerTime.Now + offset >= refreshTime;
		});
		_cache[id] = list;
		return list;
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Adds the windows of one map that have not closed by now and open before windowEnd.
	/// </summary>
	private static void AddMapWindows(CampaignPrototype campaign, int mapIndex, long now, long windowEnd, List<ScheduledEvent> events)
	{
		long campaignStart = campaign.InitialStartTime;
		long campaignEnd = campaign.InitialStartTime + campaign.OpenDuration * Hour;
		CampaignMap map = campaign.Maps[mapIndex];

		if (map.OpenDuration <= 0)
		{
			if (campaignEnd > now && campaignStart < windowEnd)
			{
				events.Add(new ScheduledEvent(campaign, mapIndex, campaignStart, campaignEnd));
			}
			return;
		}

		long firstStart = campaignStart + map.RelativeStartTimeOfDay * Hour;
		long open = map.OpenDuration * Hour;
		long period = open + Math.Max(0, map.LockedInterval) * Hour;
		long start = firstStart;
		if (now > firstStart)
		{
			start = firstStart + ((now - firstStart) / period) * period;
		}
		for (; start < campaignEnd && start < windowEnd; start += period)
		{
			long end = Math.Min(start + open, campaignEnd);
			if (end > now)
			{
				events.Add(new ScheduledEvent(campaign, mapIndex, start, end));
			}
		}
	}

	private bool IsMapOpen(CampaignPrototype campaign, int mapIndex, long now)
	{
		return CampaignPrototype.IsCampaignMapOpen(campaign, mapIndex, now);
	}

	/// <summary>
	/// Midnight after the last day the event screens look ahead.
	/// </summary>
	private long ViewWindowEnd(long now)
	{
		int days = (_app != null && _app.GetGlobalConfig() != null && _app.GetGlobalConfig().eventSettings != null) ? _app.GetGlobalConfig().eventSettings.subsequentDaysToView : 0;
		long end = now + Day * (days + 1);
		return end - (((end % Day) + Day) % Day);
	}

	private static int GetMapIndex(CampaignPrototype campaign, string mapId)
	{
		if (campaign == null || campaign.Maps == null || string.IsNullOrEmpty(mapId))
		{
			return -1;
		}
		string id = FrameworkHelpers.GetNullableLowercasedString(mapId);
		for (int i = 0; i < campaign.Maps.Length; i++)
		{
			CampaignMap map = campaign.Maps[i];
			if (map.MapSetID == id || map.GetModeForMapID(id) >= 0)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Queues a message for each difference between the last and the current state; true when
	/// there was any.
	/// </summary>
	private bool QueueChanges(CampaignPrototype campaign, CampaignState last, CampaignState now)
	{
		List<string> messages = new List<string>();
		if (now.visible && !last.visible)
		{
			messages.Add(LiveEventBecameVisibleMessage);
		}
		if (now.active != last.active)
		{
			messages.Add(now.active ? LiveEventScheduleActivatedMessage : LiveEventScheduleDeactivatedMessage);
		}
		bool opened = false;
		bool closed = false;
		for (int m = 0; m < now.mapsOpen.Length; m++)
		{
			bool wasOpen = m < last.mapsOpen.Length && last.mapsOpen[m];
			opened |= now.mapsOpen[m] && !wasOpen;
			closed |= !now.mapsOpen[m] && wasOpen;
		}
		if (opened)
		{
			messages.Add(LiveEventOpenedMessage);
		}
		if (closed)
		{
			messages.Add(LiveEventClosedMessage);
		}

		if (messages.Count > 0)
		{
			EventSchedulePrototype schedule = FindSchedule(campaign);
			for (int i = 0; i < messages.Count; i++)
			{
				_app.GetEventManager().QueueEvent(new ObjectEvent(messages[i], schedule));
			}
		}
		return messages.Count > 0;
	}

	/// <summary>
	/// The event schedule record that names the campaign, or null.
	/// </summary>
	private EventSchedulePrototype FindSchedule(CampaignPrototype campaign)
	{
		CharacterAttributeIndex index = _app.GetCharacterAttributeIndex();
		if (index == null)
		{
			return null;
		}
		EventSchedulePrototype found = null;
		index.GetAllScheduleIDs().ForeachArray((int i, Json.Value id) =>
		{
			if (found == null && !string.IsNullOrEmpty(id.AsString))
			{
				EventSchedulePrototype schedule = _app.GetProtoDB().GetPrototype<EventSchedulePrototype>(id.AsString);
				if (schedule != null && schedule.CampaignId == campaign.ProtoID)
				{
					found = schedule;
				}
			}
		});
		return found;
	}

	#endregion
}
