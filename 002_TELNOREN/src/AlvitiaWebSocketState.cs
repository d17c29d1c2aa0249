/// <summary>
/// WebSocket lifecycle states. Unlike the plain socket states, an Open state sits between Connected
/// and Closing.
/// </summary>
public enum AlvitiaWebSocketState
{
	None,
	Connecting,
	Connected,
	Open,
	Closing,
	Closed
}
