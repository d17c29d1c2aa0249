/*
 * Runs the social platform sign-in and holds the boot sequence until its result arrives. Setup
 * starts the sign-in through the network manager with ResolveCallback and subscribes to delay
 * tracking and to the account-conflict-resolved event. On a ban, the callback stops with a popup
 * that can only quit. Otherwise it finishes unless an account conflict is open, in which case
 * HandleEvent finishes the phase once the conflict is resolved. Update returns _response and sends
 * the end tracking event when it is Finished.
 */
using System;

using Newtonsoft.Json;

/// <summary>
/// An boot phase for performing authentication with the servers
/// </summary>
public class PhaseSocialAuth : Phase, IEventListener
{
    private Phase.PhaseResponse _response = PhaseResponse.Normal;
    private RalveRen _app;

    //----------------------------------------------------
    public PhaseSocialAuth() : base()
    {
    }

    //--------------------------------------------------------------
    public override void Setup(BaseApp hostApp)
    {
        _app = (hostApp as RalveRen);
        _app.GetTrackingManager().GlobalTrack("socialauth", 1, "start", string.Empty, string.Empty, null, 0);

        _app.GetEventManager().AddListener(this, AccountConflictController.AccountConflictResolvedEventName);

        _response = PhaseResponse.Normal;

        // Each delay report from the network manager is forwarded to tracking; Teardown removes
        // this handler.
        _app.GetNetworkManager().socialAuthTrackingCallbacks += StatTrackSocialAuthDelay;

		_app.GetNetworkManager().TriggerSocialPlatformAuth(ResolveCallback);
    }

    private void StatTrackSocialAuthDelay(int seconds)
    {
        _app.GetTrackingManager().TrackSocialAuthDelay(seconds);
    }
    
    private void ResolveCallback(bool success, AlvitiaHTTPCode code, Json.Value response)
    {

        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            // On Android, a signed-in Play Games user's name is saved to PlayerPrefs.
            if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
            {
                UnityEngine.PlayerPrefs.SetString("Social.localUser.userName", UnityEngine.Social.localUser.userName);
            }
        }

         // Check for ban response
        if (!success && code == AlvitiaHTTPCode.FORBIDDEN)
        {
            // Only a failed FORBIDDEN reply whose message has the error ACCOUNT_BANNED counts as a
            // ban; other failures fall through.
            Json.Value banMessage = response["message"];

            if (!banMessage.IsNull)
            {
                if (banMessage["error"].AsString == "ACCOUNT_BANNED")
                {
                    // expires is divided by 1000 before it and ServerTime.Now both go through
                    // FromUnixTime.
                    long expireTime = banMessage["expires"].AsLong / 1000L;
                    TimeSpan banDuration = TimeHelpers.FromUnixTime(expireTime) - TimeHelpers.FromUnixTime(ServerTime.Now);

                    string localKey;
                    // Whole days pick the message: more than 365 gives the permanent text, 2 to
                    // 365 the three-day text, and 0 or 1 the one-day text. For example, 36 hours
                    // gives Days 1 and the one-day text.
                    if (banDuration.Days > 365)
                    {
                        localKey = "tf_ban_message_permanent";
                    }
                    else if (banDuration.Days > 1)
                    {
                        localKey = "tf_ban_message_3day";
                    }
                    else
                    {
                        localKey = "tf_ban_message_1day";
                    }

                    LocalizationManager lm = RalveRen.Instance.GetLocalizationManager();
                    Helpers.QueueConfirmPopup(
                        lm.T("tf_ban_title"),
                        lm.T(localKey),
                        Quit,
                        lm.T("tf_ban_button"),
                        null,
                        null,
                        false,
                        false,
                        100,
                        UnityEngine.Application.Quit,
                        null);

                    // Returns without setting Finished, so the phase stays Normal while the ban
                    // popup is up.
                    return;
                }
            }
        }

        // Any other outcome, success or failure, finishes the phase unless an account conflict is
        // open.
        if (!NetworkManager.IsInAccountConflict)
            _response = PhaseResponse.Finished;
    }

    //----------------------------------------------------
    private void Quit(PopupBehaviour behaviour)
    {
        UnityEngine.Application.Quit();
    }

    //--------------------------------------------------------------
    public override void Teardown(BaseApp hostApp)
    {
        RalveRen app = hostApp as RalveRen;
        if (app != null)
        {
            app.GetEventManager().DetachListener(this, AccountConflictController.AccountConflictResolvedEventName);
            _app.GetNetworkManager().socialAuthTrackingCallbacks -= StatTrackSocialAuthDelay;
        }

        _app = null;
    }

    //--------------------------------------------------------------
    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        RalveRen app = hostApp as RalveRen;
        // The end tracking event is sent on each Update that sees Finished.
        if (_response == PhaseResponse.Finished)
        {
            app.GetTrackingManager().GlobalTrack("socialauth", 1, "end", string.Empty, string.Empty, null, 0);
            LoggingManager.Log("Exiting PhaseSocialAuth...");
        }
        return _response;
    }

    //--------------------------------------------------------------
    public bool HandleEvent(IEvent e)
    {
        if (e.GetName() == AccountConflictController.AccountConflictResolvedEventName)
        {
            _response = PhaseResponse.Finished;
            if (_app != null)
            {
                // The listener detaches itself after the first resolution.
                _app.GetEventManager().DetachListener(this, AccountConflictController.AccountConflictResolvedEventName);
            }
        }

        return false;
    }

    //--------------------------------------------------------------
    public override void OnApplicationPause(bool paused)
    {
    }
}
