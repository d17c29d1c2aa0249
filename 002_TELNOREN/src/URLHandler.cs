using System;
using System.Collections.Generic;

/// <summary>
/// Routes deep links of the form protocol://resource?key=value&amp;... to the handlers registered
/// for that protocol and resource. Handlers are asked newest first; the first one that swallows the
/// URL ends the search.
/// </summary>
public class URLHandler
{
	#region Public types

	public delegate void URLCallback(string url, List<KeyValuePair<string, string>> paramList, out bool shouldSwallowURL);

	/// <summary>
	/// Stands for one registration; pass it to RemoveURLConfig to undo it.
	/// </summary>
	public class URLConfigHandle
	{
		public string Protocol { get; private set; }
		public string Resource { get; private set; }
		public URLCallback Callback { get; private set; }

		public URLConfigHandle(string protocol, string resource, URLCallback callback)
		{
			Protocol = protocol;
			Resource = resource;
			Callback = callback;
		}
	}

	#endregion

	/// <summary>
	/// Registered as the resource, a handler receives every URL of its protocol.
	/// </summary>
	public static readonly string ALL_RESOURCES = "*";

	/// <summary>
	/// The game's own scheme goes by two names (links name it "galtero", handlers "dccl"): both are one protocol.
	/// </summary>
	private static string Scheme(string protocol)
	{
		return string.Equals(protocol, "galtero", StringComparison.OrdinalIgnoreCase) ? "dccl" : protocol;
	}

	#region Private fields

	private List<URLConfigHandle> _configs = new List<URLConfigHandle>();

	#endregion

	#region Life cycle

	public void Setup()
	{
		_configs.Clear();
	}

	public void Teardown()
	{
		_configs.Clear();
	}

	#endregion

	#region Public methods

	public URLConfigHandle AddURLConfig(string protocol, string resource, URLCallback callback)
	{
		URLConfigHandle handle = new URLConfigHandle(Scheme(protocol), resource, callback);
		_configs.Add(handle);
		return handle;
	}

	public void RemoveURLConfig(URLConfigHandle handle)
	{
		if (handle != null)
		{
			_configs.Remove(handle);
		}
	}

	/// <summary>
	/// Splits the URL and hands it to the matching handlers. Unmatched URLs are logged.
	/// </summary>
	public void HandleURL(string url)
	{
		if (string.IsNullOrEmpty(url))
		{
			return;
		}

		string protocol;
		string resource;
		List<KeyValuePair<string, string>> paramList;
		if (!Split(url, out protocol, out resource, out paramList))
		{
			LoggingManager.LogWarning("URLHandler: not a URL: " + url);
			return;
		}

		// A copy, so a handler may register or remove handlers.
		URLConfigHandle[] configs = _configs.ToArray();
		bool handled = false;
		for (int i = configs.Length - 1; i >= 0; i--)
		{
			URLConfigHandle config = configs[i];
			if (!string.Equals(config.Protocol, protocol, StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}
			if (config.Resource != ALL_RESOURCES && !string.Equals(config.Resource, resource, StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}

			bool swallow = false;
			config.Callback(url, paramList, out swallow);
			handled = true;
			if (swallow)
			{
				break;
			}
		}

		if (!handled)
		{
			LoggingManager.LogWarning("URLHandler: no handler for " + url);
		}
	}

	#endregion

	#region Private methods

	private static bool Split(string url, out string protocol, out string resource, out List<KeyValuePair<string, string>> paramList)
	{
		protocol = null;
		resource = null;
		paramList = new List<KeyValuePair<string, string>>();

		int schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
		if (schemeEnd <= 0)
		{
			return false;
		}
		protocol = Scheme(url.Substring(0, schemeEnd));

		string rest = url.Substring(schemeEnd + 3);
		string query = string.Empty;
		int queryStart = rest.IndexOf('?');
		if (queryStart >= 0)
		{
			query = rest.Substring(queryStart + 1);
			rest = rest.Substring(0, queryStart);
		}

		// The resource is the first part after the protocol: "show" in ui://show?..., the host in http://host/path.
		int slash = rest.IndexOf('/');
		resource = slash >= 0 ? rest.Substring(0, slash) : rest;

		foreach (string pair in query.Split('&'))
		{
			if (pair.Length == 0)
			{
				continue;
			}
			int eq = pair.IndexOf('=');
			string key = eq >= 0 ? pair.Substring(0, eq) : pair;
			string value = eq >= 0 ? pair.Substring(eq + 1) : string.Empty;
			paramList.Add(new KeyValuePair<string, string>(Unescape(key), Unescape(value)));
		}
		return true;
	}

	private static string Unescape(string s)
	{
		return Uri.UnescapeDataString(s.Replace('+', ' '));
	}

	#endregion
}
