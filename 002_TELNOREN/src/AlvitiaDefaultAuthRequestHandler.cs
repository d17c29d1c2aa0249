/// <summary>
/// Handles the reply to an auth request: on success the account id ("account_id") and auth token
/// ("token") that the server issued are stored on the identity before the caller's onSuccess runs,
/// so the caller can send authenticated requests at once. Missing fields keep what the identity
/// already held.
/// </summary>
public class AlvitiaDefaultAuthRequestHandler : AlvitiaDefaultTransactionRequestHandler
{
	protected override void OnSuccess(Json.Value result)
	{
		Json.Value accountId = result["account_id"];
		Json.Value token = result["token"];

		if (!accountId.IsNull)
		{
			identity.AccountId = accountId.AsString;
		}
		if (!token.IsNull)
		{
			identity.AuthToken = token.AsString;
		}
	}
}
