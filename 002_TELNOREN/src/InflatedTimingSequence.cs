/// <summary>
/// Expands a repeating on/off interval pattern (EventTimingSequencePrototype) over a time window
/// and answers queries in times relative to the window's start. The constructor sets the total
/// duration, the number of interval slots and the first and last active times, in that order,
/// because each step reads what the previous one set. Slots are numbered across repeats, so slot i
/// uses prototype interval i modulo the interval count, and a final slot that crosses the window
/// end is replaced by a shortened copy. Lookups find the slot that contains a time, then step
/// forward or backward one slot at a time to reach the next or previous interval with a wanted
/// state.
/// </summary>
public class InflatedTimingSequence
{
    /// <summary>
    /// Shortened copy of the last slot when the window cuts it; null when the sequence ends exactly
    /// on an interval boundary.
    /// </summary>
    private EventTimingSequencePrototype.Interval _lastIntervalOverride;

    /// <summary>
    /// A negative repeat fills the whole window; otherwise the pattern plays Repeat + 1 times,
    /// capped by the window.
    /// </summary>
    public InflatedTimingSequence(EventTimingSequencePrototype sequenceData, int repeat, long timeWindowDuration)
    {
        DebugUtils.Assert(timeWindowDuration >= 0, "Time window duration passed to InflatedTimingSequence should be expanded, never negative.");
        SequenceData = sequenceData;
        Repeat = repeat;
        CalculateSequenceTimes(timeWindowDuration);
        CalculateIntervalCount();
        CalculateEventTimes();
    }
    
    public EventTimingSequencePrototype SequenceData { get; private set; }
    public int Repeat { get; private set; }

    public long FullSequenceDuration { get; private set; }
    public bool SequenceRepeatsForever { get { return Repeat < 0; } }

    public long FirstActiveEventRelativeStartTime { get; private set; }
    public long LastActiveEventRelativeEndTime { get; private set; }

    public long IntervalCount { get; private set; }
    public bool LastIntervalCutByTimeWindow { get { return _lastIntervalOverride != null; } }

    /// <summary>
    /// A null prototype or a non-positive duration makes every query report nothing, and it keeps
    /// the divisions by Duration below from dividing by zero.
    /// </summary>
    public bool HasNoSequenceData { get { return SequenceData == null || SequenceData.Duration <= 0; } }

    private void CalculateSequenceTimes(long timeWindowDuration)
    {
        if (HasNoSequenceData)
        {
            FullSequenceDuration = 0;
        }
        else if (SequenceRepeatsForever)
        {
            FullSequenceDuration = timeWindowDuration;
        }
        else
        {
            // Example: Duration 10, Repeat 2, window 25 gives 30, which is capped to 25.
            long calculatedDuration = SequenceData.Duration * (Repeat + 1);
            FullSequenceDuration = Mathl.Min(calculatedDuration, timeWindowDuration);
        }
    }

    // There at total of two variables that need to be populated.To speed this calculation up, we 
    // make multiple loops through the Sequence: first to find how many intervals fit (maximum 
    // possible, discarding last), then use this information to calculate how much time is available
    // for the last interval, which can be discarded or overriden, and finally check if it needs
    // to be overriden or not.
    private void CalculateIntervalCount()
    {
        if (HasNoSequenceData)
        {
            IntervalCount = 0;
            return;
        }

        // Example with intervals of 4 and 6 (Duration 10) and FullSequenceDuration 25: there are 2
        // whole repeats, so processed is 20 and IntervalCount is 4. The loop then adds interval 0
        // (processed 24, count 5) and interval 1 (processed 30, count 6).
        long sequenceRepeatCount = FullSequenceDuration / SequenceData.Duration;
        long sequenceProcessed = sequenceRepeatCount * SequenceData.Duration;

        IntervalCount = sequenceRepeatCount * SequenceData.Intervals.Count;            

        EventTimingSequencePrototype.Interval interval = null;

        // Adds intervals of one more pass until the running time reaches the window end; the last
        // interval added is the one that reaches or crosses it.
        for (int i = 0; i < SequenceData.Intervals.Count && sequenceProcessed < FullSequenceDuration; i++)
        {
            IntervalCount += 1;            
            interval = SequenceData.Intervals[i];
            sequenceProcessed += interval.Duration;
        }

        _lastIntervalOverride = null;
        // Continuing the example: 30 is greater than 25, so extra = 25 - (30 - 6) = 1, and the
        // last slot becomes a 1-long interval with interval 1's state. If processed had landed
        // exactly on 25, no override would be made.
        if (interval != null && sequenceProcessed > FullSequenceDuration)
        {
            long extraTimeAvailable = FullSequenceDuration - (sequenceProcessed - interval.Duration);
            
            if (extraTimeAvailable > 0)
            {
                _lastIntervalOverride = new EventTimingSequencePrototype.Interval(extraTimeAvailable, interval.State);
            }
        }
    }

