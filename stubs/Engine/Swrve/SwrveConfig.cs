// Stand-in for the Swrve SDK's settings object (global class SwrveConfig): the settings the game
// assigns before starting the SDK, kept as given.

public class SwrveConfig
{
	public string AppStore;
	public string GCMSenderId;
	public string GCMPushNotificationTitle;
	public string GCMPushNotificationIconId;
	public int GCMPushNotificationAccentColor;
	public bool PushNotificationEnabled;
	public string UserId;
	public string EventsServer;
	public string ContentServer;
	public string deviceToken;
}
