using System;

/// <summary>
/// One opening of a live-event campaign map: the campaign, the map's index in it, and the window
/// [openTime, closeTime) in server seconds.
/// </summary>
public class ScheduledEvent
{
	#region Private fields

	private CampaignPrototype _campaign;
	private int _mapIndex;
	private long _openTime;
	private long _closeTime;

	#endregion

	public ScheduledEvent(CampaignPrototype campaign, int mapIndex, long openTime, long closeTime)
	{
		_campaign = campaign;
		_mapIndex = mapIndex;
		_openTime = openTime;
		_closeTime = closeTime;
	}

	#region Properties

	public CampaignPrototype Campaign { get { return _campaign; } }

	public int MapIndex { get { return _mapIndex; } }

	public CampaignMap Map { get { return _campaign.Maps[_mapIndex]; } }

	public long OpenTime { get { return _openTime; } }

	public long CloseTime { get { return _closeTime; } }

	#endregion

	public bool IsEventOpen(long now)
	{
		return now >= _openTime && now < _closeTime;
	}

	/// <summary>
	/// True once the event has closed.
	/// </summary>
	public bool BelongsToPast(long now)
	{
		return now >= _closeTime;
	}

	/// <summary>
	/// Seconds until an open event closes, or until a coming one opens; 0 for a past event.
	/// </summary>
	public long GetTimeRemainingForCurrentState(long now)
	{
		long remaining = IsEventOpen(now) ? _closeTime - now : _openTime - now;
		return Math.Max(0, remaining);
	}

	/// <summary>
	/// Server time of the event's next change of state: its close when open, its open when coming,
	/// long.MaxValue when past.
	/// </summary>
	public long GetNextStateChangeTime(long now)
	{
		if (BelongsToPast(now))
		{
			return long.MaxValue;
		}
		return IsEventOpen(now) ? _closeTime : _openTime;
	}

	/// <summary>
	/// Open events first, the one closing soonest at the top, then the coming ones, the one opening
	/// soonest first; campaign order, then map order, settle ties.
	/// </summary>
	public static int TimeSortComparer(ScheduledEvent a, ScheduledEvent b)
	{
		long now = ServerTime.Now;
		bool aOpen = a.IsEventOpen(now);
		bool bOpen = b.IsEventOpen(now);
		if (aOpen != bOpen)
		{
			return aOpen ? -1 : 1;
		}
		int comparison = a.GetTimeRemainingForCurrentState(now).CompareTo(b.GetTimeRemainingForCurrentState(now));
		if (comparison == 0)
		{
			comparison = a._campaign.Order.CompareTo(b._campaign.Order);
		}
		if (comparison == 0)
		{
			comparison = a._mapIndex.CompareTo(b._mapIndex);
		}
		return comparison;
	}
}
