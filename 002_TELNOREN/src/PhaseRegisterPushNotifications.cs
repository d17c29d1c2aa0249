/// <summary>
/// A boot phase to register for push-notifications with iOS Push Notification Services
/// </summary>
public class PhaseRegisterPushNotifications : Phase, IEventListener
{
    /// <summary>
    /// Tracks registration progress; the shown code reads it only for the log in
    /// OnPushNotificationsRegistered.
    /// </summary>
    private enum TokenState
    {
        TokenNotYetRequested = 1,
        TokenRequested = 2,
        TokenPassedToServer = 3,
        TokenReceivedByServer = 4,
        TokenTimeOut = 5,
        TokenError = 6
    };

    /// <summary>
    /// Event carrying the device token as a string; HandleEvent forwards it to
    /// RegisterDeviceForNotification.
    /// </summary>
    public static readonly string RegisterPushNotificationEventName = "RegisterPushNotification";

    private Xenon.IPushNotificationsManager _pushNotificationsManager = null;
    private RalveRen _app = null;
    private TokenState _state = TokenState.TokenNotYetRequested;

    public PhaseRegisterPushNotifications()
            : base()
    {
    }

    //--------------------------------------------------------------
    public override void Setup(BaseApp hostApp)
    {
        hostApp.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Registering with iOS Push Notification Services.."));
        hostApp.GetEventManager().AddListener(this, RegisterPushNotificationEventName);

        // Creates the push manager and starts registration. The token is handled when it arrives
        // as the RegisterPushNotification event, not as a result of this call.
        _pushNotificationsManager = Xenon.PushNotificationsManagerFactory.CreatePushNotificationsManager("AppProxy", "PushNotificationsCallback");
        _pushNotificationsManager.Register();
        RalveRen app = hostApp as RalveRen;
        _app = app;

        if (app != null)
        {
            DCULocalNotificationQueue localNotifQueue = app.GetLocalNofitQueue();
            // Queues the local notifications tied to app launch; this is skipped when the host is
            // not a RalveRen.
            localNotifQueue.AddLocalNotifsForEventTrigger(DCULocalNotificationQueue.NotificationAppLaunch, 0);
        }

        _state = TokenState.TokenRequested;
    }

    //--------------------------------------------------------------
    public override void Teardown(BaseApp hostApp)
    {
        hostApp.GetEventManager().DetachListener(this, RegisterPushNotificationEventName);
        _state = TokenState.TokenReceivedByServer;
        _pushNotificationsManager = null;
    }

    //--------------------------------------------------------------
    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        // Finishes immediately, without waiting for a token or for the server reply.
        return Phase.PhaseResponse.Finished;
    }

    //----------------------------------------------------
    // IEventListener interface
    //----------------------------------------------------
    public bool HandleEvent(IEvent evt)
    {
        if (evt.GetName() == RegisterPushNotificationEventName)
        {
            string token = evt.GetData() as string; ;

            RegisterDeviceForNotification(token);
        }
        // Returns false even after handling the token event.
        return false;
    }

    //-------------------------------------------------------------
    private void wrappedSuccess(Json.Value servResponse)
    {
        // Logs the server reply as indented JSON, marks the token as received and then clears the
        // notifications.
        string cacheResponse = Json.Writer.Write(servResponse, true, "    ", 1024);
        LoggingManager.Log("Login " + AlvitiaHTTPCode.OK + ": " + cacheResponse);
        _state = TokenState.TokenReceivedByServer;
        OnPushNotificationsRegistered();
    }

    //---------------------------------------------------------
    private void wrappedFail(AlvitiaHTTPCode statusCode, Json.Value error)
    {
        // Logs the server error body and records TokenError; the status code is not used.
        LoggingManager.Log("Server error occurred during RegisterDevice " + Json.Writer.Write(error, true, "    ", 1024));
        _state = TokenState.TokenError;
        OnPushNotificationsRegistered();
    }

    //---------------------------------------------------------
    private void OnPushNotificationsRegistered()
    {
        RalveRen app = RalveRen.Instance;
        // Info: Doing this expressly because With some reason, GetPushNotificationManager()
        // is returning NULL. Hence Making sure app != Null as well as _pushNotificationManager != Null
        if ((app != null) && (null != _pushNotificationsManager))
        {
            _pushNotificationsManager.ClearAllNotifications();
            LoggingManager.Log("Push notification registeration finished with state: " + _state.ToString());
        }
    }

    //---------------------------------------------------------
    private void RegisterDeviceForNotification(string token)
    {
        // Relies on _app, which Setup sets; the account id comes from the transaction engine's
        // identity.
        AlvitiaTransactionEngine transEngine = _app.GetAlvitiaNet().TransactionEngine;
        string accountId = transEngine.Identity.AccountId;

        // An empty token or empty account id ends here with TokenError, and no request is sent.
        if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(accountId))
        {
            _state = TokenState.TokenError;
            return;
        }

        // The token is stored on the identity first, and the request body then reads it back
        // together with the OS type, device name and UUID.
        transEngine.Identity.DeviceToken = token;

        Json.Builder builder = new Json.Builder();
        builder["os_type"] = transEngine.Identity.OsType;
        builder["device_token"] = transEngine.Identity.DeviceToken;
        builder["device_name"] = transEngine.Identity.DeviceName;
        builder["UUID"] = transEngine.Identity.UUID;
        transEngine.SendRequest("account", "registerDevice", builder, wrappedSuccess, wrappedFail);
        // Set right after the request is sent; wrappedSuccess or wrappedFail later replaces it.
        _state = TokenState.TokenPassedToServer;

        LoggingManager.Log("Got Token: " + token);

        // Also hands the token to the SwrveComponent on the AppProxy object.
        SwrveComponent swrveComponent = AppProxy.Instance.gameObject.GetComponent<SwrveComponent>();
        swrveComponent.Config.deviceToken = token;
    }
}
