/// <summary>
/// Address family of a socket, either IPv4 or IPv6.
/// </summary>
public enum AlvitiaSocketAddressType
{
	IPv4,
	IPv6
}