    /// <summary>
    /// Both times stay 0 when there is no data, or when SequenceData.HasStates is false for true.
    /// </summary>
    private void CalculateEventTimes()
    {
        FirstActiveEventRelativeStartTime = 0;
        LastActiveEventRelativeEndTime = 0;

        if (HasNoSequenceData)
        {
            return;
        }

        long timeOut;

        if (TryGetTimeOfNextState(0, /*desiredState=*/true, /*includeCurrentInterval=*/true, out timeOut))
        {
            FirstActiveEventRelativeStartTime = timeOut;
        }

        // If the last moment of the window is active, this gives FullSequenceDuration - 1, the
        // clamped query time; otherwise it gives the end time of the last active slot.
        if (TryGetTimeOfPreviousState(FullSequenceDuration, /*desiredState=*/true, /*includeCurrentInterval=*/true, out timeOut))
        {
            LastActiveEventRelativeEndTime = timeOut;
        }
    }

    /// <summary>
    /// The index runs across repeats: with intervals 4 and 6, index 3 maps to prototype interval 1.
    /// Indices outside 0 to IntervalCount - 1 return null.
    /// </summary>
    public EventTimingSequencePrototype.Interval GetInterval(long index)
    {
        if (index < 0 || index >= IntervalCount)
        {
            return null;
        }

        if (index == IntervalCount - 1 && LastIntervalCutByTimeWindow)
        {
            return _lastIntervalOverride;
        }
        else
        {
            return SequenceData.Intervals[(int)(index % SequenceData.Intervals.Count)];
        }
    }

    /// <summary>
    /// Outside the window, state is set to false and the method returns false.
    /// </summary>
    public bool TryGetStateAt(long tRelative, out bool state)
    {
        EventTimingSequencePrototype.Interval interval;
        long index;
        long startTime;
        if (TryGetIntervalAt(tRelative, out interval, out index, out startTime))
        {
            state = interval.State;
            return true;
        }
        else
        {
            state = false;
            return false;
        }
    }

    /// <summary>
    /// Valid times are 0 up to, but not including, FullSequenceDuration. Example with intervals 4
    /// and 6 and full 25: t = 24 gives 2 whole repeats (index 4, start 20) and remainder 4.
    /// Interval 0 ends at 4, which is not greater than 4, so the index moves to 5. That is the cut
    /// last slot, so the override is returned with start 24.
    /// </summary>
    public bool TryGetIntervalAt(long tRelative, out EventTimingSequencePrototype.Interval interval, out long intervalIndex, out long intervalStartTime)
    {
        if (HasNoSequenceData || tRelative < 0  || tRelative >= FullSequenceDuration)
        {
            interval = null;
            intervalIndex = -1;
            intervalStartTime = 0;
            return false;
        }

        long remainingSequences = tRelative / SequenceData.Duration;
        intervalIndex = remainingSequences * SequenceData.Intervals.Count;
        intervalStartTime = remainingSequences * SequenceData.Duration;

        tRelative = tRelative % SequenceData.Duration;
        
        long currentTime = 0;
        for (int i = 0; i < SequenceData.Intervals.Count; i++)
        {
            if (currentTime + SequenceData.Intervals[i].Duration > tRelative)
            {
                if (intervalIndex == IntervalCount - 1 && LastIntervalCutByTimeWindow)
                {
                    interval = _lastIntervalOverride;
                }
                else
                {
                    interval = SequenceData.Intervals[i];
                }

                intervalStartTime += currentTime;
                return true;
            }
            else
            {
                currentTime += SequenceData.Intervals[i].Duration;
                intervalIndex += 1;
            }
        }

        interval = null;
        intervalIndex = -1;
        intervalStartTime = 0;
        return false;
    }

    /// <summary>
    /// Negative times are clamped to 0. Without includeCurrentInterval, it returns the slot that
    /// starts where the containing slot ends, and fails if that start is at or past the window end.
    /// </summary>
    public bool TryGetNextInterval(long tRelativeFrom, out EventTimingSequencePrototype.Interval intervalOut, out long intervalIndexOut, out long intervalStartTimeOut, bool includeCurrentInterval = false)
    {
        if (HasNoSequenceData || tRelativeFrom >= FullSequenceDuration)
        {
            intervalOut = null;
            intervalIndexOut = -1;
            intervalStartTimeOut = 0;
            return false;
        }

        tRelativeFrom = Mathl.Max(0, tRelativeFrom);

        EventTimingSequencePrototype.Interval newIntervalOut;
        long newIntervalIndexOut;
        long newIntervalStartTimeOut;
        if (TryGetIntervalAt(tRelativeFrom, out newIntervalOut, out newIntervalIndexOut, out newIntervalStartTimeOut))
        {
            // The second lookup overwrites the out variables with the following slot.
            if (includeCurrentInterval || TryGetIntervalAt(newIntervalStartTimeOut + newIntervalOut.Duration, out newIntervalOut, out newIntervalIndexOut, out newIntervalStartTimeOut))
            {
                intervalOut = newIntervalOut;
                intervalIndexOut = newIntervalIndexOut;
                intervalStartTimeOut = newIntervalStartTimeOut;
                return true;
            }
        }

        intervalOut = null;
        intervalIndexOut = -1;
        intervalStartTimeOut = 0;
        return false;
    }

