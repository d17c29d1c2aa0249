/*
 * Sends alliance and alliance-member requests to a server through the shared profile and turns the
 * JSON replies into game events or popups. Each public request method first checks that Setup has
 * supplied a profile, builds a JSON body and calls SendProfileTransaction with a controller name,
 * an action name and success and failure callbacks. Results reach the rest of the game
 * asynchronously, mostly as ObjectEvent instances queued on the event manager under the public
 * static names below. User alliance data is also written into an AllianceCacheProfile that this
 * class creates in Setup and releases in Teardown.
 */
using System.Collections.Generic;

using UnityEngine;


public class AllianceController 
{

	/// <summary>
	/// Set by Setup and cleared by Teardown; every request method checks it for null before sending
	/// anything.
	/// </summary>
	private Profile					_profile;
	/// <summary>
	/// Created fresh on each Setup call; GetUserData and CreateAlliance write user data into it,
	/// and DeleteAlliance reads the current user id from it.
	/// </summary>
	private AllianceCacheProfile	_allianceCacheProfile;
	/// <summary>
	/// Receives the result events; most replies are queued with QueueEvent, but CreateAlliance uses
	/// TriggerEvent.
	/// </summary>
	private EventManager				_eventManager;

	/// <summary>
	/// Supplies localized popup text; the null-profile branches also call it, so Setup must have
	/// run before any request method is used.
	/// </summary>
	private LocalizationManager _localizationManager;

	/// <summary>
	/// Server controller names passed as the first argument of SendProfileTransaction; member
	/// operations go to the first and alliance-wide operations to the second.
	/// </summary>
	private readonly string _memberController = "AllianceMemberController";
	private readonly string _allianceController = "AllianceInfoController";

	// Member Actions
	private readonly string PromoteMemberAction		= "PromoteMember";
	/// <summary>
	/// Action names sent with each transaction; each one has to match an action the server
	/// controller accepts.
	/// </summary>
	private readonly string DemoteMemberAction		= "DemoteMember";
	private readonly string RemoveMemberAction		= "RemoveMember";
	private readonly string LeaveAllianceAction		= "LeaveAlliance";
	private readonly string TransferLeadershipAction 	= "TransferLeadership";
	private readonly string GetMembershipInfoAction 	= "GetMemberList";
	private readonly string GetUserDataAction 			= "GetUserData";

	// Alliance Actions
	private readonly string GetAllianceInfoByUserIDAction 	= "GetAllianceInfoByUser";
	private readonly string GetAllianceInfoByIDAction 		= "GetAllianceInfoByID";
	private readonly string CheckAllianceNameAction			= "CheckAllianceName";
	private readonly string CreateAllianceAction				= "CreateAlliance";
	private readonly string DeleteAllianceAction				= "DeleteAlliance";
	private readonly string UpdateAllianceInfoAction			= "UpdateAllianceInfo";
	private readonly string GetAllianceHubInfoAction 			= "GetAllianceHubInfo";

	// Just joined alliance flag Actions
	private readonly string SetJustJoinedAllianceSeenFlagAction = "SetJustJoinedAllianceSeenFlag";
	private readonly string SetJustRejectedAllianceSeenFlagAction = "SetJustRejectedAllianceSeenFlag";



	/// <summary>
	/// Public event names that listeners subscribe to; each is the name of an ObjectEvent that a
	/// method below queues or triggers with its result.
	/// </summary>
	public static readonly string OnAllianceInfoSuccessAction = "OnAllianceInfoSuccess";
	public static readonly string OnAllianceInfoFailureAction = "OnAllianceInfoFailure";

	public static readonly string AllianceCreatedEventName = "AllianceCreated";
	public static readonly string AllianceCreateFailEventName = "AllianceCreateFail";
	public static readonly string OnReturnMembershipInfo = "OnReturnMembershipInfo";
	public static readonly string OnRemoveMember = "OnRemoveMember";
	public static readonly string OnGetUserAllianceInfo = "OnGetAllianceUserInfo";
	public static readonly string OnLeaveAlliance = "OnLeaveAlliance";
	public static readonly string OnTransferMembership = "OnTransferMembership";
	public static readonly string OnPromoteMember = "OnPromoteMember";
	public static readonly string OnDemoteMember = "OnDemoteMember";


	public static readonly string OnAllianceDescriptionChanged = "OnAllianceDescriptionChanged";
	public static readonly string OnAllianceNoticeChanged = "OnAllianceNoticeChanged";
	public static readonly string OnGetAllianceHubInfo = "OnGetAllianceHubInfo";
	public static readonly string OnAlliancePrivacyUpdated = "OnAlliancePrivacyUpdated";
	public static readonly string OnAllianceEmblemUpdated = "OnAllianceEmblemUpdated";

