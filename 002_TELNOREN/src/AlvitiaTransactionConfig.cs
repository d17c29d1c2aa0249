/// <summary>
/// Per-transaction settings: web request kind, retry count, timeout, and delay between retries.
/// </summary>
public struct AlvitiaTransactionConfig
{
	public AlvitiaWebRequestType webRequestType;

	public int maxRetires;

	public float timeout;

	public float timeoutBetweenRetires;
}
