/// <summary>
/// Read-only record of one socket event: the socket's id, the event type and an optional payload,
/// which defaults to null.
/// </summary>
public sealed class AlvitiaWebSocketEvent
{
    public readonly long socketId;
    public readonly AlvitiaWebSocketEventType type;
    public readonly object data;

    public AlvitiaWebSocketEvent( long socket, AlvitiaWebSocketEventType eventType, object eventData  = null )
    {
        this.socketId = socket;
        this.type = eventType;
        this.data = eventData;
    }
}
