public static class EventUtils
{
    /// <summary>
    /// Navigates to the specified scheduled event's campaign and map.
    /// </summary>
    /// <param name="app">Application.</param>
    /// <param name="scheduledEvent">Scheduled event.</param>
    /// <param name="markSeen">Whether to mark the event as seen.</param>
    public static void GoToLiveEventMap(RalveRen app, ScheduledEvent scheduledEvent, bool markSeen = true)
    {
        if (app != null)
        {
            // The event is opened through the in-app link handler, so the campaign and map ids
            // must match the query names the handler parses.
            app.GetURLHandler().HandleURL(string.Format("galtero://liveEvent?campaignId={0}&mapId={1}", scheduledEvent.Campaign.ProtoID, scheduledEvent.Map.NormalMapID));

            // Marking seen happens after the link is handled, and only when markSeen is true.
            if (markSeen)
            {
                EventSeenTracking.MarkEventSeen(app.GetOptionsManager(), scheduledEvent);
            }
                
        }
    }

    /// <summary>
    /// Builds a key from the enum name, e.g. "EventsOfSubType-" plus the member name; renaming an
    /// enum member changes the key.
    /// </summary>
    public static string CacheIdForCampaignSubType(CampaignSubType subType)
    {
        return "EventsOfSubType-" + subType;
    }

}
