/*
 * Daily spin room that queues a DailySpinRoomReady event when it is set up already activated or
 * when it is unlocked. A click opens the daily spin hub, and it reports no cost list (null).
 */
using System.Collections;
using UnityEngine;

public class DailySpinWatchtowerRoom : WatchtowerRoom
{
	public static readonly string DailySpinRoomReadyEventName = "DailySpinRoomReady";

	public static readonly string RoomName = "DailySpinRoom";

	protected override IEnumerator RoomEnterCoroutine(object param)
	{
		yield return null;
	}

	protected override void OnSetup()
	{
		if (IsActivated() && _app != null)
		{
			_app.GetEventManager().QueueEvent(new ObjectEvent(DailySpinRoomReadyEventName, null));
		}
	}

	public override void OnUnlocked()
	{
		if (_app != null)
		{
			_app.GetTrackingManager().TrackWatchtowerRoomUnlock(RoomName);
			_app.GetEventManager().QueueEvent(new ObjectEvent(DailySpinRoomReadyEventName, null));
		}
	}

	public override void DoClick()
	{
		DailySpinUIHub.Show();
	}

	public override System.Collections.Generic.List<Currency> CostRequirement()
	{
		return null;
	}
}
