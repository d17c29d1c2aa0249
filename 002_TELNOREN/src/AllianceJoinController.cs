/*
 * Wraps the alliance-joining server calls for one profile: searching alliances, fetching
 * recommendations, sending or cancelling a join request, and letting a member list, accept or
 * reject pending requests. Each public request method sends a profile transaction and hands the
 * reply to a callback. The callback either rebuilds a cached list and queues an ObjectEvent for
 * listeners, or shows a localized error popup. The search and recommended lists persist between
 * replies so OnMakeRequest can look up the chosen alliance in them. Setup must run before any
 * request, because it fetches the managers and creates both lists, and Teardown nulls them again.
 */
using System.Collections.Generic;
using Json;

public class AllianceJoinController
{
    /// UI controller for Alliance Join logic, UI, and requests.

    private Profile _profile = null;
    /// <summary>
    /// Rebuilt from scratch on each successful search reply and read by GetAllianceInfo and
    /// GetSearchList; null before Setup and after Teardown.
    /// </summary>
    private List<AllianceSearchData> _searchList = null;    //Data to search list parsed from server request
    /// <summary>
    /// Rebuilt on each successful recommendations reply; GetAllianceInfo falls back to it when an
    /// alliance id is not in the search list.
    /// </summary>
    private List<AllianceSearchData> _recommendedList = null;    //Data to recommended list parsed from server request

    private LocalizationManager _loc = null;
    private EventManager _eventMgr = null;
    private TrackingManager _trackingManager = null;
    private AllianceController _allianceController = null;

    /// <summary>
    /// Event names queued by the request-list, accept and reject callbacks; public so listeners can
    /// match against them.
    /// </summary>
    public static readonly string OnRequestListSuccessAction = "OnRequestListSuccess";
    public static readonly string OnAcceptRequestSuccessAction = "OnAcceptRequestSuccess";
    public static readonly string OnAcceptRequestFailureAction = "OnAcceptRequestFailure";
    public static readonly string OnRejectRequestSuccessAction = "OnRejectRequestSuccess";
    public static readonly string OnRejectRequestFailureAction = "OnRejectRequestFailure";

    // profile transactions
    private readonly string _controller = "AllianceJoinController";
    /// <summary>
    /// Action names sent with _controller as the target of each profile transaction.
    /// </summary>
    private readonly string GetRecommendationsAction = "GetRecommendations";
    private readonly string SearchAction = "Search";
    private readonly string MakeRequestAction = "MakeRequest";
    private readonly string CancelRequestAction = "CancelRequest";
    private readonly string GetRequestListAction = "GetRequestList";
    private readonly string AcceptRequestAction = "AcceptRequest";
    private readonly string RejectRequestAction = "RejectRequest";

    public AllianceJoinController()
    { }

    /// <summary>
    /// The lists created here are cleared and filled by the reply handlers without null checks, so
    /// this must precede any request.
    /// </summary>
    public void Setup(Profile profile, RalveRen app)
    {
        _eventMgr = app.GetEventManager();
        _loc = app.GetLocalizationManager();
        _trackingManager = app.GetTrackingManager();
        _allianceController = app.GetAllianceController();
        _profile = profile;
        _searchList = new List<AllianceSearchData>();
        _recommendedList = new List<AllianceSearchData>();
    }

    /// <summary>
    /// Both lists are cleared before being dropped, so a caller still holding the list returned by
    /// GetSearchList sees it empty.
    /// </summary>
    public void Teardown()
    {
        _allianceController = null;
        _trackingManager = null;
        _eventMgr = null;
        _loc = null;
        _profile = null;
        _allianceController = null;
        _searchList.Clear();
        _searchList = null;
        _recommendedList.Clear();
        _recommendedList = null;
    }

    /// <summary>
    /// Returns the live cached list, not a copy; its contents change on the next successful search
    /// reply or on ClearSearchData.
    /// </summary>
    public List<AllianceSearchData> GetSearchList()
    {
        return _searchList;
    }



