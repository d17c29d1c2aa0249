/*
 * Shows alliance search results, recommended alliances and the player's pending join request
 * together in one NGUI grid, and updates them from events. Setup builds entries from the
 * controller's stored search list, asks the controller for recommendations and subscribes to
 * events. HandleEvent sends each controller reply to a callback that rebuilds an entry list. Every
 * rebuild ends in RefreshListEntries, which takes all labels and entries off the grid and puts
 * them back in a fixed order. _requestAllianceId is handed to every entry through Setup and
 * Refresh, and Teardown detaches the same events Setup added.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AllianceJoinHub : BaseAllianceHUB.AllianceViewElement, IEventListener
{
	/// <summary>
	/// Event names this listener subscribes to; HandleEvent matches them by string equality, so
	/// each must equal the name the event is raised under.
	/// </summary>
	public const string kOnSearchCallback = "OnSearchCallback";
	public const string kOnGetRecommendations = "OnGetRecommendations";
	public const string kOnGetRequestData = "OnGetRequestData";
	public const string kOnMakeRequest = "OnMakeRequest";
	public const string kOnCancelRequest = "OnCancelRequest";

	/// <summary>
	/// Joined with "AllianceJoinEntryUI" in Setup to load the entry prefab from Resources.
	/// </summary>
	private static string prefabsUIPath = "Prefabs/UI/";

	public UIScrollView scrollView;
	public UIGrid elementGrid;
	public UILabel resultsLabel;
	public UILabel suggestedLabel;
	public UILabel pendingLabel;
	public UILabel searchLabel;
	public UIInput searchInput;
	public InspectTooltipHub Inspect;

	/// <summary>
	/// Kept alive and moved between the grid and this object; it joins the grid only when a search
	/// has returned no entries.
	/// </summary>
	[SerializeField]
	private UILabel noResultsLabel;

	private List<AllianceJoinEntryHub> _recommendedEntryList;
	private AllianceJoinEntryHub _requestEntry;
	private List<AllianceJoinEntryHub> _searchEntryList;
	/// <summary>
	/// False until OnSearchCallback runs, which keeps the no-results label hidden before the first
	/// search.
	/// </summary>
	private bool _hasSearched;

	/// <summary>
	/// Entry prefab loaded once in Setup and cloned for every search, recommended and request
	/// entry.
	/// </summary>
	private GameObject _entryObject;

	private LocalizationManager _loc;
	private EventManager _eventMgr;
	private AllianceJoinController _allianceJoinController;
	private AllianceConfigManager _allianceConfigManager;
	/// <summary>
	/// Id of the alliance with a pending request: null before any request, string.Empty after
	/// TeardownRequestEntry; every entry receives it in Setup and Refresh.
	/// </summary>
	private string _requestAllianceId;

	/// <summary>
	/// Events carrying an alliance id string, which HandleEvent casts and hands to MakeRequest or
	/// CancelRequest.
	/// </summary>
	public static string RequestJoin = "RequestJoin";
	public static string RequestCancel = "RequestCancel";

    /// <summary>
    /// Both lists must exist before PopuplateSearchEntries and the later callbacks, which add to
    /// them without null checks.
    /// </summary>
    public override void Setup(Json.Value userData, RalveRen app)
    {

		_hasSearched = false;
		_recommendedEntryList = new List<AllianceJoinEntryHub>();
		_requestEntry = null;
		_searchEntryList = new List<AllianceJoinEntryHub>();
		_loc = app.GetLocalizationManager();
		_eventMgr = app.GetEventManager();
		_allianceJoinController = app.GetAllianceJoinController();
		_allianceConfigManager = app.GetAllianceConfigManager();

		_entryObject = Resources.Load<GameObject>(prefabsUIPath + "AllianceJoinEntryUI");
		searchInput.defaultText = _loc.T(searchLabel.text);
		PopuplateSearchEntries(_allianceJoinController.GetSearchList());
		// Recommendations are not built here; OnRecommendationsCallback adds them when HandleEvent
		// receives kOnGetRecommendations.
		_allianceJoinController.GetRecommendations(_allianceConfigManager.allianceJoinRecommendations);

		_eventMgr.AddListener(this, RequestJoin);
		_eventMgr.AddListener(this, RequestCancel);
		_eventMgr.AddListener(this, kOnSearchCallback);
		_eventMgr.AddListener(this, kOnGetRecommendations);
		_eventMgr.AddListener(this, kOnGetRequestData);
		_eventMgr.AddListener(this, kOnMakeRequest);
		_eventMgr.AddListener(this, kOnCancelRequest);
	}
	
	/// <summary>
	/// Listeners are detached in reverse order of Setup, and only while _eventMgr is still set.
	/// </summary>
	public override void Teardown() {
		// Events
		if (_eventMgr != null)
		{
			_eventMgr.DetachListener(this, kOnCancelRequest);
			_eventMgr.DetachListener(this, kOnMakeRequest);
			_eventMgr.DetachListener(this, kOnGetRequestData);
			_eventMgr.DetachListener(this, kOnGetRecommendations);
			_eventMgr.DetachListener(this, kOnSearchCallback);
			_eventMgr.DetachListener(this, RequestCancel);
			_eventMgr.DetachListener(this, RequestJoin);
		}

		// Teardown Search Result List.
		CleanupSearchResults();
		
		// Teardown Recomended Result List.
		CleanupRecommendedResults();

		//List clean up 
		_recommendedEntryList = null;
		_searchEntryList = null;

		// Lookups
		_loc = null;
		_eventMgr = null;
		_allianceJoinController = null;
		_allianceConfigManager = null;

		// Request Cleanup
		if(_requestEntry != null) {
			_requestEntry.Teardown();
			elementGrid.RemoveChild(_requestEntry.transform);
			Destroy(_requestEntry.gameObject);
			_requestEntry = null;
		}
	}
	
	/// <summary>
	/// Adds entries to _recommendedEntryList and keeps the earlier ones, then refreshes the grid.
	/// </summary>
	private void OnRecommendationsCallback(List<AllianceSearchData> recommendationList) {
		for(int i = 0; i < recommendationList.Count; i++) {
			AllianceSearchData allianceDataElement = recommendationList[i];
			AllianceJoinEntryHub joinEntry = FrameworkUIHelpers.InstantiateUIPrefab<AllianceJoinEntryHub>(_entryObject, elementGrid, false);
			var depth = FrameworkUIHelpers.GetWidgetDepth(elementGrid.gameObject.transform);
			// Moves the entry's widgets into the range just above the grid: a grid depth of 5
			// gives 6 to 1005.
			UILayer.OffsetDepth(joinEntry.gameObject, depth + 1, depth + 1000);
			_recommendedEntryList.Add(joinEntry);
			joinEntry.Setup(allianceDataElement, _requestAllianceId, this.Inspect, _allianceConfigManager, _loc);
			// Position is zeroed only as a start; elementGrid.Reposition in RefreshListEntries
			// does the layout.
			joinEntry.transform.localPosition = Vector3.zero;
			joinEntry.transform.localScale = Vector3.one;
		}
		RefreshListEntries();
	}

	private void OnRequestEntryCallback(AllianceSearchData requestEntry) {
		SetupRequestEntry(requestEntry);
	}

	public void OnSearch() {
		// Rejects the placeholder text or anything under three characters: "ab" opens the popup
		// and "abc" searches. The text is read from searchLabel, not from searchInput.
		if(searchLabel.text.Equals(searchInput.defaultText) || searchLabel.text.Length < 3) {
			Helpers.QueueBasicPopup(
				_loc.T("tf_invalid_search_entry_title"),
				_loc.T("tf_invalid_search_entry_description"),
				null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
		} else {
			string searchTerm =  searchLabel.text;
			// Old results go and the view resets at once; new ones appear only when
			// kOnSearchCallback is handled. _hasSearched does not change here.
			CleanupSearchResults();
			elementGrid.Reposition();
			scrollView.ResetPosition();
			_allianceJoinController.Search(searchTerm);
		}
	}

	private void CleanupSearchResults() {
		for(int i = 0; i < _searchEntryList.Count; i++) {
			AllianceJoinEntryHub joinEntry = _searchEntryList[i];
			joinEntry.Teardown();
			// Unity's Destroy takes effect at frame end, so the entry is first moved off the grid
			// to keep it out of a Reposition in the same frame.
			joinEntry.transform.SetParent(this.transform);
			Destroy(joinEntry.gameObject);
		}
		_searchEntryList.Clear();
	}

	private void CleanupRecommendedResults() {
		for(int i = 0; i < _recommendedEntryList.Count; i++) {
			AllianceJoinEntryHub joinEntry = _recommendedEntryList[i];

			joinEntry.Teardown();
			joinEntry.transform.SetParent(this.transform);
			Destroy(joinEntry.gameObject);
		}
		_recommendedEntryList.Clear();
	}

	/// <summary>
	/// Places the results label when there are search entries, otherwise the no-results label once
	/// a search has happened.
	/// </summary>
	private void UpdateSearchResultLabel() {
		// No Results label is persisted, only listed as a result if empty.
		noResultsLabel.transform.SetParent(null);

		if(_searchEntryList.Count > 0) {
			resultsLabel.gameObject.SetActive(true);
			resultsLabel.transform.SetParent(elementGrid.transform);
			// Lets NGUI widgets find their panel again after the reparent.
			NGUITools.MarkParentAsChanged(resultsLabel.gameObject);

			noResultsLabel.gameObject.SetActive(false);
			noResultsLabel.transform.SetParent(this.transform);
			NGUITools.MarkParentAsChanged(noResultsLabel.gameObject);

		} else {
			resultsLabel.gameObject.SetActive(false);
			resultsLabel.transform.SetParent(this.transform);
			NGUITools.MarkParentAsChanged(resultsLabel.gameObject);

			if(_hasSearched) {
				noResultsLabel.gameObject.SetActive(true);
				noResultsLabel.transform.SetParent(elementGrid.transform);
				NGUITools.MarkParentAsChanged(noResultsLabel.gameObject);
			}
		}
	}

	private void UpdateRecommendedLabel() {
		if(_recommendedEntryList.Count > 0) {
			suggestedLabel.gameObject.SetActive(true);
			suggestedLabel.transform.SetParent(elementGrid.transform);
			NGUITools.MarkParentAsChanged(suggestedLabel.gameObject);
		}
		else
		{
			suggestedLabel.gameObject.SetActive(false);
			suggestedLabel.transform.SetParent(this.transform);
			NGUITools.MarkParentAsChanged(suggestedLabel.gameObject);
		}
	}

	/// <summary>
	/// Adds to _searchEntryList without clearing; OnSearchCallback clears it first, and in Setup
	/// the list is new.
	/// </summary>
	private void PopuplateSearchEntries(List<AllianceSearchData> searchList) {
		for(int i = 0; i < searchList.Count; i++) {
			AllianceSearchData allianceDataElement = searchList[i];
			AllianceJoinEntryHub joinEntry = FrameworkUIHelpers.InstantiateUIPrefab<AllianceJoinEntryHub>(_entryObject, elementGrid, false);
			var depth = FrameworkUIHelpers.GetWidgetDepth(elementGrid.gameObject.transform);
			UILayer.OffsetDepth(joinEntry.gameObject, depth + 1, depth + 1000);
			_searchEntryList.Add(joinEntry);
			joinEntry.Setup(allianceDataElement, _requestAllianceId, this.Inspect, _allianceConfigManager, _loc);
			joinEntry.transform.localPosition = Vector3.zero;
			joinEntry.transform.localScale = Vector3.one;
		}
	}

	private void OnSearchCallback(List<AllianceSearchData> searchList) {
		_hasSearched = true;
		CleanupSearchResults();
		PopuplateSearchEntries(searchList);
		RefreshListEntries();
	}


    /// <summary>
    /// Returns false for every event. kOnGetRequestData and kOnMakeRequest both go to
    /// OnMakeRequestCallback, which replaces any existing request entry. The id casts throw if the
    /// data is not a string, while the as casts give null.
    /// </summary>
    public virtual bool HandleEvent(IEvent evt)
    {
		string eventName = evt.GetName();

		if(eventName.Equals(RequestJoin)) {
			string allianceId = (string) evt.GetData();
			_allianceJoinController.MakeRequest(allianceId);
		} else if(eventName.Equals(RequestCancel)) {
			string allianceId = (string) evt.GetData();
			_allianceJoinController.CancelRequest(allianceId);
		} else if(eventName.Equals(kOnSearchCallback)) {
			List<AllianceSearchData> searchList = evt.GetData() as List<AllianceSearchData>;
			OnSearchCallback(searchList);
		} else if(eventName.Equals(kOnGetRecommendations)){
			List<AllianceSearchData> recommendationList = evt.GetData() as List<AllianceSearchData>;
			OnRecommendationsCallback(recommendationList);
		} else if(eventName.Equals(kOnMakeRequest)) {
			AllianceSearchData allianceData = evt.GetData() as AllianceSearchData;
			OnMakeRequestCallback(allianceData);
		} else if(eventName.Equals(kOnCancelRequest)) {
			OnCancelRequestCallback();
		} else if(eventName.Equals(kOnGetRequestData)) {
			AllianceSearchData requestEntry = evt.GetData() as AllianceSearchData;
			OnMakeRequestCallback(requestEntry);
		}

		return false;
	}

	/// <summary>
	/// Null data creates nothing and skips the refresh. The entry is given its own alliance id as
	/// the request id.
	/// </summary>
	private void SetupRequestEntry(AllianceSearchData requestData) {
		if(requestData != null) {
			_requestEntry = FrameworkUIHelpers.InstantiateUIPrefab<AllianceJoinEntryHub>(_entryObject, elementGrid, false);
			_requestEntry.Setup(requestData, requestData.allianceInfo.id, this.Inspect, _allianceConfigManager, _loc);
			var depth = FrameworkUIHelpers.GetWidgetDepth(elementGrid.gameObject.transform);
			UILayer.OffsetDepth(_requestEntry.gameObject, depth + 1, depth + 1000);
			_requestEntry.transform.localPosition = Vector3.zero;
			_requestEntry.transform.localScale = Vector3.one;
			_requestAllianceId = requestData.allianceInfo.id;
			RefreshListEntries();
		}
	}

	/// <summary>
	/// The pending label is always detached and hidden, even when there is no request entry.
	/// </summary>
	private void TeardownRequestEntry() {
		if(_requestEntry != null) {
			_requestEntry.Teardown();
			_requestEntry.transform.SetParent(this.transform);
			Destroy(_requestEntry.gameObject);
			_requestEntry = null;
			_requestAllianceId = string.Empty;
		}
		pendingLabel.gameObject.transform.SetParent(this.transform);
		NGUITools.MarkParentAsChanged(pendingLabel.gameObject);
		pendingLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Moves every label and entry under this object; labels are hidden, entries stay active.
	/// </summary>
	public void ClearParenting() {

		suggestedLabel.gameObject.SetActive(false);
		suggestedLabel.transform.SetParent(this.transform);
		NGUITools.MarkParentAsChanged(suggestedLabel.gameObject);

		noResultsLabel.gameObject.SetActive(false);
		noResultsLabel.transform.SetParent(this.transform);
		NGUITools.MarkParentAsChanged(noResultsLabel.gameObject);

		resultsLabel.gameObject.SetActive(false);
		resultsLabel.transform.SetParent(this.transform);
		NGUITools.MarkParentAsChanged(resultsLabel.gameObject);

		pendingLabel.gameObject.SetActive(false);
		pendingLabel.transform.SetParent(this.transform);
		NGUITools.MarkParentAsChanged(pendingLabel.gameObject);

		if(_requestEntry != null) {
			_requestEntry.transform.SetParent(this.transform);
		}

		for(int i = 0; i < _searchEntryList.Count; i++) {
			AllianceJoinEntryHub joinEntry = _searchEntryList[i];
			joinEntry.transform.SetParent(this.transform);
		}

		for(int i = 0; i < _recommendedEntryList.Count; i++) {
			AllianceJoinEntryHub joinEntry = _recommendedEntryList[i];
			joinEntry.gameObject.transform.SetParent(this.transform);
		}
	}

	/// <summary>
	/// SetParent appends each child last, so the call order sets the grid order: pending label and
	/// request entry, then results or no-results label and search entries, then suggested label and
	/// recommended entries.
	/// </summary>
	public void RefreshListEntries() {
		ClearParenting();

		if (_requestEntry != null)
		{
			pendingLabel.gameObject.SetActive(true);
			pendingLabel.transform.SetParent(elementGrid.transform);
			NGUITools.MarkParentAsChanged(pendingLabel.gameObject);

			_requestEntry.transform.SetParent(elementGrid.transform);
		}

		UpdateSearchResultLabel();
		// Reparent Buttons to elementgrid
		for(int i = 0; i < _searchEntryList.Count; i++) {
			AllianceJoinEntryHub joinEntry = _searchEntryList[i];
			// Each entry is refreshed against the current request id before it rejoins the grid.
			joinEntry.Refresh(_requestAllianceId);
			joinEntry.transform.SetParent(elementGrid.transform);
		}

		UpdateRecommendedLabel();
		for(int i = 0; i < _recommendedEntryList.Count; i++) {
			AllianceJoinEntryHub joinEntry = _recommendedEntryList[i];
			joinEntry.Refresh(_requestAllianceId);
			joinEntry.gameObject.transform.SetParent(elementGrid.gameObject.transform);
		}

		elementGrid.Reposition();
		scrollView.ResetPosition();
	}

	/// <summary>
	/// Null data leaves only the teardown done. A non-null request refreshes twice, once in
	/// SetupRequestEntry and once here.
	/// </summary>
	private void OnMakeRequestCallback(AllianceSearchData allianceData) {
		TeardownRequestEntry();
		SetupRequestEntry(allianceData);
		RefreshListEntries();
	}

	private void OnCancelRequestCallback() {
		TeardownRequestEntry();
		RefreshListEntries();
	}

	/// <summary>
	/// Shows the localized info popup on the confirmation layer.
	/// </summary>
	public void InfoButton() {
		Helpers.QueueBasicPopup(
			_loc.T("tf_alliance_join_info_title"),
			_loc.T("tf_alliance_join_info_desc"),
			null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
	}
}
