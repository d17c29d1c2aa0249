/// <summary>
/// The "type" values of an auth request body, one per AlvitiaAuthType.
/// </summary>
public static class AlvitiaAuthTypes
{
	public const string Anonymous = "anonymous";
	public const string GameCenter = "gameCenter";
	public const string GooglePlay = "googlePlay";
}
