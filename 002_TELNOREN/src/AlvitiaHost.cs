using System.Text;

public struct AlvitiaHost
{
	public string protocol;

	public string url;

	public int port;

	public string path;

	public string GetBaseURI()
	{
		StringBuilder sb = new StringBuilder();

		if (string.IsNullOrEmpty(protocol) == false)
		{
			sb.Append(protocol).Append("://");
		}

		sb.Append(url);

		return sb.ToString();
	}

	/// <summary>
	/// Same as GetBaseURI but always appends ":port", even when port is 0.
	/// </summary>
	public string GetBaseURL()
	{
		StringBuilder sb = new StringBuilder();

		if (string.IsNullOrEmpty(protocol) == false)
		{
			sb.Append(protocol).Append("://");
		}

		sb.Append(url).Append(':').Append(port);

		return sb.ToString();
	}

	/// <summary>
	/// Always starts with '/', so an empty or null path yields "/".
	/// </summary>
	public string GetPath()
	{
		StringBuilder sb = new StringBuilder();

		sb.Append('/');

		if (string.IsNullOrEmpty(path) == false)
		{
			sb.Append(path);
		}

		return sb.ToString();
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();

		if (string.IsNullOrEmpty(protocol) == false)
		{
			sb.Append(protocol).Append("://");
		}

		sb.Append(url).Append(':').Append(port);

		if (string.IsNullOrEmpty(path) == false)
		{
			sb.Append('/').Append(path);
		}

		return sb.ToString();
	}
}
