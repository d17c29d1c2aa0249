/*
 * Configures and starts the Swrve SDK component on the app proxy object, covering the app store,
 * sender id, localized notification title, push listeners, user id and servers. It runs in a
 * single Update. The phase reports Finished whether the proxy object is active or not and whether
 * initialization throws. After any configuration attempt it asks the push notification manager to
 * process notifications.
 */
using UnityEngine;



public class PhaseSwrveInit : Phase
{

	/// <summary>
	/// An Android SDK level of 21 or higher gets the newer icon and the accent colour.
	/// </summary>
	private const int ANDROID_OS_LOLLIPOP 		= 21;
	private const string NEW_NOTIFICATION_ICON_STRING   = "dcl_app_notification";

    // Notification accent colors used by Android
    private const int NOTIFICATION_RED      = 0x44;
    private const int NOTIFICATION_GREEN    = 0x55;
    private const int NOTIFICATION_BLUE     = 0xA4;
    /// <summary>
    /// The channels are packed as 0xRRGGBB. Here 0x44 &lt;&lt; 16 | 0x55 &lt;&lt; 8 | 0xA4 gives
    /// 0x4455A4.
    /// </summary>
    private const int NOTIFICATION_COLOR    = NOTIFICATION_RED << 16 | NOTIFICATION_GREEN << 8 | NOTIFICATION_BLUE;

    public PhaseSwrveInit()
	{
	}

	// Called once this phase begins.
	public override void Setup(BaseApp hostApp)
	{
	}

	public override void Teardown(BaseApp hostApp)
	{
	}

	// Called every frame that this phase is active.
	public override Phase.PhaseResponse Update(BaseApp hostApp)
	{
		// When the proxy object is inactive, Swrve is skipped entirely, but the phase still
		// finishes.
		if(AppProxy.Instance.gameObject.activeInHierarchy)
		{
			RalveRen ralveRen = hostApp as RalveRen;
            GlobalConfigManager gcm = ralveRen.GetGlobalConfig();
			SwrveComponent swrveComp = AppProxy.Instance.gameObject.GetComponent<SwrveComponent>();
			int swrveAppId = gcm.swrveAppId;
			string swrveApiKey = gcm.swrveApiKey;
			swrveComp.Config.AppStore ="google";
			swrveComp.Config.GCMSenderId = gcm.GCMSenderId;
            swrveComp.Config.GCMPushNotificationTitle = ralveRen.GetLocalizationManager().T("tf_localNotif_Title");
			// Reads Build.VERSION.SDK_INT through JNI. The using block disposes of the Java class
			// reference.
			using (AndroidJavaClass android_os_version = new AndroidJavaClass("android.os.Build$VERSION"))
			{
				int os_version = android_os_version.GetStatic<int>("SDK_INT");
				if (os_version >= ANDROID_OS_LOLLIPOP)
				{
					swrveComp.Config.GCMPushNotificationIconId = NEW_NOTIFICATION_ICON_STRING;
					swrveComp.Config.GCMPushNotificationAccentColor = NOTIFICATION_COLOR;
				}
			}
			// Any exception raised while setting up or calling Init is logged and swallowed, so
			// the phase continues.
			try{
				swrveComp.Config.PushNotificationEnabled = true;
				swrveComp.Config.UserId = hostApp.GetAlvitiaNet().TransactionEngine.Identity.AccountId;
				swrveComp.Config.EventsServer = "http://api.swrve.com"; 
				swrveComp.Config.ContentServer = "http://content.swrve.com";
				swrveComp.SDK.GlobalMessageListener = new SwrveGlobalMessageListener();
				swrveComp.SDK.GlobalCustomButtonListener = new SwrveGlobalCustomButtonListener();
				swrveComp.SDK.PushNotificationListener = new SwrvePushNotificationListener();
				swrveComp.Init(swrveAppId, swrveApiKey);
			}
			catch(System.Exception e)
			{
				LoggingManager.Log("PhaseSwrveInit::Update Swrve Exception Thrown - " + e.ToString());
			}
            // This still runs when Swrve initialization has thrown.
            ralveRen.GetPushNotifManager().ProcessNotifications(true);
		}
		return Phase.PhaseResponse.Finished;
	}
		
}
