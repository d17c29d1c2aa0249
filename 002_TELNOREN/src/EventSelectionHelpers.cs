using System;
using System.Collections.Generic;

public static class EventSelectionHelpers
{
    /// <summary>
    /// Key in the options store that holds the JSON object of seen event ids.
    /// </summary>
    private const string SeenEventsDataKey = "SeenEvents";
    public const string SeenDataUpdatedMessage = "SeenEventsDataUpdated";

    
    public class CampaignMapPair
    {
        public CampaignPrototype campaign;   
        public int mapIndex;
        public long openTime;
        public long closeTime;

        public long Duration
        {
            // Inclusive length: for openTime 100 and closeTime 110 this returns 11. IsOpen treats
            // closeTime itself as closed.
            get { return closeTime - openTime + 1; }
        }

        public CampaignMap Map
        {
            get { return campaign.Maps[mapIndex]; }
        }

        public bool BelongsToDay(long now)
        {
            // True when the event opens on the same calendar day as now, even if it has already
            // closed.
            return TimeHelpers.GetMidnightFor(openTime) == TimeHelpers.GetMidnightFor(now); 
        }
        
        public bool BelongsToPast(long now)
        {
            // At exactly closeTime this is false, although IsOpen is false too.
            return now > closeTime;
        }
        
        public bool IsOpen(long now)
        {
            return (now >= openTime && now < closeTime);
        }
    
        public bool IsAvailableToday(long now)
        {
            return CampaignPrototype.IsCampaignMapAvailableToday(this.campaign, this.mapIndex, now);
        }

        public long GetTimeRemainingForState(long now)
        {
            return IsOpen(now) ? GetTimeRemainingUntilCloses(now) : GetTimeRemainingUntilOpens(now);
        }

        public long GetTimeRemainingUntilOpens(long now)
        {
            long timeRemaining = this.openTime - now;
            // Clamped at 0 once the time has passed.
            return timeRemaining < 0 ? 0 : timeRemaining;
        }
        
        public long GetTimeRemainingUntilCloses(long now)
        {
            long timeRemaining = this.closeTime - now;
            return timeRemaining < 0 ? 0 : timeRemaining;
        }

        public string Uri
        {
            get
            {
                return string.Format("dccl://liveEvent?campaignId={0}&mapId={1}", this.campaign.ProtoID, this.Map.NormalMapID);
            }
        }

        public void Go(RalveRen app)
        {
            app.GetURLHandler().HandleURL(this.Uri);
           
            // open implies seen, so marking as seen so we can drop badge immediately.
            EventSelectionHelpers.MarkEventSeen(app.GetOptionsManager(), this);
        }
    }

    private class Tally
    {
        /// <summary>
        /// A negative limit means no limit; Reached is then never true.
        /// </summary>
        private int _limit;
        private int _value;
        
        public Tally(int limit)
        {
            _limit = limit;
            Reset();
        }
        
        public bool Reached
        {
            get { return _limit < 0 ? false : _value >= _limit; }
        }
        
        public void Reset()
        {
            _value = 0;
        }

        public void AddOne()
        {
            _value++;
        }

        override public string ToString()
        {
            // For example "3/5 (Reached)", or "2/infinity".
            return _value.ToString() + "/" + (_limit < 0 ? "infinity" : _limit.ToString()) + (Reached ? " (Reached)" : string.Empty);
        }
    }

    public class CampaignMapsList
    {
        /// <summary>
        /// With no staleness check, Data is built once and never refreshed.
        /// </summary>
        Func<CampaignMapsList, bool> _isStaleFunc;
        Func<List<CampaignMapPair>> _onGetData;

        public CampaignMapsList(string id, Func<List<CampaignMapPair>> onGetData, Func<CampaignMapsList, bool> isStaleFunc = null)
        {
            Id = id;

            DebugUtils.Assert(onGetData != null, "CampaignMapsList " + id + " needs a data generator.");
            _onGetData = onGetData;
            _isStaleFunc = isStaleFunc;
            // The list is built at construction, so the first read never waits for a refresh.
            Data = _onGetData();
        }
        
        public string Id { get; private set; }

        public List<CampaignMapPair> Data { get; private set; }
        
        public bool IsStale { get { return _isStaleFunc == null ? false : _isStaleFunc(this); } }

