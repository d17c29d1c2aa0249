/// <summary>
/// Names of the HTTP headers that the transaction engine puts on every request. X_TELNOREN_Locale is
/// also a key of the constants merged into every request body.
/// </summary>
public static class AlvitiaHeaders
{
	public const string X_TELNOREN_GameID = "x-telnoren-game-id";
	public const string AuthUserKey = "auth-user-key";
	public const string AuthToken = "auth-token";
	public const string DeviceId = "device-id";
	public const string X_TELNOREN_CASToken = "x-telnoren-cas-token";
	public const string X_TELNOREN_AnaylticsID = "x-telnoren-analytics-id";
	public const string X_TELNOREN_TransactionId = "x-telnoren-transaction-id";
	public const string X_TELNOREN_Locale = "x-telnoren-locale";
}
