/// <summary>
/// Kinds of WebSocket event: connection, open, close, and text or binary data.
/// </summary>
public enum AlvitiaWebSocketEventType
{
	Connected,
	Open,
	Closed,
	Text,
	Binary
}