        public void RefreshDataIfNeeded()
        {
            if (IsStale)
            {
                Data = _onGetData();
            }
        }
    }


    /// <summary>
    /// Added to every time jump so the scan always moves forward, even when the remaining time is
    /// 0.
    /// </summary>
    private static readonly long TimeFudge = 1; // so time remaining is never zero if there are more entries.

    
    /// <summary>
    /// Static cache keyed by id; it lasts until DropCached and is shared by all callers.
    /// </summary>
    private static Dictionary<string, CampaignMapsList> _cache = new Dictionary<string, CampaignMapsList>();

    /// <summary>
    /// Lazily loaded copy of the seen-events data; every seen-data method works on this one object.
    /// </summary>
    private static Json.Value _seenData = null;

    public static string IdForCampaignSubType(CampaignSubType subType)
    {
        return "EventsOfSubType-" + subType;
    }

    public static CampaignMapsList GetCached(string id)
    {
        CampaignMapsList cache = null;

        if (_cache.TryGetValue(id, out cache))
        {
            // Callers get the list refreshed in place when it is stale, never a new instance.
            cache.RefreshDataIfNeeded();
            return cache;
        }
        
        return null;
    }

    public static void DropCached(string id)
    {
        _cache.Remove(id);
    }

    public static CampaignMapsList GetCachedCampaignMaps(string id, RalveRen app, long now, CampaignSubType subType = CampaignSubType.None)
    {
        CampaignMapsList cache = GetCached(id);

        if (cache != null)
        {
            cache.RefreshDataIfNeeded();
            return cache;
        }

        CampaignMapPairComparer comparer = new CampaignMapPairComparer();

        // The offset between the caller's clock and server time; it is kept so that every
        // regeneration uses the same shifted clock.
        long timeAdjustment = now - ServerTime.Now;

        // capturing time at which this will need to be refreshed. if the result set is empty,
        // this will never be calculated
        long refreshTime = 0;

        cache = new CampaignMapsList(id, delegate()
        {
            // we need to adjust server time for the current frame rate to gain illusion of stability
            List<CampaignMapPair> data = GetCampaignMaps(app, ServerTime.Now + timeAdjustment, subType);
            
            // sort the result
            FrameworkHelpers.StableInsertionSort(data, comparer);
            
            if (data.Count > 0)
            {
                CampaignMapPair next = data[0];
                // The list refreshes at the next change of state of the first sorted entry: its
                // close if it is open, otherwise its open.
                refreshTime = next.IsOpen(ServerTime.Now + timeAdjustment) ? next.closeTime : next.openTime;
            }
            
            return data;

        }, delegate(CampaignMapsList c)
        {
            // refreshTime stays 0 for an empty result, so an empty list is never marked stale.
            return refreshTime > 0 && ServerTime.Now >= refreshTime;
        });

        _cache.Add(id, cache);

        return cache;
    }

    public static List<CampaignMapPair> GetCampaignMaps(RalveRen app, long now, CampaignSubType subType = CampaignSubType.None)
    {
        if (app == null)
        {
            return new List<CampaignMapPair>();
        }
        
        GlobalConfigManager gcm = app.GetGlobalConfig();
        int subsequentDays = gcm.eventSettings.subsequentDaysToView;
        
        long startTimeWindow = now; // midnight is magical and day-specific, so not rounding down.
        // For example, with subsequentDays 2 the window ends at the midnight three days ahead of
        // now.
        long endTimeWindow = TimeHelpers.GetMidnightFor(now + TimeHelpers.day * (subsequentDays + 1)); // to be safe.
        
        int limitPerResultSet = gcm.eventSettings.eventLimitTotal;
        int limitPerMap = gcm.eventSettings.eventLimitPerMap;
        int limitPerDay = gcm.eventSettings.eventLimitPerDay;
        
        Func<CampaignPrototype, bool> campaignFilter = delegate(CampaignPrototype c)
                                                        {
                                                            return c.Visible && c.Type == CampaignType.LiveEvent && c.SubType == subType;
                                                        };
        
        Func<CampaignMap, bool> mapFilter = delegate(CampaignMap m)
                                            {
                                                return true;
                                            };
        
        return EventSelectionHelpers.GetFilteredCampaignMaps(app.GetCampaignManager(), startTimeWindow, endTimeWindow, campaignFilter, mapFilter, limitPerResultSet, limitPerMap, limitPerDay);
    }

