/// <summary>
/// Listener that handles an IEvent and returns a bool.
/// </summary>
public interface IEventListener
{
	bool HandleEvent(IEvent evt);
}
