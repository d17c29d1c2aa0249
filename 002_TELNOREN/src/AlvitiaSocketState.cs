/// <summary>
/// Socket lifecycle states, from None through Connecting and Connected to Closing and Closed.
/// </summary>
public enum AlvitiaSocketState
{
	None,
	Connecting,
	Connected,
	Closing,
	Closed
}