    /// <summary>
    /// Reads the current state and searches for the opposite one, so the result is the start of the
    /// first later slot with a different state. Outside the window the state defaults to false, so
    /// a negative time searches for the first true slot from 0.
    /// </summary>
    public bool TryGetTimeOfNextStateSwitch(long tRelativeFrom,  out long tOut)
    {
        bool state = false;
        TryGetStateAt(tRelativeFrom, out state);

        return TryGetTimeOfNextState(tRelativeFrom, !state, /*includeCurrentInterval=*/false, out tOut);
    }


    /// <summary>
    /// Returns tRelativeFrom itself when includeCurrentInterval is set and the current slot already
    /// matches; otherwise it returns the start time of the next matching slot.
    /// </summary>
    public bool TryGetTimeOfNextState(long tRelativeFrom, bool desiredState, bool includeCurrentInterval, out long tOut)
    {
        if (HasNoSequenceData || tRelativeFrom >= FullSequenceDuration)
        {
            tOut = 0;
            return false;
        }

        if (!SequenceData.HasStates(desiredState))
        {
            tOut = 0;
            return false;
        }

        tRelativeFrom = Mathl.Max(0, tRelativeFrom);

        EventTimingSequencePrototype.Interval interval;
        long intervalIndex;
        long intervalStartTime;
        if (!TryGetIntervalAt(tRelativeFrom, out interval, out intervalIndex, out intervalStartTime))
        {
            tOut = 0;
            return false;

        }

        if (includeCurrentInterval && interval.State == desiredState)
        {
            tOut = tRelativeFrom;
            return true;
        }

        // currentTime is always the start of slot intervalIndex. Example with intervals 4 (true)
        // and 6 (false), searching for true from t = 5: the current slot is 1 (start 4),
        // currentTime becomes 10, and slot 2 maps to interval 0, which is true, so the result is
        // 10.
        long currentTime = intervalStartTime + interval.Duration;
        intervalIndex += 1;
        for (; intervalIndex < IntervalCount; intervalIndex++)
        {
            if (currentTime >= FullSequenceDuration)
            {
                // No more upcoming states within the specified window.
                tOut = 0;
                return false;
            }

            interval = GetInterval(intervalIndex);
            if (interval.State == desiredState)
            {
                tOut = currentTime;
                return true;
            }
            
            currentTime += interval.Duration;
        }

        tOut = 0;
        return false;
    }

    /// <summary>
    /// Mirrors TryGetTimeOfNextState going backward. A match on an earlier slot returns that slot's
    /// end time, not its start.
    /// </summary>
    public bool TryGetTimeOfPreviousState(long tRelativeFrom, bool desiredState, bool includeCurrentInterval, out long tOut)
    {
        if (HasNoSequenceData || tRelativeFrom < 0)
        {
            tOut = 0;
            return false;
        }

        if (!SequenceData.HasStates(desiredState))
        {
            tOut = 0;
            return false;
        }

        // Clamping means a time at or after the window end queries the final slot.
        tRelativeFrom = Mathl.Min(tRelativeFrom, FullSequenceDuration - 1);

        EventTimingSequencePrototype.Interval interval;
        long intervalIndex;
        long intervalStartTime;
        if (!TryGetIntervalAt(tRelativeFrom, out interval, out intervalIndex, out intervalStartTime))
        {
            tOut = 0;
            return false;
        }

        if (includeCurrentInterval && interval.State == desiredState)
        {
            tOut = tRelativeFrom;
            return true;
        }

        // currentTime is always the end of the slot examined next, which is also the start of the
        // slot after it.
        long currentTime = intervalStartTime;
        intervalIndex -= 1;
        for (; intervalIndex >= 0; intervalIndex--)
        {
            if (currentTime < 0)
            {
                // No more earlier states within the specified window.
                tOut = 0;
                return false;
            }

            interval = GetInterval(intervalIndex);
            if (interval.State == desiredState)
            {
                tOut = currentTime;
                return true;
            }

            currentTime -= interval.Duration;
        }

        tOut = 0;
        return false;
    }
}
