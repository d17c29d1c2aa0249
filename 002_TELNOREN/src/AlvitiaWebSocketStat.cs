/// <summary>
/// Snapshot of one WebSocket: host, connection flag, ID, key, state, address family, protocol, and
/// counts of bytes sent and received.
/// </summary>
public struct AlvitiaWebSocketStat
{
	public AlvitiaHost host;
	public bool isConnected;
	public long socketId;
	public string webSocketKey;
	public AlvitiaWebSocketState state;
	public AlvitiaSocketAddressType addressType;
	public AlvitiaSocketProtocolType socketProtocol;
	public long bytesSent;
	public long bytesReceived;
}
