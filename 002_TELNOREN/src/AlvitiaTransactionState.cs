/// <summary>
/// Transaction phases: Idle, InProgress, Retry and Finished. Idle is the default.
/// </summary>
public enum AlvitiaTransactionState
{
	Idle,
	InProgress,
	Retry,
	Finished
}
