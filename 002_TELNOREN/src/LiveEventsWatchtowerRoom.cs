/*
 * Event room that shows a timer for its own EventSubType on TimerScreenNode once activated or
 * unlocked, and opens the event selection menu for that subtype on click.
 */
#define DEBUG
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LiveEventsWatchtowerRoom : WatchtowerRoom
{
	public static readonly string RoomName = "LiveEventsRoom";
	public Transform TimerScreenNode;
	public CampaignSubType EventSubType;
	
	protected override IEnumerator RoomEnterCoroutine(object param)
	{
		yield return null;
	}
	
	protected override void OnSetup()
	{
		// At setup the timer shows only if the room is already activated; a later unlock shows it
		// through OnUnlocked.
		if (TimerScreenNode != null && IsActivated())
		{
			ShowTimer();
		}
	}

	public override void OnUnlocked()
	{
		_app.GetTrackingManager().TrackWatchtowerRoomUnlock(RoomName);
		
		_app.GetInboxManager().MarkDirty();
		
		if (TimerScreenNode != null)
		{
			ShowTimer();
		}
	}

	private void ShowTimer()
	{
		// This timer is asked for with the room's own event subtype.
		_app.GetWatchtowerController().ShowEventTimer(TimerScreenNode, EventSubType);
	}
	
	public override void DoClick()
	{
		_app.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.Dungeon.ToString()));
		// Queues the UI sound as an event before the menu opens.
		EventSelectionMenuUIController.Show(EventSubType);
	}
}
