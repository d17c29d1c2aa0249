/// <summary>
/// Handler that takes an AlvitiaEvent and returns a bool.
/// </summary>
public interface IAlvitiaEventHandler
{
	bool HandleAlvitiaEvent(AlvitiaEvent evt);
}
