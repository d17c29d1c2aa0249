/// <summary>
/// Outcome of a transaction. Unknown is 0, so it is the default value.
/// </summary>
public enum AlvitiaTransactionResult
{
	Unknown,
	Success,
	Failed,
	Errored
}
