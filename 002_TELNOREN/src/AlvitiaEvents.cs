/// <summary>
/// Names of the events that the network layer raises through the AlvitiaEventManager.
/// </summary>
public static class AlvitiaEvents
{
	/// <summary>
	/// A transaction timed out and is being resent; the parameter is the transaction id.
	/// </summary>
	public const string PoorNetworkConnection = "AlvitiaPoorNetworkConnection";

	/// <summary>
	/// The device's reachability changed; the parameter is the new AlvitiaReachability.
	/// </summary>
	public const string ReachabilityChanged = "AlvitiaReachabilityChanged";
}
