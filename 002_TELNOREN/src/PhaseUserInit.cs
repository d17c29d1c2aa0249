/*
 * Prepares the user session and fetches the profile from the server. Setup sets up analytics,
 * loads the profile synchronously, marks the profile Ready, installs an SDK error override and
 * sends the user-init transaction without blocking. Update only reports _result, which the
 * callbacks move to Finished or Abort. Teardown removes the override, resets the profile's
 * characters and superteam, and nulls _app.
 */
using UnityEngine;

public class PhaseUserInit : Phase
{
	private RalveRen				_app;
	private Phase.PhaseResponse	_result;

	public PhaseUserInit()
	{
	}

	public override void Setup(BaseApp hostApp)
	{
		_app = hostApp as RalveRen;
		_app.GetAnalyticsManager().Setup(_app.GetAlvitiaNet().TransactionEngine.Identity.AuthToken);
		_app.GetTrackingManager().GlobalTrack("userinit", 1, "start");

		// Not Async
		float loadPrototypeStartSec = Time.realtimeSinceStartup;
		// Runs synchronously, and the time it takes is logged.
		_app.GetProfile().Setup(_app);
		float loadPrototypeDurationSec = Time.realtimeSinceStartup - loadPrototypeStartSec;

		LoggingManager.Log("GetProfile().Setup took " + loadPrototypeDurationSec.ToString());

		// Clears any GenericFailure override before it is added again below.
		RemoveFailListener();

		_result = Phase.PhaseResponse.Normal;
		
		hostApp.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Fetching profile from server..."));
		
		// Ready is set before the request is sent. Other components that watch this flag will see
		// it as true from here on.
		_app.GetProfile().Ready = true;
		
		// hook up our fail listener
		//loading profile from server
		_app.AddSDKErrorListenerOverride(GenericFailure);
		
		Json.Builder	req = new Json.Builder();
		req["profileName"] = _app.GetNetworkManager().SocialPlatformUsername;
		loadPrototypeStartSec = Time.realtimeSinceStartup;
		_app.GetAlvitiaNet().TransactionEngine.Identity.AnalyticsID = _app.GetAnalyticsManager().GetAnalyticsID();
		_app.GetProfile().SendProfileTransaction(
			Profile.ServerProfileController,
			Profile.ServerUserInit,
			req,
			HandleUserInit,
			HandleUserInitFailure,
			blocking: false);
		loadPrototypeDurationSec = Time.realtimeSinceStartup - loadPrototypeStartSec;
		LoggingManager.Log("It took " + loadPrototypeDurationSec.ToString() + " to start UserInit");
	}

	public override void Teardown(BaseApp hostApp)
	{
		RemoveFailListener();

		_app.GetProfile().Ready = false;

		_app.GetProfile().CharacterManager.ClearCharacters();
		_app.GetProfile().SuperteamManager.Reset();

		_app.GetProfile().Teardown();
		_app = null;
	}

	public override Phase.PhaseResponse Update(BaseApp hostApp)
	{
		return _result;
	}

	private void HandleUserInit(Json.Value result)
	{
        _app.HandleUserInit(result);

		// Request ResendMarkAsSeenFlag if needed, called with own HandleUserInit callbacks so userinit isn't run again.
		if(_app.GetFTUEManager().TryResendMarkAsSeenFlag(HandleUserInit, HandleUserInitFailure))
		{ 
			return;
		}

		_result = Phase.PhaseResponse.Finished;
		RemoveFailListener();

		_app.GetTrackingManager().GlobalTrack("userinit", 1, "end");
	}

	private void HandleUserInitFailure(Json.Value result)
	{
		LoggingManager.Log("[[[ User Init Failure ]]] " + Json.Writer.Write(result));
		_result = Phase.PhaseResponse.Abort;
		RemoveFailListener();
	}

	private void GenericFailure(AlvitiaHTTPCode statusCode, string error)
	{
		_result = Phase.PhaseResponse.Abort;
		RemoveFailListener();
	}

	/// <summary>
	/// The null check covers calls made after Teardown has cleared _app.
	/// </summary>
	private void RemoveFailListener()
	{
		if (_app != null)
		{
			_app.RemoveSDKErrorListenerOverride(GenericFailure);
		}
	}
}
