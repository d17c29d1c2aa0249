/*
 * Event room that shows an event timer on TimerScreenNode once the room is activated or unlocked,
 * and opens the event selection menu for its EventSubType when clicked.
 */
#define DEBUG
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LegendaryEventsRoom : WatchtowerRoom
{
	public static readonly string RoomName = "LegendaryEventsRoom";
	public Transform TimerScreenNode;
	public CampaignSubType EventSubType;
	
	protected override IEnumerator RoomEnterCoroutine(object param)
	{
		yield return null;
	}
	
	protected override void OnSetup()
	{
		if (TimerScreenNode != null && IsActivated())
		{
			ShowTimer();
		}
	}

	public override void OnUnlocked()
	{
		// The unlock is tracked and the inbox marked dirty before the timer is shown.
		_app.GetTrackingManager().TrackWatchtowerRoomUnlock(RoomName);
		
		_app.GetInboxManager().MarkDirty();
		
		if (TimerScreenNode != null)
		{
			ShowTimer();
		}
	}

	private void ShowTimer()
	{
		// Asks for CampaignSubType.LegendaryEvent whatever EventSubType is set to, while DoClick
		// uses EventSubType.
		_app.GetWatchtowerController().ShowEventTimer(TimerScreenNode, CampaignSubType.LegendaryEvent);
	}
	
	public override void DoClick()
	{
		_app.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.Dungeon.ToString()));
		EventSelectionMenuUIController.Show(EventSubType);
	}
}
