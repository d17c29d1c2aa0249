/// <summary>
/// Receiver for an AlvitiaTransactionResponse.
/// </summary>
public interface IAlvitiaTransactionResponseHandler
{
	void HandleResponse(AlvitiaTransactionResponse response);
}