    public static CampaignMapsList GetCachedFilteredCampaignMaps(string id, CampaignManager campaignManager, long startTimeWindow, long endTimeWindow, Func<CampaignPrototype, bool> campaignFilter, Func<CampaignMap, bool> mapFilter, Func<CampaignMapsList, bool> isStaleFunc, int limitPerResultSet = -1, int limitPerMap = -1, int limitPerDay = -1)
    {
        CampaignMapsList cache = GetCached(id);

        if (cache != null)
        {
            cache.RefreshDataIfNeeded();
            return cache;
        }

        cache = new CampaignMapsList(id, delegate()
        {
            return GetFilteredCampaignMaps(campaignManager, startTimeWindow, endTimeWindow, campaignFilter, mapFilter, limitPerResultSet, limitPerMap, limitPerDay);
        }, isStaleFunc);

        _cache.Add(id, cache);

        return cache;
    }

    public static List<CampaignMapPair> GetFilteredCampaignMaps(CampaignManager campaignManager, long startTimeWindow, long endTimeWindow, Func<CampaignPrototype, bool> campaignFilter, Func<CampaignMap, bool> mapFilter, int limitPerResultSet = -1, int limitPerMap = -1, int limitPerDay = -1)
    {
        List<CampaignMapPair> cpm = new List<CampaignMapPair>();

        List<CampaignPrototype> availableCampaigns = campaignManager.AvailableCampaigns;

        if (availableCampaigns != null)
        {
            // tallies

            Tally resultSetCount = new Tally(limitPerResultSet);
            Tally campaignMapCount = new Tally(limitPerMap);
            Tally dayCount = new Tally(limitPerDay);

            // Each limit below is negative for no limit. The per-map count restarts for each map;
            // the day count restarts on each new day.
            for (int cIndex = 0; cIndex < availableCampaigns.Count && !resultSetCount.Reached; cIndex++)
            {
                CampaignPrototype c = availableCampaigns[cIndex];

                // filter out bad prototypes

                if (c.OpenDuration <= 0 || c.Maps == null || c.Maps.Length == 0 || (campaignFilter != null && !campaignFilter(c)))
                {
                    continue;
                }

                // for time-consideration, we will group by map. i.e., iterate through an individual day for campaign week, and look at windows associated per-map
                // note: we will not strictly enforce a campaign to only have one map open at once, in this algorithm - a campaign will simply have maps displayed in series of time by when they are open.

                for (int mIndex = 0; mIndex < c.Maps.Length && !resultSetCount.Reached; mIndex++)
                {
                    CampaignMap m = c.Maps[mIndex];

                    // filter out bad prototypes, which dynamically changes

                    if (m.OpenDuration <= 0 || !mapFilter(m))
                    {
                        continue;
                    }

                    // by the time we get here, we've got a valid event campaign map.

                    campaignMapCount.Reset();

                    for (long t = startTimeWindow, lastT = 0, dayKey = 0; t < endTimeWindow && (!resultSetCount.Reached && !campaignMapCount.Reached); )
                    {
                        // Guards against a step that fails to move t forward, which would loop for
                        // ever.
                        if (t <= lastT) // check for deadlock
                        {
                            break;
                        }

                        
                        lastT = t;
                        
                        // DAY LIMIT: testing/observing the day window for new classes
                        
                        long currentDayKey = TimeHelpers.GetMidnightFor(t);
                        if (dayKey != currentDayKey)
                        {
                            dayCount.Reset();
                            dayKey = currentDayKey;
                        }
                        
                        if (dayCount.Reached)
                        {
                            // jump to next midnight and try again if this campaign map has hit its daily limit
                            t = TimeHelpers.GetMidnightFor(t + TimeHelpers.day) + TimeFudge;
                            // dayKey is set to the new midnight so the day check does not reset
                            // again right away.
                            dayKey = t - TimeFudge;
                            dayCount.Reset();

                            continue;
                        }

                        bool campaignAvailableToday = CampaignPrototype.IsCampaignAvailableToday(c, t);
                        bool campaignMapAvailableToday = CampaignPrototype.IsCampaignMapAvailableToday(c, mIndex, t);
                        
                        // the campaign as a whole may start later in the day than expected, if the campaign started after midnight
                        if (!campaignAvailableToday)
                        {
                            // Retries later the same day at the campaign's start hour. This only
                            // changes the flag and does not move t.
                            long daySkip = c.InitialStartTime < t ? c.StartTimeOfDay * TimeHelpers.hour : 0;
                            
                            // if we are supposed to skip the day(s) and start later during the day, skip them and check.
                            if (daySkip != 0)
                            {
                                // try with the time skip we gussed from campaign specs
                                campaignAvailableToday = CampaignPrototype.IsCampaignAvailableToday(c, t + daySkip);
                            }
                        }
                        
                        // ...likewise, the campaign map may start later in the day than the campaign as a whole, if this map started after midnight
                        if (campaignAvailableToday && !campaignMapAvailableToday)
                        {
                            long daySkip = m.RelativeStartTimeOfDay * TimeHelpers.hour;
                            
                            // if we are supposed to skip the day(s) and start later during the day, skip them and check.
                            if (daySkip != 0)
                            {
                                campaignMapAvailableToday = CampaignPrototype.IsCampaignMapAvailableToday(c, mIndex, t + daySkip);

                                // we don't need to peek any further than this, since if we're here CAMPAIGN TODAY is true and CAMPAIGN MAP TODAY is false
                                if (campaignMapAvailableToday)
                                {
                                    // Moves t forward to when the map opens that day and reruns
                                    // the checks from there.
                                    t += daySkip;
                                    continue;
                                }
                            }
                        }

                        // SKIP LIMIT: testing if campaign/campaign maps are active

                        if (!campaignAvailableToday || !campaignMapAvailableToday)
                        {
                            // An unavailable day moves the scan to just past the next midnight.
                            t = TimeHelpers.GetMidnightFor(t + TimeHelpers.day) + TimeFudge;
                        }

                        // by the time we get here, all tests (time; date; daily gate) must have succeeded.

                        else
                        {
                            bool campaignMapOpenToday = CampaignPrototype.IsCampaignMapOpen(c, mIndex, t);

                            long startTime, endTime;
                            
                            // avoid a negative/offset duration on the initial pass of this retrieval

                            if (campaignMapOpenToday)
                            {
                                endTime = t + CampaignPrototype.GetTimeUntilCampaignMapCloses(c, mIndex, t);
                                // For a map that is already open, the start is worked back from
                                // its close, so it can lie before the window start.
                                startTime = endTime - (m.OpenDuration * TimeHelpers.hour);
                            }

                            else
                            {
                                startTime = t + CampaignPrototype.GetTimeUntilCampaignMapOpens(c, mIndex, t);
                                endTime = startTime + (m.OpenDuration * TimeHelpers.hour);
                            }


                            CampaignMapPair entry = new CampaignMapPair()
                            {   
                                campaign = c,
                                mapIndex = mIndex,
                                openTime = startTime,
                                closeTime = endTime
                            };
                            
                            if (entry.IsOpen(t))
                            {   
                                // TALLY: these tests pass our criteria, so add them to the collection and count them.
                                resultSetCount.AddOne();
                                campaignMapCount.AddOne();
                                dayCount.AddOne();
                                
                                cpm.Add(entry);

                                // jump from current campaign start to it's end, plus any locked interval.

                                long timeUntilCloses = entry.GetTimeRemainingUntilCloses(t); // assuming open.
                                long lockedInterval = m.LockedInterval * TimeHelpers.hour;
                                
                                // The next slot is searched after the close plus the lock-out gap.
                                // For example, with 2 h left and a 1 h lock, t moves 3 h plus 1.
                                t += timeUntilCloses + lockedInterval + TimeFudge;
                            }

                            // the campaign map may be unavailable only because it is not currently open, if all this point. open off in the future, then.
                                                        
                            else
                            {
                                // try again when the map opens
                                long timeUntilOpens = entry.GetTimeRemainingUntilOpens(t);
                                // The entry is not recorded; the scan jumps to its opening and
                                // rechecks the limits there.
                                t += timeUntilOpens + TimeFudge;
                            }
                        }           
                    }
                }
            }
        }

        return cpm;
    }

