/// <summary>
/// Snapshot of one socket: host, connection flag, ID, state, address family, protocol, and counts
/// of bytes sent and received.
/// </summary>
public struct AlvitiaSocketStat
{
	public AlvitiaHost host;
	public bool isConnected;
	public long socketId;
	public AlvitiaSocketState state;
	public AlvitiaSocketAddressType addressType;
	public AlvitiaSocketProtocolType socketProtocol;
	public long bytesSent;
	public long bytesReceived;
}
