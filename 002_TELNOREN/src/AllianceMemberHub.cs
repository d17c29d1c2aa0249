/*
 * Builds and maintains the alliance member list as one row per member, sorted by rank and
 * contribution. Setup requests the membership data and listens for three alliance events. The data
 * arrives through the OnReturnMembershipInfo event, and OnGetMembershipInfo then rebuilds every
 * row from scratch. A remove event deletes the matching row in place. A leadership transfer
 * triggers a full fetch again, because many ranks may change at once. Teardown detaches the
 * listeners and destroys all rows.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllianceMemberHub : BaseAllianceHUB.AllianceViewElement, IEventListener
{
	public UIScrollView scrollView;
	public UIGrid elementGrid;
	public InspectTooltipHub Inspect;
	public UILabel memberCount;

	private AllianceController _allianceController;
	private List<AllianceMemberEntryHub> _allianceMemberEntryList;
	private AllianceRank _userRank;
	private string _userId;
	private string _allianceId;

	private RalveRen _app;
	private AllianceConfigManager _configManager;
	private LocalizationManager _loc;

	private static string prefabsUIPath = "Prefabs/UI/";

	/// <summary>
	/// The fetch is started here, but rows appear only after the OnReturnMembershipInfo event calls
	/// HandleEvent. Until then the count label is blank and the list is empty.
	/// </summary>
	public override void Setup(Json.Value data, RalveRen app)
	{
		AllianceUserData allianceData = new AllianceUserData(data);
		_userId = allianceData.userId;
		_allianceId = allianceData.allianceId;

		memberCount.text = string.Empty;
		_app = app;
		_configManager = _app.GetAllianceConfigManager();
		_loc = _app.GetLocalizationManager();

		_allianceMemberEntryList = new List<AllianceMemberEntryHub>();

		_app.GetAllianceController().GetMembershipInfo(allianceData.allianceId);

		_app.GetEventManager().AddListener(this, AllianceController.OnRemoveMember);
		_app.GetEventManager().AddListener(this, AllianceController.OnTransferMembership);
		_app.GetEventManager().AddListener(this, AllianceController.OnReturnMembershipInfo);
	}

	/// <summary>
	/// Listeners are detached before the rows are destroyed, so a late membership or remove event
	/// cannot touch the list while it is being emptied.
	/// </summary>
	public override void Teardown()
	{
		_app.GetEventManager().DetachListener(this, AllianceController.OnTransferMembership);
		_app.GetEventManager().DetachListener(this, AllianceController.OnRemoveMember);
		_app.GetEventManager().DetachListener(this, AllianceController.OnReturnMembershipInfo);

       for (int i = 0; i < _allianceMemberEntryList.Count; ++i)
       {
           AllianceMemberEntryHub data = _allianceMemberEntryList[i];
           data.Teardown();
           Object.Destroy(data.gameObject);
       }
       _allianceMemberEntryList = null;

		_loc = null;
	}

	/// <summary>
	/// Each CompareTo result is negated, so the sort runs in descending order: the higher rank enum
	/// value comes first. Within the same rank, larger lifetime contribution comes first, so 500
	/// points sorts before 200. An equal rank and an equal contribution compare as 0.
	/// </summary>
	private int SortingMember(AllianceMemberData a, AllianceMemberData b)
	{
	    int result = -a.rank.CompareTo(b.rank);
	    if (result == 0)
	    {
	        return -a.userData.lifetimeContribution.CompareTo(b.userData.lifetimeContribution);
	    }

	    return result;
	}

	/// <summary>
	/// The viewer's rank is read before the rows are built, because every row decides its layout
	/// from it. If the viewer's id is not in the list, _userRank keeps its previous value, which is
	/// the enum default on the first load.
	/// </summary>
	private void OnGetMembershipInfo(List<AllianceMemberData> memberData)
	{
	    GameObject memberPrefab = Resources.Load<GameObject>(prefabsUIPath + "AllianceMemberEntryUI");

	    for (int i = 0; i < memberData.Count; ++i)
	    {
	        if (memberData[i].userId == _userId)
	        {
	            _userRank = memberData[i].rank;
	            break;
	        }
	    }

		memberData.Sort(SortingMember);
        // For example, 12 members with a configured maximum of 30 gives "12/30 " followed by the
        // localized members text.
        memberCount.text = memberData.Count.ToString() + "/" + _configManager.allianceMaximumMembers.ToString() + " " + _loc.T("tf_members");
        ClearMembershipList();
        for (int i = 0; i < memberData.Count; ++i)
	    {
	        AllianceMemberData curr = memberData[i];
	        AllianceMemberEntryHub Setup = FrameworkUIHelpers.InstantiateUIPrefab<AllianceMemberEntryHub>(memberPrefab, elementGrid);

			int elementGridWidgetDepth = FrameworkUIHelpers.GetWidgetDepth(elementGrid.gameObject.transform);
			// Moves the new row's widget depths into the range from one above the grid's depth up
			// to 1000 above it, so the row draws over the grid.
			UILayer.OffsetDepth(Setup.gameObject, elementGridWidgetDepth + 1, elementGridWidgetDepth + 1000);           

	        _allianceMemberEntryList.Add(Setup);
	        // The row is set up after it has been parented and depth-offset. Setup triggers
	        // Refresh, which switches containers on.
	        Setup.Setup(curr, _userRank, _allianceId, Inspect);

	        // Resets the local position and scale set by instantiation. Reposition then lays all
	        // rows out in the sorted order.
	        Setup.transform.localPosition = Vector3.zero;
	        Setup.transform.localScale = Vector3.one;
	    }

	    elementGrid.Reposition();
	    scrollView.ResetPosition();
	}

	private void ClearMembershipList()
	{
	    for (int i = 0; i < _allianceMemberEntryList.Count; ++i)
	    {
	        AllianceMemberEntryHub data = _allianceMemberEntryList[i];
	        data.Teardown();
	        Object.Destroy(data.gameObject);
	    }

	    _allianceMemberEntryList.Clear();
	    elementGrid.Reposition();
	    scrollView.ResetPosition();
	}

	public bool HandleEvent(IEvent evt)
	{
		string name = evt.GetName();
		if (name.Equals(AllianceController.OnRemoveMember))
		{
			string userId = (string)evt.GetData();
			OnRemoveMember(userId);
		}
		if (name.Equals(AllianceController.OnTransferMembership))
		{
			_app.GetAllianceController().GetMembershipInfo(_allianceId);
		}

		if (name.Equals(AllianceController.OnReturnMembershipInfo))
		{
			List<AllianceMemberData> MemberData = (List<AllianceMemberData>)evt.GetData();
			OnGetMembershipInfo(MemberData);
		}
		return false;
	}

	/// <summary>
	/// Object.Destroy takes effect only at the end of the frame. Unparenting first removes the row
	/// from the grid's children, so the Reposition call just below does not lay out a gap.
	/// </summary>
	private void OnRemoveMember(string entryId)
	{
		for (int i = 0; i < _allianceMemberEntryList.Count; ++i)
		{
			AllianceMemberEntryHub memberEntry = _allianceMemberEntryList[i];
			if (memberEntry.GetEntryId() == entryId)
			{
				memberEntry.Teardown();
			    memberEntry.gameObject.transform.parent = null;
				Object.Destroy(memberEntry.gameObject);
				_allianceMemberEntryList.Remove(memberEntry);
				break;
			}
		}

		elementGrid.Reposition();
		scrollView.ResetPosition();

		if (_app.GetTrackingManager() != null && _app.GetAllianceController() != null)
		{
			var acp = _app.GetAllianceController().GetAllianceCacheProfile();
			// Tracking receives the member count after the removal. For example, removing one of
			// 12 members reports 11.
			_app.GetTrackingManager().TrackDeleteAllianceMember(acp, entryId, _allianceMemberEntryList.Count);
		}

		memberCount.text = _allianceMemberEntryList.Count.ToString() + "/" + _configManager.allianceMaximumMembers.ToString() + " " + _loc.T("tf_members");
	}
}
