using System.Collections.Generic;
using Json;

/// <summary>
/// A repeating on/off pattern for a live event, category "EventTimingSequence": "Intervals" is a
/// list of {"Duration": seconds, "State": true for open / false for closed}, played in order and
/// then from the start again. Duration is the length of one pass.
/// </summary>
public class EventTimingSequencePrototype : Prototype
{
	/// <summary>
	/// One stretch of the pattern: how long it lasts and whether the event is open during it.
	/// </summary>
	public class Interval
	{
		public long Duration { get; private set; }
		public bool State { get; private set; }

		public Interval(long duration, bool state)
		{
			Duration = duration;
			State = state;
		}

		public static Interval ConvertFromJson(Json.Value data)
		{
			return new Interval(data["Duration"].AsLong, data["State"].AsBoolean);
		}
	}

	public List<Interval> Intervals { get { return _intervals; } }

	/// <summary>
	/// Sum of the interval durations.
	/// </summary>
	public long Duration { get { return _duration; } }

	/// <summary>
	/// True when some interval of a non-zero length has the state.
	/// </summary>
	public bool HasStates(bool state)
	{
		for (int i = 0; i < _intervals.Count; ++i)
		{
			if (_intervals[i].State == state && _intervals[i].Duration > 0)
			{
				return true;
			}
		}
		return false;
	}

	protected override void OnSetup()
	{
		_intervals = AsObjectList<Interval>(_data["Intervals"], Interval.ConvertFromJson);
		_duration = 0;
		for (int i = 0; i < _intervals.Count; ++i)
		{
			_duration += _intervals[i].Duration;
		}
	}

	private List<Interval> _intervals = new List<Interval>();
	private long _duration;
}
