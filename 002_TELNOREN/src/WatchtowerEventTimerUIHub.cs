/*
 * Shows a countdown for the first scheduled event of one campaign subtype that still has time left
 * in its current state. The text is refreshed once in OnEnter and again whenever the daily mission
 * timer event or any of five live-event schedule messages arrives on the event manager passed in.
 * OnExit detaches exactly the listeners OnEnter added.
 */
using UnityEngine;

/// <summary>
/// Shows a generic timer in the watchtower.
/// </summary>
public class WatchtowerEventTimerUIHub : UIElement, IEventListener
{
    public static readonly string UIKey = "watchtower.eventTimer";
    public UILabel Label;
    private LocalizationManager _loc;
    private WatchtowerV2Controller.WatchtowerTimerParams _labelParams;

    protected override void OnEnter(int direction, object param)
    {
        // param must be a WatchtowerTimerParams; its app supplies the localization manager and its
        // events object supplies the messages.
        _labelParams = param as WatchtowerV2Controller.WatchtowerTimerParams;
        _loc = _labelParams.app.GetLocalizationManager();
        SetTime();

        // Each listener added here has a matching DetachListener call in OnExit, so the two lists
        // must be changed together.
        _labelParams.events.AddListener(this, MissionsUC.DailyMissionTimerEventName);
        _labelParams.events.AddListener(this, EventScheduleManager.LiveEventBecameVisibleMessage);
        _labelParams.events.AddListener(this, EventScheduleManager.LiveEventScheduleActivatedMessage);
        _labelParams.events.AddListener(this, EventScheduleManager.LiveEventScheduleDeactivatedMessage);
        _labelParams.events.AddListener(this, EventScheduleManager.LiveEventOpenedMessage);
        _labelParams.events.AddListener(this, EventScheduleManager.LiveEventClosedMessage);
    }

    // Called just before destroyed.
    protected override void OnExit(int direction)
    {
        _labelParams.events.DetachListener(this, MissionsUC.DailyMissionTimerEventName);
        _labelParams.events.DetachListener(this, EventScheduleManager.LiveEventBecameVisibleMessage);
        _labelParams.events.DetachListener(this, EventScheduleManager.LiveEventScheduleActivatedMessage);
        _labelParams.events.DetachListener(this, EventScheduleManager.LiveEventScheduleDeactivatedMessage);
        _labelParams.events.DetachListener(this, EventScheduleManager.LiveEventOpenedMessage);
        _labelParams.events.DetachListener(this, EventScheduleManager.LiveEventClosedMessage);
    }

    void SetTime()
    {
        if (_labelParams.app == null)
        {
            return;
        }

        // Reads the cached, sorted event list for this subtype, with the cache ID derived from the
        // subtype and evaluated at the current server time.
        ScheduledEventsList sortedScheduledEventList = _labelParams.app.GetCampaignManager().ScheduleManager.GetCachedSortedScheduledEvents(EventUtils.CacheIdForCampaignSubType(_labelParams.SubType), ServerTime.Now,_labelParams.SubType);
        string text = string.Empty;
        
        if (sortedScheduledEventList != null && sortedScheduledEventList.Data.Count > 0)
        {
            // The first entry with positive time remaining wins. For example, if the first two
            // entries report 0 and the third reports 90, the third entry's remaining time is
            // formatted.
            for (int i = 0; i < sortedScheduledEventList.Data.Count; i++)
            {
                long timeRemaining = sortedScheduledEventList.Data[i].GetTimeRemainingForCurrentState(ServerTime.Now);

                if (timeRemaining > 0)
                {
                    text = TimeHelpers.FormatTimeRemaining(_loc, timeRemaining);
                    break;
                }
            }
        }
        
        // When no entry has time left, the empty string clears the label.
        Label.text = text;
    }

    // Processes messages, including the time event
    public bool HandleEvent(IEvent e)
    {
        // Each listed message simply recomputes the text, so any schedule change or timer tick
        // updates the label.
        if (e.GetName() == MissionsUC.DailyMissionTimerEventName)
        {
            SetTime();
        }

        if(e.GetName() == EventScheduleManager.LiveEventBecameVisibleMessage)
        {
            SetTime();
        }

        if(e.GetName() == EventScheduleManager.LiveEventScheduleActivatedMessage)
        {
            SetTime();
        }

        if(e.GetName() == EventScheduleManager.LiveEventScheduleDeactivatedMessage)
        {
            SetTime();
        }

        if(e.GetName() == EventScheduleManager.LiveEventOpenedMessage)
        {
            SetTime();
        }

        if(e.GetName() == EventScheduleManager.LiveEventClosedMessage)
        {
            SetTime();
        }
        // Always returns false for every event.
        return false;
    }
}
