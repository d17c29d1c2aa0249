// Stand-ins for the Swrve SDK's default listeners (global classes SwrveGlobalMessageListener,
// SwrveGlobalCustomButtonListener, SwrvePushNotificationListener) that the game hands to the SDK.
// The stand-in SDK shows no messages and receives no pushes, so nothing calls them.

public class SwrveGlobalMessageListener
{
}

public class SwrveGlobalCustomButtonListener
{
}

public class SwrvePushNotificationListener
{
}
