/*
 * Placeholder event room that does nothing on entry and only logs when clicked; its level
 * requirement reports ROOM_NOT_YET_IMPLEMENTED.
 */
#define DEBUG
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpecialEventWatchtowerRoom : WatchtowerRoom
{
	protected override IEnumerator RoomEnterCoroutine(object param)
	{
		// this is the Not Activated Room stub
		yield return null;
	}
	
	public override void DoClick()
	{
		LoggingManager.Log("OnClick: Special events room is not active yet");
	}

	public override int PlayerLevelRequirement ()
	{
		return ROOM_NOT_YET_IMPLEMENTED;
	}

	public override List<Currency> CostRequirement () 
	{
		return null;
	}
}
