using System.Collections.Generic;
using System.IO;

/// <summary>
/// The hosts of the game's services in the selected server environment, read from envConfig.json:
/// { "env": { "defaultUrl": "http://host", "service": { "url": "optional", "port": 1234 }, ... } }.
/// A service without its own url uses the environment's defaultUrl; a url that names its protocol
/// ("http://...") sets the host's protocol, otherwise it is http.
/// </summary>
public sealed class AlvitiaEndpoint
{
	#region Fields
	private const string DefaultProtocol = "http";

	private string _serverEnvironment;
	private Dictionary<string, Dictionary<string, AlvitiaHost>> _environments;
	#endregion

	public AlvitiaEndpoint()
	{
		_environments = new Dictionary<string, Dictionary<string, AlvitiaHost>>();
	}

	/// <summary>
	/// The environment whose hosts TryGetServiceHost returns.
	/// </summary>
	public string ServerEnvironment
	{
		get { return _serverEnvironment; }
		set { _serverEnvironment = value; }
	}

	#region Lifecycle
	/// <summary>
	/// Reads every environment of the config file (a missing or unreadable file leaves none) and
	/// selects serverEnvironment.
	/// </summary>
	public void Setup(string serverEnvironment, string envConfigFilePath)
	{
		_serverEnvironment = serverEnvironment;
		_environments.Clear();

		if (string.IsNullOrEmpty(envConfigFilePath) || !File.Exists(envConfigFilePath))
		{
			LoggingManager.LogError("AlvitiaEndpoint: no env config at " + envConfigFilePath);
			return;
		}

		Json.Value config = Json.Parser.Parse(File.ReadAllText(envConfigFilePath));
		config.ForeachObject(delegate(string envName, Json.Value env)
		{
			_environments[envName] = ReadEnvironment(env);
		});

		if (!_environments.ContainsKey(serverEnvironment))
		{
			LoggingManager.LogError("AlvitiaEndpoint: env config has no environment " + serverEnvironment);
		}
	}

	public void Teardown()
	{
		_environments.Clear();
		_serverEnvironment = null;
	}
	#endregion

	/// <summary>
	/// False, with an empty host, when the selected environment or the service is unknown. The host
	/// is a copy, so the caller may set its path.
	/// </summary>
	public bool TryGetServiceHost(string service, out AlvitiaHost host)
	{
		host = new AlvitiaHost();
		Dictionary<string, AlvitiaHost> services;

		if (string.IsNullOrEmpty(_serverEnvironment) || !_environments.TryGetValue(_serverEnvironment, out services))
		{
			return false;
		}

		return services.TryGetValue(service, out host);
	}

	#region Helpers
	private static Dictionary<string, AlvitiaHost> ReadEnvironment(Json.Value env)
	{
		var services = new Dictionary<string, AlvitiaHost>();
		string defaultUrl = env["defaultUrl"].AsString;

		foreach (string name in env.MemberNames)
		{
			Json.Value service = env[name];
			if (!service.IsObject)
			{
				continue;
			}

			string url = service["url"].IsString ? service["url"].AsString : defaultUrl;
			AlvitiaHost host = new AlvitiaHost();
			host.protocol = DefaultProtocol;

			int protocolEnd = string.IsNullOrEmpty(url) ? -1 : url.IndexOf("://");
			if (protocolEnd >= 0)
			{
				host.protocol = url.Substring(0, protocolEnd);
				url = url.Substring(protocolEnd + 3);
			}

			host.url = url == null ? string.Empty : url.TrimEnd('/');
			host.port = service["port"].AsInt;
			services[name] = host;
		}

		return services;
	}
	#endregion
}
