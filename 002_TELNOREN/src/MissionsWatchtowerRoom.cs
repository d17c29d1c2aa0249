/*
 * Missions room with no entry or exit work, no level requirement and no cost.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionsWatchtowerRoom: WatchtowerRoom
{
	public static readonly string RoomName = "MissionsRoom";
	
	protected override IEnumerator RoomEnterCoroutine(object param)
	{
		yield break;
	}

	protected override void OnRoomExited(WatchtowerRoom nextRoom) 
	{
		
	}

	public override int PlayerLevelRequirement ()
	{
		return ROOM_HAS_NO_LEVEL_REQUIREMENT;
	}

	public override List<Currency> CostRequirement () 
	{
		return null;
	}
}
