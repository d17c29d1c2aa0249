/// <summary>
/// Listener that receives AlvitiaWebSocketEvent values.
/// </summary>
public interface IAlvitiaWebSocketEventListener
{
	void HandleWebSocketEvent(AlvitiaWebSocketEvent evt);
}
