/// <summary>
/// Caches alliance state read from JSON. For each field whose value changes, it queues an
/// ObjectEvent carrying this profile under that field's event name, so listeners react only to real
/// changes. Setup must run before the JSON UpdateData, because that method calls Equals on
/// AllianceID and needs it non-null. The two FlagSeen methods let a caller clear a one-shot Just
/// flag and announce the clear through the same event a server change uses. The other UpdateData
/// overload only stores an AllianceUserData object and queues no event.
/// </summary>
public class AllianceCacheProfile
{
    public bool IsInAlliance { get; private set; }
    public bool JustJoinedAlliance { get; private set; }
    public bool JustRejectedByAlliance { get; private set; }
    public string AllianceID { get; private set; }
    public AllianceUserData UserData { get; private set; }

    public static string AllianceIDCacheProfileUpdatedEvent = "AllianceIDCacheProfileUpdated";
    public static string IsAllianceCacheProfileUpdatedEvent = "IsAllianceCacheProfileUpdated";
    public static string JustJoinedAllianceCacheProfileUpdatedEvent = "JustJoinedAllianceCacheProfileUpdated";
    public static string JustRejectedByAllianceCacheProfileUpdatedEvent = "JustRejectedByAllianceCacheProfileUpdated";

    public void Setup()
    {
        AllianceID = string.Empty;
        IsInAlliance = false;
    }

    public void UpdateData(EventManager eventmgr, Json.Value json)
    {
        // Null or empty JSON resets the ID and membership quietly: no events are queued, and the
        // two Just flags keep their previous values.
        if (json.IsEmpty || json.IsNull)
        {
            AllianceID = string.Empty;
            IsInAlliance = false;
            return;
        }

        // is it the same id
        string allianceID = json["AllianceId"].AsString;
        // An ID event fires only on a real change; for example, going from "" to "A1" queues one
        // event, and a repeated "A1" queues none.
        if (!AllianceID.Equals(allianceID))
        {
            AllianceID = allianceID;
            eventmgr.QueueEvent(new ObjectEvent(AllianceIDCacheProfileUpdatedEvent, this));
        }

        // is it the same alliance status
        bool isInAlliance = json["InAlliance"].AsBoolean;
        if (!IsInAlliance.Equals(isInAlliance))
        {
            IsInAlliance = isInAlliance;
            eventmgr.QueueEvent(new ObjectEvent(IsAllianceCacheProfileUpdatedEvent, this));
        }

        // is it the same for just joining alliance status 
        bool justJoinedAlliance = json["JustJoinedAlliance"].AsBoolean;
        if (!JustJoinedAlliance.Equals(justJoinedAlliance))
        {
            JustJoinedAlliance = justJoinedAlliance;
            eventmgr.QueueEvent(new ObjectEvent(JustJoinedAllianceCacheProfileUpdatedEvent, this));
        }
        // is it the same for ":P your alliance hates you!!" status 
        bool justRejectedByAlliance = json["JustRejectedByAlliance"].AsBoolean;
        if (!JustRejectedByAlliance.Equals(justRejectedByAlliance))
        {
            JustRejectedByAlliance = justRejectedByAlliance;
            eventmgr.QueueEvent(new ObjectEvent(JustRejectedByAllianceCacheProfileUpdatedEvent, this));
        }
    }

    /// <summary>
    /// Clearing only when the flag is set keeps a repeated call from queuing a second event.
    /// </summary>
    public void JustJoinedAllianceFlagSeen(EventManager eventmgr)
    {
        if (JustJoinedAlliance)
        {
            JustJoinedAlliance = false;
            eventmgr.QueueEvent(new ObjectEvent(JustJoinedAllianceCacheProfileUpdatedEvent, this));
        }
    }

    public void JustRejectedByAllianceFlagSeen(EventManager eventmgr)
    {
        if (JustRejectedByAlliance)
        {
            JustRejectedByAlliance = false;
            eventmgr.QueueEvent(new ObjectEvent(JustRejectedByAllianceCacheProfileUpdatedEvent, this));
        }
    }

    public void UpdateData(AllianceUserData data)
    {
        UserData = data;
    }

    public void Teardown()
    {
        AllianceID = string.Empty;
        IsInAlliance = false;
    }
}
