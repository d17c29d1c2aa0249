using System;
using System.Collections.Generic;

/// <summary>
/// A cached, sorted list of scheduled events. The list is built when it is made; once it has gone
/// stale (an event in it changed state) callers drop it or ask the schedule manager again, which
/// rebuilds it. With no staleness check it never goes stale.
/// </summary>
public class ScheduledEventsList
{
	#region Private fields

	private Func<List<ScheduledEvent>> _onGetData;
	private Func<ScheduledEventsList, bool> _isStaleFunc;

	#endregion

	public ScheduledEventsList(string id, Func<List<ScheduledEvent>> onGetData, Func<ScheduledEventsList, bool> isStaleFunc = null)
	{
		DebugUtils.Assert(onGetData != null, "ScheduledEventsList " + id + " needs a data generator.");
		Id = id;
		_onGetData = onGetData;
		_isStaleFunc = isStaleFunc;
		Data = _onGetData();
	}

	#region Properties

	public string Id { get; private set; }

	public List<ScheduledEvent> Data { get; private set; }

	public bool IsStale { get { return _isStaleFunc != null && _isStaleFunc(this); } }

	#endregion

	public void RefreshDataIfNeeded()
	{
		if (IsStale)
		{
			Data = _onGetData();
		}
	}
}
