/// <summary>
/// Network reachability states. Unknown is -1, so the implicit count starts NotReachable at 0.
/// </summary>
public enum AlvitiaReachability
{
	Unknown = -1,
	NotReachable,
	CarrierDataNetwork,
	LocalAreaDataNetwork
}
