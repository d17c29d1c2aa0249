// Stand-ins for the Swrve SDK's in-app message types (namespace Swrve.Messaging: SwrveMessage,
// SwrveMessageFormat, SwrveButton) that the SDK interfaces in 002_TELNOREN/src/Swrve name. The
// stand-in SDK has no campaigns, so no message is ever built.

namespace Swrve.Messaging
{
	public class SwrveMessage
	{
	}

	public class SwrveMessageFormat
	{
	}

	public class SwrveButton
	{
	}
}
