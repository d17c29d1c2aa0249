/*
 * Teleporter room that announces MapTerminalRoomReady through the event manager when it is set up
 * already activated or when it becomes unlocked. Clicking it opens the PvP hub on the Matches tab,
 * and leaving it closes the default popup layer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapTerminalWatchtowerRoom : WatchtowerRoom
{
	public static readonly string RoomName = "MapTerminalRoom";
	public static readonly string MapTerminalRoomReadyEventName = "MapTerminalRoomReady";
	
	protected override void OnSetup()
	{
		// The ready event is queued only when the room is activated and an app is present;
		// OnUnlocked queues the same event later for rooms that start locked.
		if (IsActivated() && _app != null)
		{
			_app.GetEventManager().QueueEvent(new ObjectEvent(MapTerminalRoomReadyEventName, null));
		}
	}
	
	public override void OnUnlocked()
	{
		if (_app != null)
		{
			_app.GetTrackingManager().TrackWatchtowerRoomUnlock(RoomName);
			_app.GetEventManager().QueueEvent(new ObjectEvent(MapTerminalRoomReadyEventName, null));
		}
	}

	protected override IEnumerator RoomEnterCoroutine(object param)
	{
		yield break;
	}

	protected override void OnRoomExited(WatchtowerRoom nextRoom)
	{
		// close all pvp panels
		_app.GetUIManager().DismissAllFromLayer((int)UILayerEnums.DefaultPopupLayer, false);
	}
		
	public override void DoClick()
	{
		// The PvP hub opens only when the current game state is a WatchtowerState; otherwise the
		// click does nothing.
		WatchtowerState watchtowerState = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
		if(watchtowerState != null)
		{
			_app.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.Teleporter.ToString()));
			watchtowerState.OpenPvP(PvpHub.PvpTabType.Matches);
		}
	}
}
