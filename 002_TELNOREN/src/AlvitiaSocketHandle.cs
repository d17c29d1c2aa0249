/// <summary>
/// Read-only socket handle exposing validity, a numeric socket ID and the socket itself.
/// </summary>
public interface AlvitiaSocketHandle
{
	bool IsValid
	{
		get;
	}

	long SocketID
	{
		get;
	}

	AlvitiaSocket Socket
	{
		get;
	}
}
