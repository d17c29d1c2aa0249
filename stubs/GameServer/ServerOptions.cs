// Stand-in for the game's server: the settings of one run (ports, environment name, where the
// content sources are), read from the command line.
using System;
using System.IO;

namespace GameServer
{
	/// <summary>
	/// Ports and paths of a server run. Defaults: the game services on 3100 (the port of the
	/// "localhost" environment in StreamingAssets/envConfig.json), the info service on 3200 and the
	/// content host on 8080 (the ports the client derives from DeviceBuildUseThisMachine.json).
	/// </summary>
	public sealed class ServerOptions
	{
		public int GamePort = 3100;
		public int InfoPort = 3200;
		public int ContentPort = 8080;
		public string EnvironmentName = "localhost";
		/// <summary>The folder 002_TELNOREN (Data/ and Resources/ are read from it).</summary>
		public string GameFolder;
		/// <summary>
		/// The oldest client build served (compared with the build number a client sends as its
		/// GateVersion): an older client gets the hard gate and must update. None by default.
		/// </summary>
		public string MinimumClientVersion;
		/// <summary>The newest client build: an older client is told an update is out (the soft gate). None by default.</summary>
		public string LatestClientVersion;
		/// <summary>Where a gated client updates from (its store page).</summary>
		public string UpdateUrl = "market://details?id=com.mivalin.xenon";

		/// <summary>
		/// --port N, --info-port N, --content-port N, --env NAME, --game-folder DIR,
		/// --min-client-version V, --latest-client-version V. Port 0 asks the system for a free port
		/// (see GameServerHost for the port actually bound).
		/// </summary>
		public static ServerOptions Parse(string[] args)
		{
			var options = new ServerOptions();
			for (int i = 0; i < args.Length; i++)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				switch (args[i])
				{
					case "--port": options.GamePort = int.Parse(value); i++; break;
					case "--info-port": options.InfoPort = int.Parse(value); i++; break;
					case "--content-port": options.ContentPort = int.Parse(value); i++; break;
					case "--env": options.EnvironmentName = value; i++; break;
					case "--game-folder": options.GameFolder = value; i++; break;
					case "--min-client-version": options.MinimumClientVersion = value; i++; break;
					case "--latest-client-version": options.LatestClientVersion = value; i++; break;
					default: throw new ArgumentException("unknown argument: " + args[i]);
				}
			}
			if (options.GameFolder == null)
			{
				options.GameFolder = FindGameFolder(AppContext.BaseDirectory) ?? FindGameFolder(Directory.GetCurrentDirectory());
			}
			if (options.GameFolder == null || !Directory.Exists(Path.Combine(options.GameFolder, "Data")))
			{
				throw new ArgumentException("002_TELNOREN with its Data folder not found; pass --game-folder");
			}
			return options;
		}

		/// <summary>Walks up from start to the checkout that holds 002_TELNOREN.</summary>
		public static string FindGameFolder(string start)
		{
			for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, "002_TELNOREN");
				if (Directory.Exists(Path.Combine(candidate, "Data")))
				{
					return candidate;
				}
			}
			return null;
		}
	}
}
