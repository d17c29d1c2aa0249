/// <summary>
/// Transport protocol of a socket, either TCP or UDP.
/// </summary>
public enum AlvitiaSocketProtocolType
{
	TCP,
	UDP
}