    public static int CampaignMapsTimeSortComparer(CampaignMapPair a, CampaignMapPair b)
    {
        bool aIsOpen = a.IsOpen(ServerTime.Now);
        bool bIsOpen = b.IsOpen(ServerTime.Now);

        if (aIsOpen != bIsOpen)
        {
            // Upcoming entries sort before open ones.
            return aIsOpen ? 1 : -1; // open events are here to be played, so we want those at the bottom; more urgent action listings at top
        }
        
        long aTime = a.GetTimeRemainingForState(ServerTime.Now);
        long bTime = b.GetTimeRemainingForState(ServerTime.Now);
        // Within the same state, a shorter remaining time sorts first; campaign Order breaks ties.
        int comparison = aTime.CompareTo(bTime);
        
        // use standard UI layout sorting if they are chronologically simultaneous
        return comparison == 0 ? a.campaign.Order.CompareTo(b.campaign.Order) : comparison;
    }

    public static string CreateIdForCampaignMap(CampaignMapPair campaignMap)
    {
        // The id includes openTime, so each new occurrence of the same map starts out unseen.
        return campaignMap.campaign.ProtoID + ":" + campaignMap.mapIndex + ":" + campaignMap.Map.MapSetID + ":" + campaignMap.openTime;
    }

    public class CampaignMapPairComparer : IComparer<CampaignMapPair>
    {
        public int Compare(CampaignMapPair a, CampaignMapPair b)
        {
            // StableInsertionSort puts the greater item first, so the arguments are swapped to list
            // upcoming entries first and the sooner change first.
            return CampaignMapsTimeSortComparer(b, a);
        }
    }

