/*
 * Fills one row of the alliance search list and turns its button into a join or cancel request.
 * Setup writes the alliance name, member count, privacy tag, shortened leader name and level,
 * description and emblem. It then picks the button mode by comparing the row's alliance id with
 * the id of the player's pending request, and Refresh repeats only that comparison. OnButton
 * queues a RequestCancel or RequestJoin event with the alliance id, and the inspect methods show a
 * tooltip that can open the leader's profile.
 */
using UnityEngine;
using Json;

public class AllianceJoinEntryHub : MonoBehaviour
{
	public enum Type
	{
		Join,
		Cancel
	}

	public UILabel allianceName;
	public UILabel description;
	public UILabel leaderInfo;
	public UILabel buttonLabel;
	public UIWidget allianceEmblem;

	private Type _type;
	private AllianceSearchData _searchData;
	private InspectTooltipHub _inspect;
	private LocalizationManager _loc;

	public void Setup(AllianceSearchData data, string requestAllianceId, InspectTooltipHub Inspect, AllianceConfigManager configManager, LocalizationManager loc)
	{
		_searchData = data;
		_inspect = Inspect;
		_loc = loc;
		
		// For example, "Foo" with 12 members and a maximum of 50 shows "Foo (12/50)", followed by
		// " - " and the private tag when the alliance is private.
		allianceName.text = data.allianceInfo.name + " ("+data.numMembers.ToString() +"/"+configManager.allianceMaximumMembers + ")";
		if(data.allianceInfo.isPrivate)
		{
			allianceName.text += " - " + _loc.T("tf_private");
		}
		string leader = data.leaderInfo.name;
		// Names longer than the display length are cut so the result fits it: with a length of 10,
		// a 12-character name keeps 7 characters plus "...".
		if(leader.Length > configManager.allianceLeaderJoinDisplayLength)
		{
			leader = leader.Substring(0, configManager.allianceLeaderJoinDisplayLength - 3) + "...";
		}
		leaderInfo.text = leader + ", "+ _loc.T("tf_level_short") + data.leaderInfo.level;
		description.text = data.allianceInfo.description;
		
		if(data.allianceInfo.emblem != null)
		{
			Helpers.CreateEmblemUIElement(allianceEmblem,  data.allianceInfo.emblem, false);
		}
		
		//have a request
		if(data.allianceInfo.id == requestAllianceId)
		{
			buttonLabel.text = _loc.T("tf_cancel");
			_type = Type.Cancel;
		}
		else
		{
			buttonLabel.text = _loc.T("tf_join");
			_type = Type.Join;
		}
	}

	public void Refresh(string requestAllianceId)
	{
		//have a request
		if(_searchData.allianceInfo.id == requestAllianceId)
		{
			buttonLabel.text = _loc.T("tf_cancel");
			_type = Type.Cancel;
		}
		else
		{
			buttonLabel.text = _loc.T("tf_join");
			_type = Type.Join;
		}
	}

	public void Teardown()
	{
		_searchData = null;
	}

	public void OnButton()
	{
		RalveRen app = RalveRen.Instance;
		// The event is queued rather than handled here; whichever listener handles RequestJoin or
		// RequestCancel sends the actual request.
		switch(_type)
		{
		case Type.Cancel:
		{
			ObjectEvent joinEvent = new ObjectEvent(AllianceJoinHub.RequestCancel, _searchData.allianceInfo.id);
			app.GetEventManager().QueueEvent(joinEvent);
		}
			break;
		case Type.Join:
		{
			ObjectEvent joinEvent = new ObjectEvent(AllianceJoinHub.RequestJoin, _searchData.allianceInfo.id);
			app.GetEventManager().QueueEvent(joinEvent);
		}
			break;
		}
	}
	
	public void InspectPlayerTooltip()
	{
		// The tooltip runs InspectPlayer as its action, which loads the leader's profile and shows
		// it through OpenProfile.
		_inspect.Setup(_searchData.leaderInfo.name, 
		               _searchData.leaderInfo.userId, 
		               "alliance_join_inspect", 
		               InspectPlayer, null, null);
	}

	public void InspectPlayer()
	{
		RalveRen.Instance.GetProfile().PerformInspectProfile(_searchData.leaderInfo.userId, OpenProfile, null);
	}
	
	private void OpenProfile(IProfile profile)
	{
		RalveRen.Instance.GetHeroLibraryUIController().ShowSuperTeamInspect(profile);
	}
}
