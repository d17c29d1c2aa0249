/*
 * Campaign watchtower room. Entering it only waits one frame, and it has no level or cost
 * requirement. A click tracks the navigation, queues the campaign button sound and opens the map
 * room on the next campaign and map.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class CampaignWatchtowerRoom : WatchtowerRoom {

	protected override IEnumerator RoomEnterCoroutine( object param ) {
		yield return null;
	}

    public override void DoClick() {
        _app.GetTrackingManager().TrackUINavigationEntered("game", "battle");
        _app.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.Campaign.ToString()));
        
        string campaignProtoId = string.Empty;
        string mapProtoId = string.Empty;
        // Both ids start empty, are filled in by the outpost manager and are passed to the map
        // room as they come back.
        _app.GetProfile().OutpostManager.GetNextCampaignAndMap(_app, out campaignProtoId, out mapProtoId);
        
        MapWatchtowerRoomParams roomParams = new MapWatchtowerRoomParams();
        roomParams.campaignProtoId = campaignProtoId;
        roomParams.mapProtoId = mapProtoId;

        RoomUIController.Show(MapWatchtowerRoom.RoomName, roomParams);
    }

    public override int PlayerLevelRequirement() {
        return WatchtowerRoom.ROOM_HAS_NO_LEVEL_REQUIREMENT;
    }

    public override List<Currency> CostRequirement() {
        return null;
    }
}