    public static bool WasEventSeen(OptionsManager optionsManager, long now, CampaignMapPair campaignMap)
    {
        // Events that are not open always count as unseen.
        if (!campaignMap.IsOpen(now))
        {
            return false;
        }

        Json.Value seenData = LoadSeenData(optionsManager);
        return seenData[CreateIdForCampaignMap(campaignMap)].AsBoolean;
    }

    public static void MarkEventSeen(OptionsManager optionsManager, CampaignMapPair campaignMap)
    {
        Json.Value seenData = LoadSeenData(optionsManager);
        seenData[CreateIdForCampaignMap(campaignMap)] = Json.Factory.CreateBoolean(true);
        SaveSeenData(optionsManager);

        RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent(SeenDataUpdatedMessage));
    }

    public static void MarkEventUnseen(OptionsManager optionsManager, CampaignMapPair campaignMap)
    {
        Json.Value seenData = LoadSeenData(optionsManager);
        seenData.Remove(CreateIdForCampaignMap(campaignMap));
        SaveSeenData(optionsManager);

        RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent(SeenDataUpdatedMessage));
    }

    public static void GarbageCollectSeenData(OptionsManager optionsManager, long now, List<CampaignMapPair> activeCampaignMaps)
    {
        Json.Value oldSeenData = LoadSeenData(optionsManager);

        // discard old no-longer observed seen data
        _seenData = Json.Factory.CreateObject();

        for (int i = 0; i < activeCampaignMaps.Count; i++)
        {

            if (activeCampaignMaps[i].IsOpen(now))
            {
                string id = CreateIdForCampaignMap(activeCampaignMaps[i]);
                if (oldSeenData[id].AsBoolean)
                {
                    _seenData[id] = Json.Factory.CreateBoolean(true);
                }
            }
        }

        SaveSeenData(optionsManager);

        RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent(SeenDataUpdatedMessage));
    }

    private static Json.Value LoadSeenData(OptionsManager optionsManager)
    {
        if (_seenData == null)
        {
            // If nothing is stored or the stored value is not a JSON object, an empty object is
            // used instead.
            string serializedData = optionsManager.GetString(SeenEventsDataKey, "{}");

            try
            {
                _seenData = Json.Parser.Parse(serializedData);

                if (!_seenData.IsObject)
                {
                    _seenData = Json.Factory.CreateObject();
                }
            }
            catch (Exception)
            {

                _seenData = Json.Factory.CreateObject();
            }
        }

        return _seenData;
    }

    private static void SaveSeenData(OptionsManager optionsManager)
    {
        optionsManager.SetString(SeenEventsDataKey, Json.Writer.Write(_seenData));
    }
}