    /// <summary>
    /// recommendations is the count sent to the server, and randomization is always sent as true.
    /// Without a profile nothing is sent and the no-profile popup is shown instead.
    /// </summary>
    public void GetRecommendations(int recommendations)
    {
        if (_profile != null)
        {
            // request prof transaction
            var jsonParams = new Json.Builder();
            jsonParams["recommendations"] = recommendations;
            jsonParams["randomization"] = true;
            _profile.SendProfileTransaction(_controller, GetRecommendationsAction, jsonParams, OnGetRecommendations);
        }
        // no profile so user cannot do anything
        else
        {
            //show error popup
            Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), _loc.T("tf_no_user_profile"), confirmButtonOnly: true);
        }
    }

    /// <summary>
    /// On success rebuilds _recommendedList and queues two events, the list first and then the
    /// pending join request. On failure the server's error string is used as a localization key for
    /// the popup.
    /// </summary>
    public void OnGetRecommendations(Json.Value data)
    {
        //if request to server was done successfully
        if (data["success"].AsBoolean == true)
        {
            // Stays null when the reply's "request" is empty, and the OnGetRequestData event then
            // carries null.
            AllianceSearchData pendingRequestData = null;
            //clear recommended list first
            _recommendedList.Clear();
            //loop through alliances and build return data to list
            data["recommendations"].ForeachArray((index, v) =>
            {
                AllianceSearchData item = new AllianceSearchData(v);
                _recommendedList.Add(item);

            });

            //check if user has a pending request
            if (!data["request"].IsEmpty)
            {
                // Only the first element of "request" is read; any further elements are ignored.
                pendingRequestData = new AllianceSearchData(data["request"][0]);
            }

            // The event carries the cached list itself, so listeners see it change when a later
            // reply clears and refills it.
            var eventObj = new ObjectEvent("OnGetRecommendations", _recommendedList);
            _eventMgr.QueueEvent(eventObj);

            // Queue event so join modal will updated pending request
            var requestEventObj = new ObjectEvent("OnGetRequestData", pendingRequestData);
            _eventMgr.QueueEvent(requestEventObj);
        }
        else // error with request to get server
        {
            // show error popup
            Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), _loc.T(data["error"].AsString), confirmButtonOnly: true);
        }
    }

    /// <summary>
    /// Sends the raw search text; the matches arrive in OnSearch.
    /// </summary>
    public void Search(string searchString)
    {
        if (_profile != null)
        {
            var jsonParams = new Json.Builder();
            jsonParams["searchString"] = searchString;
            _profile.SendProfileTransaction(_controller, SearchAction, jsonParams, OnSearch);
        }
        // no profile so user cannot do anything
        else
        {
            //show error popup
            Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), _loc.T("tf_no_user_profile"), confirmButtonOnly: true);
        }
    }

    /// <summary>
    /// The cached list is cleared only on success, so a failed search leaves the previous results
    /// in place.
    /// </summary>
    public void OnSearch(Json.Value data)
    {
        //if request to server was done successfully
        if (data["success"].AsBoolean == true)
        {
            //clear search list first
            _searchList.Clear();
            //loop through alliances and build search data to list
            data["result"].ForeachArray((i, v) =>
            {
                AllianceSearchData item = new AllianceSearchData(v);
                _searchList.Add(item);

            });
            var eventObj = new ObjectEvent("OnSearchCallback", _searchList);
            _eventMgr.QueueEvent(eventObj);
        }
        else // error with request to get server
        {
            // show error popup
            Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), _loc.T(data["error"].AsString), confirmButtonOnly: true);
        }
    }

    /// <summary>
    /// allianceId is captured in the callback so the reply can be matched to the alliance data
    /// already cached.
    /// </summary>
    public void MakeRequest(string allianceId)
    {
        if (_profile != null)
        {
            var jsonParams = new Json.Builder();
            jsonParams["allianceId"] = allianceId;
            _profile.SendProfileTransaction(_controller, MakeRequestAction, jsonParams, result => OnMakeRequest(result, allianceId));
        }
        else
        {
            //show error popup
            Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), _loc.T("tf_no_user_profile"), confirmButtonOnly: true);
        }
    }

    /// <summary>
    /// The event data comes from GetAllianceInfo and is null when the alliance is in neither cached
    /// list, for example after ClearSearchData emptied the search list.
    /// </summary>
    public void OnMakeRequest(Json.Value result, string allianceId)
    {
        if (result["success"].AsBoolean == true)
        {
            AllianceSearchData data = GetAllianceInfo(allianceId);
            var eventObj = new ObjectEvent("OnMakeRequest", data);
            _eventMgr.QueueEvent(eventObj);
        }
        else
        {
            Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), _loc.T(result["error"].AsString), confirmButtonOnly: true);
        }
    }

    /// Cancel user request to join target alliance
    public void CancelRequest(string allianceId)
    {
        if (_profile != null)
        {
            var jsonParams = new Json.Builder();
            jsonParams["allianceId"] = allianceId;
            _profile.SendProfileTransaction(_controller, CancelRequestAction, jsonParams, result => OnCancelRequest(result, allianceId));
        }
        else // no profile so user cannot do anything
        {
            //show error popup
            Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), _loc.T("tf_no_user_profile"), confirmButtonOnly: true);
        }
    }
    /// <summary>
    /// On success queues an event with null data and sets the just-rejected flag on the alliance
    /// controller.
    /// </summary>
    public void OnCancelRequest(Json.Value result, string allianceId)
    {
        if (result["success"].AsBoolean == true)
        {
            var eventObj = new ObjectEvent("OnCancelRequest", null);
            _eventMgr.QueueEvent(eventObj);
            _allianceController.SetJustRejectedbyAllianceFlag();
        }
        else
        {
            //show error popup
            Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), _loc.T(result["error"].AsString), confirmButtonOnly: true);
        }
    }

    /// <summary>
    /// The callback reads the reply's "result" array directly, building one AllianceUserData per
    /// element and queuing the whole list under OnRequestListSuccessAction.
    /// </summary>
    public void GetRequestList(string allianceId)
    {
        if(_profile != null)
        {
            System.Action<Json.Value> successCallback = v => {

                List<AllianceUserData> userDataArray = new List<AllianceUserData>();
                v["result"].ForeachArray((i, e) =>
                {
                    AllianceUserData aud = new AllianceUserData(e);
                    userDataArray.Add(aud);
                });
                _eventMgr.QueueEvent(new ObjectEvent(OnRequestListSuccessAction, userDataArray));
            };

            Json.Builder jsonParam = new Json.Builder();
            jsonParam["allianceId"] = allianceId;

            _profile.SendProfileTransaction(_controller, GetRequestListAction, jsonParam, successCallback);
        }
        else // no profile so user cannot do anything
        {
            //show error popup
            Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), _loc.T("tf_no_user_profile"), confirmButtonOnly: true);
        }
    }

    /// <summary>
    /// Success and failure are both reported through events rather than popups, and the failure
    /// event carries the already localized error text. currentMemberCount is used only for
    /// tracking.
    /// </summary>
    public void AcceptRequest(string userId, string allianceId, int currentMemberCount)
    {
        if(_profile != null)
        {
            System.Action<Json.Value> successCallback = v => {
                bool success  = v["success"].AsBoolean;
                if (success)
                {

                    _eventMgr.QueueEvent(new ObjectEvent(OnAcceptRequestSuccessAction, userId));

                    // Tracking is skipped when either manager is missing; the success event has
                    // already been queued by this point.
                    if (_trackingManager != null && _allianceController != null)
                    {
                        var cacheProfile = _allianceController.GetAllianceCacheProfile();
                        // The tracked count assumes the accepted user has joined: 9 current
                        // members are tracked as 10.
                        _trackingManager.TrackAddAllianceMember(cacheProfile, userId, currentMemberCount + 1);
                    }
                }
                else
                {
                    string error = _loc.T(v["error"].AsString);
                    _eventMgr.QueueEvent(new ObjectEvent(OnAcceptRequestFailureAction, error));
                }
            };

            Json.Builder jsonParams = new Json.Builder();
            jsonParams["allianceId"] = allianceId;
            jsonParams["userId"] = userId;
            _profile.SendProfileTransaction(_controller, AcceptRequestAction, jsonParams, successCallback);
        }
        else // no profile so user cannot do anything
        {
            //show error popup
            Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), _loc.T("tf_no_user_profile"), confirmButtonOnly: true);
        }
    }

    /// <summary>
    /// Same flow as AcceptRequest without the tracking step; the success event carries the rejected
    /// userId.
    /// </summary>
    public void RejectRequest(string userId, string allianceId)
    {
        if(_profile != null)
        {

            System.Action<Json.Value> successCallback = v => {
                bool success = v["success"].AsBoolean;
                if (success)
                {
                    _eventMgr.QueueEvent(new ObjectEvent(OnRejectRequestSuccessAction, userId));
                }
                else
                {
                    string error = _loc.T(v["error"].AsString);
                    _eventMgr.QueueEvent(new ObjectEvent(OnRejectRequestFailureAction, error));
                }
            };

            Json.Builder jsonParams = new Json.Builder();
            jsonParams["allianceId"] = allianceId;
            jsonParams["userId"] = userId;
            _profile.SendProfileTransaction(_controller, RejectRequestAction, jsonParams, successCallback);
        }
        else // no profile so user cannot do anything
        {
            //show error popup
            Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), _loc.T("tf_no_user_profile"), confirmButtonOnly: true);
        }
    }

    /// <summary>
    /// Searches the search list first and then the recommended list, returning the first entry
    /// whose allianceInfo.id matches, or null when neither list has it.
    /// </summary>
    private AllianceSearchData GetAllianceInfo(string allianceId)
    {
        AllianceSearchData data = null;
        //use predicate to loop through current searchList to
        //assign alliance data to selection
        data = _searchList.Find(x => x.allianceInfo.id == allianceId);

        if (data == null)
        {
            //check current recommended list
            data = _recommendedList.Find(x => x.allianceInfo.id == allianceId);
        }
        return data;
    }

    /// <summary>
    /// The null check covers calls after Teardown, which sets the list to null.
    /// </summary>
    public void ClearSearchData()
    {
        if(_searchList != null)
        {
            _searchList.Clear();
        }
    }
}