	/// <summary>
	/// Requests the member list of an alliance and queues OnReturnMembershipInfo carrying a List of
	/// AllianceMemberData, or shows a popup when the profile is missing or the request fails.
	/// </summary>
	public void GetMembershipInfo(string allianceId)
	{
		// Without a profile no transaction is sent; the player only sees a popup and no event is
		// queued.
		if( _profile == null )
		{
			Helpers.QueueBasicPopup( _localizationManager.T("tf_request_failed"), 
			                         _localizationManager.T("tf_no_user_profile"),
			                         null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}

		var builder = new Json.Builder();

		builder["allianceId"] = allianceId;

		_profile.SendProfileTransaction(
		                                _memberController,
		                                GetMembershipInfoAction,
		                                builder,
		                                success =>
		{				
			// Parse Success

			if (success["success"].AsBoolean)		
			{
				// The list is built in full before the event is queued, so listeners receive every
				// member in one event.
				var recievedMemberData = new List<AllianceMemberData> ();
				
				// Each element of the result array becomes one AllianceMemberData; an empty array
				// produces an empty list, and the event is still queued.
				success["result"].ForeachArray((i, v) => {
					
					var memberdata = new AllianceMemberData (v);
					recievedMemberData.Add (memberdata);
				});			
				
				var memberinfoEvent = new ObjectEvent (OnReturnMembershipInfo, recievedMemberData);
				
				_eventManager.QueueEvent (memberinfoEvent);
			}

			else
			{
				// A reply with success false shows the server's error text as-is, without
				// translation.
				Helpers.QueueBasicPopup( _localizationManager.T("tf_request_failed"), 
				                         success["error"].AsString,
				                        null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			}

		}, failure =>
		                                {				
			// Parse failure

			Helpers.QueueBasicPopup( _localizationManager.T("tf_request_failed"), 
			                         failure["error"].AsString,
			                         null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			
		}, true);
	}

	/// <summary>
	/// Fetches a user's alliance data and always hands the raw reply to the callback, both on
	/// success and on failure, so callers read the success and error fields themselves.
	/// </summary>
	public void GetUserData( string userId, System.Action<Json.Value> callback )
	{
		// Without a profile the callback still runs, with a locally built reply whose success is
		// false, so callers can handle this case the same way as a server failure.
		if( _profile == null )
		{
			// Success = false
			var retbuilder = new Json.Builder();
			retbuilder["success"] = false;
			retbuilder["error"]	  = _localizationManager.T("tf_no_user_profile");

			callback(retbuilder);
			return;
		}

		var builder = new Json.Builder();

		builder["userId"] = userId;
		
		_profile.SendProfileTransaction(
			_memberController,
			GetUserDataAction,
			builder,
			resp =>
			{
				// The cache is updated only when the reply reports success; the callback runs
				// whether or not that happened.
				if( resp["success"].AsBoolean )
				{
					if( this != null )
					{
						// Built from the result field of the reply and stored in the cache before
						// the callback runs, so the callback can already read the new data from
						// the cache.
						var alliancedata = new AllianceUserData(resp["result"]);

						_allianceCacheProfile.UpdateData(alliancedata);
					}
				}
				
				callback(resp);
			}, 
			failure =>
			{	
				// Failures are passed on unchanged; this method shows no popup for them.
				callback(failure);
			}, true );
	}

	/// <summary>
	/// Looks up the alliance of a given user and queues OnGetAllianceInfo with an AllianceInfoData
	/// when the reply contains one.
	/// </summary>
	public void GetUserAllianceInfo( string userId )
	{
		if( _profile == null )
		{
			Helpers.QueueBasicPopup( _localizationManager.T("tf_request_failed"), 
				_localizationManager.T("tf_no_user_profile"),
				null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}

		var builder = new Json.Builder();

		builder["userId"] = userId;
		
		_profile.SendProfileTransaction(
			_allianceController,
			GetAllianceInfoByUserIDAction,
			builder,
			success =>
			{				
				// Parse Success

				if( success["success"].AsBoolean )
				{
					// A successful reply with an empty allianceInfo field, for example when the
					// user is in no alliance, queues no event at all.
					if( !success["allianceInfo"].IsEmpty )
					{
						var allianceinfo = new AllianceInfoData(success["allianceInfo"]);

						_eventManager.QueueEvent(new ObjectEvent(OnGetUserAllianceInfo, allianceinfo));
					}
				}
				else
				{
					// A success-false reply shows the same localized no-profile text as the
					// missing-profile check, not the server's error.
					Helpers.QueueBasicPopup( _localizationManager.T("tf_request_failed"), 
						_localizationManager.T("tf_no_user_profile"),
						null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
				}
				
			}, failure =>
			{		
				// Get Alliance data failed
				var errorMessage = failure["error"].AsString;

				Helpers.QueueBasicPopup( _localizationManager.T("tf_request_failed"), 
				                         errorMessage,
				                         null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);

			}, true);
	}

	/// <summary>
	/// Loads an alliance by id and queues OnAllianceInfoSuccess with an AllianceInfoData, or shows
	/// a popup with the server error.
	/// </summary>
	public void GetAllianceInfo( string allianceId )
	{
		if( _profile == null )
		{
			Helpers.QueueBasicPopup( _localizationManager.T("tf_request_failed"), 
			                         _localizationManager.T("tf_no_user_profile"),
			                         null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}

		// The whole reply is parsed as AllianceInfoData; unlike most other handlers here, its
		// success field is not checked.
		System.Action<Json.Value> successCB = value =>
		{	
			var data = new AllianceInfoData(value);
			
			_eventManager.QueueEvent(new ObjectEvent(OnAllianceInfoSuccessAction, data));
		};
		
		// No OnAllianceInfoFailure event is queued here; failures only show a popup.
		System.Action<Json.Value> failureCB = value =>
		{	 
			var errorMessage = value["error"].AsString;
			
			Helpers.QueueBasicPopup( _localizationManager.T("tf_request_failed"),
			                         errorMessage,
			                         null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
		};


		var builder = new Json.Builder ();
		builder["allianceId"] = allianceId;
		
		_profile.SendProfileTransaction(
			_allianceController,
			GetAllianceInfoByIDAction, 
			builder,
			successCB, failureCB, true);
	}

	/// <summary>
	/// Asks the server to remove the current user from the alliance and queues OnLeaveAlliance with
	/// a null payload.
	/// </summary>
	public void LeaveAlliance( string allianceId )
	{
		if( _profile == null )
		{
			Helpers.QueueBasicPopup( _localizationManager.T("tf_request_failed"),
			                         _localizationManager.T("tf_no_user_profile"),
			                         null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}

		var builder = new Json.Builder();

		builder["allianceId"] = allianceId;

		// Both callbacks queue the same OnLeaveAlliance event, so listeners react the same way
		// whether the server accepted the request or not.
		_profile.SendProfileTransaction(
			_memberController,
			LeaveAllianceAction,
			builder,
			success =>
		{		
			// leave alliance

			_eventManager.QueueEvent(new ObjectEvent(OnLeaveAlliance, null));
		}, failure =>
		{		
			// leave alliance
				
			_eventManager.QueueEvent(new ObjectEvent(OnLeaveAlliance, null));
		
		}, true);
	}
	
	/// <summary>
	/// Hands leadership to another member; on success queues OnTransferMembership with the member
	/// id so listeners know who the new leader is.
	/// </summary>
	public void TransferLeadership( string allianceId, string memberId )
	{
		if( _profile == null )
		{
			Helpers.QueueBasicPopup( _localizationManager.T("tf_request_failed"), 
			                         _localizationManager.T("tf_no_user_profile"),
			                         null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}

		var builder = new Json.Builder();

		builder["allianceId"] = allianceId;
		builder["memberId"] = memberId;
		
		// The success callback does not check the success field of the reply; the event is queued
		// for any reply that reaches it.
		_profile.SendProfileTransaction(
			_memberController,
			TransferLeadershipAction,
			builder,
			success =>
		{
			// Parse Success 
				
			_eventManager.QueueEvent(new ObjectEvent(OnTransferMembership, memberId));
		}, failure =>
		{
			// Parse failure
			var errorMessage = failure["error"].AsString;
			
			// Only transport-level failures reach this popup; the server error text is shown
			// untranslated.
			Helpers.QueueBasicPopup(  _localizationManager.T ("tf_request_failed"), 
			                          errorMessage,
			                          null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			
		}, true);
	}
	
	/// <summary>
	/// Promotes a member and queues OnPromoteMember with the member id; like TransferLeadership, it
	/// does not check the success field of the reply.
	/// </summary>
	public void PromoteMember( string allianceId, string memberId )
	{
		if( _profile == null )
		{
			Helpers.QueueBasicPopup( _localizationManager.T ("tf_request_failed"), 
			                         _localizationManager.T ("tf_no_user_profile"),
			                         null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}

		var builder = new Json.Builder();

		builder["allianceId"] = allianceId;
		builder["memberId"] = memberId;

		_profile.SendProfileTransaction(
			_memberController,
			PromoteMemberAction,
			builder,
			success =>
		{
			// Parse Success 
				
			_eventManager.QueueEvent(new ObjectEvent(OnPromoteMember, memberId));
		}, failure =>
		{
			// Parse failure
			var errorMessage = failure["error"].AsString;
			
			Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"), 
			                           errorMessage,
			                           null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			
		}, true);
	}

	/// <summary>
	/// Demotes a member and queues OnDemoteMember with the member id, following the same request
	/// and reply handling as PromoteMember.
	/// </summary>
	public void DemoteMember( string allianceId, string memberId )
	{
		if( _profile == null )
		{
			Helpers.QueueBasicPopup( _localizationManager.T ("tf_request_failed"), 
			                         _localizationManager.T ("tf_no_user_profile"),
			                         null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}

		var builder = new Json.Builder();

		builder["allianceId"] = allianceId;
		builder["memberId"] = memberId;
		
		_profile.SendProfileTransaction(
			_memberController,
			DemoteMemberAction,
			builder,
			success =>
		{
			// Parse Success 
				
			_eventManager.QueueEvent(new ObjectEvent(OnDemoteMember, memberId));
		}, failure =>
		{
			// Parse failure
			var errorMessage = failure["error"].AsString;
			
			Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"), 
			                            errorMessage,
			                            null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			
		}, true);
	}

	/// <summary>
	/// Removes a member from the alliance; unlike promote and demote, it checks the success field
	/// before queuing OnRemoveMember with the member id.
	/// </summary>
	public void RemoveMember( string allianceId, string memberId )
	{
		if( _profile == null )
		{
			Helpers.QueueBasicPopup( _localizationManager.T ("tf_request_failed"), 
			                         _localizationManager.T ("tf_no_user_profile"),
			                         null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}

		var builder = new Json.Builder();
		
		builder["allianceId"] = allianceId;
		builder["memberId"] = memberId;
		
		_profile.SendProfileTransaction(
			_memberController,
			RemoveMemberAction,
			builder,
			success =>
		{
			
			// Parse Success 
			if (success["success"].AsBoolean)		
			{	
				var removeMemberEvent = new ObjectEvent (OnRemoveMember, memberId);
				
				_eventManager.QueueEvent (removeMemberEvent);
			}

			else
			{	
				// Here the server error string is passed through the localizer as a key, so the
				// server is expected to send a localization key rather than display text.
				Helpers.QueueBasicPopup( _localizationManager.T ("tf_request_failed"), 
				                         _localizationManager.T (success["error"].AsString),
				                         null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			}

		}, failure =>
		{
			// Parse failure
			var errorMessage = failure["error"].AsString;
			
			Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"), 
			                            errorMessage,
			                            null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			
		}, true);		
	}	
	

	/// <summary>
	/// Checks whether an alliance name can be used; replies are routed to
	/// QueuePopupForCheckAllianceName, which only shows popups and queues no events.
	/// </summary>
	public void CheckAllianceName( string allianceName )
	{
		if( _profile == null )
		{
			// Without a profile a success-false reply is built locally and run through the same
			// popup handler; its error is not one of the codes that handler knows, so nothing is
			// shown.
			var retbuilder = new Json.Builder();
			retbuilder["success"]	= false;
			retbuilder["error"]		= _localizationManager.T ("tf_no_user_profile");
			
			QueuePopupForCheckAllianceName(retbuilder);
			return;

		}

		var builder = new Json.Builder();

		// The name goes through CreateStringSanitized before it is sent, in the same way as the
		// create and update requests.
		builder["name"] = builder.CreateStringSanitized(allianceName);

		_profile.SendProfileTransaction(
			_allianceController,
			CheckAllianceNameAction,
			builder,
			QueuePopupForCheckAllianceName,
			failure =>
			{
				// A failure with no error field is dropped without a popup.
				if( !failure["error"].IsEmpty )
				{
					Helpers.QueueBasicPopup( _localizationManager.T("tf_request_failed"), 
					                         failure["error"].AsString,
					                        null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
				}
				
			}, true);
	}


	/// <summary>
	/// Maps the error code of a name-check reply to a localized popup; a reply with no success
	/// field, or an error code it does not know, shows nothing.
	/// </summary>
	public void QueuePopupForCheckAllianceName( Json.Value val )
	{
		if( !val["success"].IsEmpty )
		{
			var success = val["success"].AsBoolean;

			if( !success )
			{
				var errcode = val["error"].AsString;

				// Codes are compared as exact, case-sensitive strings, so any other code on a
				// failed check falls through without a popup.
				if( errcode == "INVALID_ALLIANCE_NAME".ToString() )
				{
					Helpers.QueueBasicPopup( _localizationManager.T("tf_invalid_alliance_name_title"), 
					                         _localizationManager.T("tf_invalid_alliance_name_desc"),
					                         _localizationManager.T("tf_continue"),
					                         null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
				}
				else if( errcode == "UNAVAILABLE_ALLIANCE_NAME".ToString() )
				{
					Helpers.QueueBasicPopup( _localizationManager.T("tf_unavailable_alliance_title"), 
					                         _localizationManager.T("tf_unavailable_alliance_desc"),
					                         _localizationManager.T("tf_continue"),
					                         null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
				}
			}

			else
			{	
				// A successful check also carries a code in the error field; only NAME_CHECKED
				// shows the reserved-name popup.
				var errcode = val["error"].AsString;
				
				if( errcode == "NAME_CHECKED".ToString() )
				{
					Helpers.QueueBasicPopup( _localizationManager.T("tf_alliance_name_reserved_title"), 
					                         _localizationManager.T("tf_alliance_name_reserved_desc"),
					                         _localizationManager.T("tf_continue"),
					                         null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
				}	
			}
		}
	}
	
	/// <summary>
	/// Creates an alliance with emblem, name, description and privacy; on success it refreshes the
	/// cached user data and triggers AllianceCreated, otherwise it triggers AllianceCreateFail or
	/// shows a popup.
	/// </summary>
	public void CreateAlliance( AllianceEmblemData emblem, string name, string description, bool isPrivate )
	{
		if( _profile == null )
		{
			Helpers.QueueBasicPopup( _localizationManager.T("tf_alliance_error_title"), 
			                         _localizationManager.T("tf_alliance_create_player_profile_not_initialized"),
			                         _localizationManager.T("tf_continue"),
			                         null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;		
		}

		// Create new guild
		var builder = new Json.Builder();
		
		// Name and description are sanitized before they are sent; the privacy flag is sent as a
		// boolean.
		builder["name"] 			= builder.CreateStringSanitized(name);
		builder["description"] 	= builder.CreateStringSanitized(description);
		builder["isPrivate"] 	= isPrivate;
		// The emblem is converted to JSON and wrapped in a nested builder, so it is sent as an
		// object and not as a string.
		builder["emblem"] 		= new Json.Builder(emblem.ConvertToJson());
		// The device's system language enum name is sent with the request; the description and
		// notice updates send it too.
		builder["language"]		= Application.systemLanguage.ToString();
		
		_profile.SendProfileTransaction(
			_allianceController,
			CreateAllianceAction,
			builder,
			success =>
		{					
			// Check for error
			if (!success["error"].IsEmpty)		
			{		
				// Success is judged by whether the error field is empty, not by a success flag;
				// any error in the reply fires the fail event with the whole reply wrapped in
				// AllianceCreateFailData.
				_eventManager.TriggerEvent(

					new ObjectEvent(   AllianceCreateFailEventName,
				                    new AllianceCreateFailData(success)));
			}
			else
			{
				// We've created alliance so update the user data
				var data = new AllianceUserData(success["userData"]);
				
				// The cache is updated before the event fires, and the event carries the cache's
				// UserData, so listeners see the user's new alliance state.
				_allianceCacheProfile.UpdateData(data);
				
				// TriggerEvent is used here instead of QueueEvent, which the other methods in this
				// class use for their results.
				_eventManager.TriggerEvent(new ObjectEvent(AllianceCreatedEventName, _allianceCacheProfile.UserData));
			}
		}, failure =>
		{				
			// Create alliance failed
			if(  !failure["error"].IsEmpty )
			{
				var errorMessage = failure["error"].AsString;
				
				Helpers.QueueBasicPopup(   _localizationManager.T("tf_request_failed"),
				                            errorMessage,
				                            null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			}
		}, true);
	}
	
	/// <summary>
	/// Deletes an alliance and then refreshes the current user's data before telling listeners that
	/// the user has left.
	/// </summary>
	public void DeleteAlliance( string allianceID )
	{

		if(_profile == null)
		{
			Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"), 
			                            _localizationManager.T ("tf_no_user_profile"),
			                            null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}
		
		var builder = new Json.Builder();

		// This request uses the key id, where the member requests use allianceId.
		builder["id"] = allianceID;		
		
		_profile.SendProfileTransaction(

			_allianceController,
			DeleteAllianceAction,
			builder,			
			resp =>
		{
			// The delete reply is not inspected; any reply reaching this callback starts a
			// GetUserData call for the cached user id, which updates the cache when that call
			// succeeds.
			GetUserData( _allianceCacheProfile.UserData.userId,
				json =>
				{	
					// OnLeaveAlliance is queued once GetUserData calls back, whether that lookup
					// succeeded or failed.
					_eventManager.QueueEvent(new ObjectEvent(OnLeaveAlliance, null));
				}
			);
		}, failure =>
		{	
			// Delete alliance Failed
			if(  !failure["error"].IsEmpty )
			{	 
				var errorMessage = failure["error"].AsString;
				
				Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"),
				                            errorMessage,
				                            null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			}

		}, true);
	}
	
	/// <summary>
	/// Sends a new description through UpdateAllianceInfo and queues OnAllianceDescriptionChanged
	/// with the text listeners should now display.
	/// </summary>
	public void ChangeAllianceDescription( string description, string allianceID  )
	{
		
		if(_profile == null)
		{
			Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"), 
			                            _localizationManager.T ("tf_no_user_profile"),
			                            null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}
		
		var builder = new Json.Builder();
		
		// The update body nests the changed fields under allianceInfo next to the alliance id, as
		// do the notice, privacy and emblem updates.
		builder["id"] = allianceID;

		var allianceInfoBuilder = new Json.Builder();
		// allianceInfoBuilder holds the nested fields, but sanitization is called on the outer builder; the
		// resulting value is stored in allianceInfoBuilder.
		allianceInfoBuilder["description"] = builder.CreateStringSanitized(description);
		builder["allianceInfo"] = allianceInfoBuilder;
		
		builder["language"]		= Application.systemLanguage.ToString();
		
		_profile.SendProfileTransaction(
			
			_allianceController,
			UpdateAllianceInfoAction,
			builder,			
			success =>
			{	
				// Stays empty when the reply is success false with no error field, and the event
				// then carries an empty string.
				string newNotice = string.Empty;

				if(   !success["success"].AsBoolean )
				{				
					if( success["error"].AsString == "INVALID_ALLIANCE_DESCRIPTION".ToString() )
					{
						// For a rejected description the event carries the server's hashed field
						// instead of the text the player entered.
						newNotice = success["hashed"].AsString;

						Helpers.QueueBasicPopup(   _localizationManager.T("tf_invalid_alliance_desc_title"), 
						                           _localizationManager.T("tf_invalid_alliance_desc_desc"),
						                           _localizationManager.T("tf_continue"),
						                           null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
					}
					else if( !success["error"].IsEmpty )
					{
						newNotice = success["error"].AsString ;
						
						Helpers.QueueBasicPopup(   _localizationManager.T("tf_alliance_error_title"),
						                           newNotice,
						                           _localizationManager.T("tf_continue"),
						                           null, true, 10, true, null, UILayerEnums.ConfirmationLayer);

						// After showing the error popup the event still carries the requested
						// description, so the value sent to listeners is the player's text and not
						// the error message.
						newNotice = description;

					}					
				}
				else
				{
					// On success listeners receive the description exactly as passed in, not the
					// sanitized value that was sent.
					newNotice = description;
				}
				
				_eventManager.QueueEvent(new ObjectEvent(OnAllianceDescriptionChanged, newNotice));

			}, failure =>
			{	
				// Change alliance description failed
				if(  !failure["error"].IsEmpty )
				{	 
					var errorMessage = failure["error"].AsString;
					
					Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"),
					                            errorMessage,
					                            null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
				}
				
			}, true);
	}


	/// <summary>
	/// Sends a new notice through UpdateAllianceInfo and queues OnAllianceNoticeChanged; the reply
	/// handling matches ChangeAllianceDescription, with notice-specific error codes and popup text.
	/// </summary>
	public void ChangeAllianceNotice( string notice, string allianceID )
	{
		
		if(_profile == null)
		{
			Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"), 
			                            _localizationManager.T ("tf_no_user_profile"),
			                            null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}
		
		var builder = new Json.Builder();
		
		builder["id"] = allianceID;
		
		var allianceInfoBuilder = new Json.Builder();
		allianceInfoBuilder["notice"] = builder.CreateStringSanitized(notice);
		builder["allianceInfo"] = allianceInfoBuilder;

		builder["language"]		= Application.systemLanguage.ToString();
		
		_profile.SendProfileTransaction(
			
			_allianceController,
			UpdateAllianceInfoAction,
			builder,			
			success =>
			{	
				string newNotice = string.Empty;

				if(   !success["success"].AsBoolean )
				{				
					if( success["error"].AsString == "INVALID_ALLIANCE_NOTICE".ToString() )
					{
						// For a rejected notice the event carries the server's hashed field, as in
						// the description update.
						newNotice = success["hashed"].AsString;

						Helpers.QueueBasicPopup(   _localizationManager.T("tf_invalid_alliance_notice_title"), 
						                           _localizationManager.T("tf_invalid_alliance_notice_desc"),
						                           _localizationManager.T("tf_continue"),
						                           null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
					}
					else if( !success["error"].IsEmpty )
					{
						newNotice = success["error"].AsString ;
						
						Helpers.QueueBasicPopup(   _localizationManager.T("tf_alliance_error_title"),
						                           newNotice,
						                           _localizationManager.T("tf_continue"),
						                           null, true, 10, true, null, UILayerEnums.ConfirmationLayer);

						// For any other reported error the requested notice is restored after the
						// popup, so the event carries the player's text.
						newNotice = notice;

					}					
				}
				else
				{
					newNotice = notice;
				}
				
				_eventManager.QueueEvent(new ObjectEvent(OnAllianceNoticeChanged, newNotice));

			}, failure =>
			{	
				if(  !failure["error"].IsEmpty )
				{	 
					var errorMessage = failure["error"].AsString;
					
					Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"),
					                            errorMessage,
					                            null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
				}
				
			}, true);
	}


	/// <summary>
	/// Updates the privacy flag and queues OnAlliancePrivacyUpdated with the value listeners should
	/// display.
	/// </summary>
	public void ChangeAlliancePrivacy( bool privacy, string allianceID )
	{
		if(_profile == null)
		{
			Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"), 
			                           _localizationManager.T ("tf_no_user_profile"),
			                           null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}
		
		var builder = new Json.Builder();
		
		builder["id"] = allianceID;
		
		var allianceInfoBuilder = new Json.Builder();
		// The flag is sent as a raw boolean and is not sanitized, unlike the text fields.
		allianceInfoBuilder["isPrivate"] = privacy;
		builder["allianceInfo"] = allianceInfoBuilder;
		
		_profile.SendProfileTransaction(	
			
			_allianceController,
			UpdateAllianceInfoAction,
			builder,			
			success =>
		{	
			if(   success["success"].AsBoolean )
			{
				_eventManager.QueueEvent(new ObjectEvent(OnAlliancePrivacyUpdated, privacy));
			}
			else
			{
				// On a success-false reply, after this popup an event carrying the opposite of the
				// requested value is queued, so listeners that already flipped their display
				// switch it back.
				var successText = success["error"].AsString ;

				Helpers.QueueBasicPopup(   _localizationManager.T("tf_request_failed"),
				                           successText,
				                           null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);

				// Change it back...
				_eventManager.QueueEvent(new ObjectEvent(OnAlliancePrivacyUpdated, !privacy));
			}

		}, failure =>
		{				
			if(  !failure["error"].IsEmpty )
			{	 
				var errorMessage = failure["error"].AsString;
				
				Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"),
				                           errorMessage,
				                           null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			}
			
		}, true);
	}

	/// <summary>
	/// Sends a new emblem and, on success, queues OnAllianceEmblemUpdated with the emblem's symbol
	/// image taken from the local emblem data.
	/// </summary>
	public void ChangeAllianceEmblem( AllianceEmblemData emblem, string allianceID )
	{
		if(_profile == null)
		{
			Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"), 
			                           _localizationManager.T ("tf_no_user_profile"),
			                           null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}
		
		var builder = new Json.Builder();
		
		builder["id"] = allianceID;
		
		var allianceInfoBuilder = new Json.Builder();
		// The emblem is nested as JSON under allianceInfo in the same form CreateAlliance uses.
		allianceInfoBuilder["emblem"] = new Json.Builder(emblem.ConvertToJson());
		builder["allianceInfo"] = allianceInfoBuilder;
		
		_profile.SendProfileTransaction(	
			
			_allianceController,
			UpdateAllianceInfoAction,
			builder,
			success =>
			{	
				if(   success["success"].AsBoolean )
				{
					// The image comes from the emblem passed in, not from the reply, so listeners
					// see the local choice once the server accepts it.
					var url = emblem.GetEmblemImage( AllianceEmblemIconType.Symbol );

					_eventManager.QueueEvent(new ObjectEvent(OnAllianceEmblemUpdated, url));
				}
				else if(  !success["error"].IsEmpty )
				{	 
					// A success-false reply with no error field shows no popup and queues no
					// event.
					var errorMessage = success["error"].AsString;
					
					Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"),
					                           errorMessage,
					                           null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
				}
			
			}, failure =>
			{				
				if(  !failure["error"].IsEmpty )
				{	 
					var errorMessage = failure["error"].AsString;
					
					Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"),
					                           errorMessage,
					                           null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
				}
				
			}, true);
	}

	/// <summary>
	/// Requests the alliance hub data and queues OnGetAllianceHubInfo with the whole reply, leaving
	/// all parsing to listeners.
	/// </summary>
	public void GetAllianceHubInfo()
	{
		if(_profile == null)
		{
			Helpers.QueueBasicPopup(   _localizationManager.T ("tf_request_failed"), 
			                           _localizationManager.T ("tf_no_user_profile"),
			                           null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
			return;
		}

		// No params required currently but lets do this to keep with conventions
		
		var builder = Json.Factory.CreateObject(null);
		
		// An empty JSON object is sent as the body.
		_profile.SendProfileTransaction(_allianceController, GetAllianceHubInfoAction, builder, 
			success =>
			{ 
				if(success["success"].AsBoolean)		
				{
					// The raw reply object is the event payload, so listeners read its fields
					// directly.
					_eventManager.QueueEvent(new ObjectEvent(OnGetAllianceHubInfo, success));
				}
				
				else
				{
					Helpers.QueueBasicPopup(   _localizationManager.T("tf_request_failed"),
					                           success["error"].AsString,
					                           null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
				}
			}, 
			
			failure =>
			{				
				var errorMessage = failure["error"].AsString ;
				
				Helpers.QueueBasicPopup(   _localizationManager.T("tf_request_failed"),
				                           errorMessage,
				                           null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
				
			}, true);
	}

	/// <summary>
	/// Tells the server the player has seen the just-joined notice, then clears the flag in the
	/// cache; without a profile it does nothing.
	/// </summary>
	public void SetJustJoinedAllianceFlag()
	{
		if( _profile != null )
		{
			var builder = Json.Factory.CreateObject(null);
			
			System.Action<Json.Value> successCB = value =>
				{
					// The cache is told only after the server confirms, and it receives the event
					// manager so it can raise its own event; failures are ignored and the cache is
					// left unchanged.
					_allianceCacheProfile.JustJoinedAllianceFlagSeen( _eventManager );
				};
			
			_profile.SendProfileTransaction(_allianceController, SetJustJoinedAllianceSeenFlagAction, builder, 
			                                successCB, failure => { }, true);
		}
	}

	/// <summary>
	/// Same pattern as SetJustJoinedAllianceFlag, for the notice that the player was rejected by an
	/// alliance.
	/// </summary>
	public void SetJustRejectedbyAllianceFlag()
	{
		if( _profile != null )
		{
			var builder = Json.Factory.CreateObject(null);
			
			System.Action<Json.Value> successCB = value =>
				{
					_allianceCacheProfile.JustRejectedByAllianceFlagSeen( _eventManager );
				};
			
			_profile.SendProfileTransaction(_allianceController, SetJustRejectedAllianceSeenFlagAction, builder, 
			                                successCB, failure => { }, true);
		}
	}

	/// <summary>
	/// Must run before any request method; it stores the dependencies and replaces the alliance
	/// cache with a new, set-up instance.
	/// </summary>
	public void Setup( Profile profile, EventManager eventMgr, LocalizationManager locMgr  )
	{
		_profile = profile;
		_eventManager = eventMgr;
		
		// A new cache on every Setup call means data cached by an earlier session is not kept.
		_allianceCacheProfile = new AllianceCacheProfile();
		_allianceCacheProfile.Setup();

		_localizationManager = locMgr;
	}
	
	/// <summary>
	/// Releases the dependencies and tears down the cache; Setup has to run again before the
	/// request methods are used.
	/// </summary>
	public void Teardown()
	{
		_profile = null;

		// Assumes Setup has run, since the cache is dereferenced without a null check.
		_allianceCacheProfile.Teardown();
		_allianceCacheProfile = null;
		
		_eventManager = null;
		_localizationManager = null;
	}

	/// <summary>
	/// Returns the cache created by Setup, or null after Teardown or before the first Setup.
	/// </summary>
	public AllianceCacheProfile GetAllianceCacheProfile()
	{
		return _allianceCacheProfile;
	}
}
