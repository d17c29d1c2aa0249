/// <summary>
/// HTTP method names set on web requests.
/// </summary>
public static class AlvitiaHTTPMethods
{
	public const string Post = "POST";
}
