/// <summary>
/// Groups one transaction's result with its request and its response.
/// </summary>
public struct AlvitiaTransactionAction
{
	public AlvitiaTransactionResult result;

	public AlvitiaTransactionRequest request;

	public AlvitiaTransactionResponse response;
}
