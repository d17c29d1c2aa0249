using System.Collections.Generic;

/// <summary>
/// Orders scheduled events by time, as ScheduledEvent.TimeSortComparer does, for List.Sort.
/// </summary>
public class ScheduledEventComparer : IComparer<ScheduledEvent>
{
	public int Compare(ScheduledEvent a, ScheduledEvent b)
	{
		return ScheduledEvent.TimeSortComparer(a, b);
	}
}
