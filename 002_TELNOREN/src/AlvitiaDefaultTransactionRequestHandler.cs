using System;
using System.Collections.Generic;

/// <summary>
/// Hands a finished transaction to the caller: onSuccess with the reply body when it went through
/// and its code is 200, else onError with the code (UNKNOWN when no HTTP reply came back at all)
/// and the reply body. A CAS token that the server returns in the reply headers is kept on the
/// identity, which sends it with the next requests.
/// </summary>
public class AlvitiaDefaultTransactionRequestHandler : IAlvitiaTransactionResponseHandler
{
	#region Fields
	public Identity identity;
	public Action<Json.Value> onSuccess;
	public Action<AlvitiaHTTPCode, Json.Value> onError;
	#endregion

	public void HandleResponse(AlvitiaTransactionResponse response)
	{
		KeepCasToken(response);

		if (IsSuccess(response))
		{
			OnSuccess(response.result);
			if (onSuccess != null)
			{
				onSuccess(response.result);
			}
		}
		else if (onError != null)
		{
			onError(GetErrorCode(response), response.result);
		}
	}

	#region Helpers
	/// <summary>
	/// Lets a subclass read what it needs from a successful reply before the caller sees it.
	/// </summary>
	protected virtual void OnSuccess(Json.Value result)
	{
	}

	protected static bool IsSuccess(AlvitiaTransactionResponse response)
	{
		return string.IsNullOrEmpty(response.error) && response.transactionResponseCode == AlvitiaHTTPCode.OK;
	}

	/// <summary>
	/// A transport failure has no HTTP status; NetworkManager treats UNKNOWN as lost connectivity.
	/// </summary>
	protected static AlvitiaHTTPCode GetErrorCode(AlvitiaTransactionResponse response)
	{
		if (response.httpResponseCode == AlvitiaHTTPCode.UNKNOWN)
		{
			return AlvitiaHTTPCode.UNKNOWN;
		}
		return response.transactionResponseCode;
	}

	private void KeepCasToken(AlvitiaTransactionResponse response)
	{
		if (identity == null || response.headers == null)
		{
			return;
		}

		foreach (KeyValuePair<string, string> header in response.headers)
		{
			if (string.Equals(header.Key, AlvitiaHeaders.X_TELNOREN_CASToken, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(header.Value))
			{
				identity.CasToken = header.Value;
			}
		}
	}
	#endregion
}
