/*
 * Opens the survival mode map when the room is clicked. It queues the SurvivalModeRoomReady event
 * at setup if the room is already unlocked, and again when the room becomes unlocked, at which
 * point it also reports the unlock to tracking.
 */
using UnityEngine;
using System.Collections;

public class SurvivalModeWatchtowerRoom : WatchtowerRoom
{
    public static readonly string SurvivalModeRoomReadyEventName = "SurvivalModeRoomReady";
    public static readonly string RoomName = "SurvivalModeRoom";

    protected override IEnumerator RoomEnterCoroutine(object param)
    {
        yield return null;
    }

    protected override void OnSetup()
    {
        // A locked room stays silent until OnUnlocked fires.
        if (IsActivated() && _app != null)
        {
            _app.GetEventManager().QueueEvent( new ObjectEvent(SurvivalModeRoomReadyEventName, null));
        }
    }

    public override void OnUnlocked()
    {
        if (_app != null)
        {
            _app.GetTrackingManager().TrackWatchtowerRoomUnlock(RoomName);
            _app.GetEventManager().QueueEvent( new ObjectEvent(SurvivalModeRoomReadyEventName, null));
        }
    }

    public override void DoClick()
    {
        // Plays the campaign UI sound through the event queue, then shows the map.
        _app.GetEventManager().QueueEvent( new ObjectEvent(
            UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.Campaign.ToString()));

        SurvivalModeMapUIController.Show();
    }

	public override System.Collections.Generic.List<Currency> CostRequirement()
	{
		return null;
	}
}
