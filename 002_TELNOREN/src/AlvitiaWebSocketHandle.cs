/// <summary>
/// Read-only WebSocket handle exposing validity, a numeric socket ID and the WebSocket itself.
/// </summary>
public interface AlvitiaWebSocketHandle
{
	bool IsValid
	{
		get;
	}

	long SocketID
	{
		get;
	}

	AlvitiaWebSocket Socket
	{
		get;
	}
}
