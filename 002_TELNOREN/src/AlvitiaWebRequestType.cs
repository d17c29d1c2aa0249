/// <summary>
/// Selects which web request implementation a transaction uses.
/// </summary>
public enum AlvitiaWebRequestType
{
	UnityWebRequest,
	HTTPWebRequest
}
