// Stand-in for the game's server: a new player's starting state, from the game's data.
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// Builds a new player's state from 002_TELNOREN/Data/Server/NewPlayer.json (the starting
	/// currencies, rooms and sections that Profile.Load reads) and fills in what belongs to this
	/// player: id, name, the time each currency and harvest starts counting from, and the time
	/// the starting inbox messages arrive.
	/// </summary>
	public sealed class PlayerStateFactory
	{
		private readonly JsonObject _newPlayer;
		private readonly JsonArray _storeOffers;
		private readonly JsonObject _dailySpin;
		private readonly JsonObject _globalConfigs;

		public PlayerStateFactory(string gameFolder)
		{
			GameFolder = gameFolder;
			string serverData = Path.Combine(gameFolder, "Data", "Server");
			_newPlayer = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(serverData, "NewPlayer.json")));
			_storeOffers = (JsonArray)JsonNode.Parse(File.ReadAllText(Path.Combine(serverData, "StoreOffers.json")));
			_dailySpin = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(serverData, "DailySpin.json")));
			_globalConfigs = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(serverData, "GlobalConfigs.json")));
		}

		/// <summary>The game's folder (002_TELNOREN), where Data/Server holds the server's own tables.</summary>
		public string GameFolder { get; private set; }

		public JsonArray StoreOffers { get { return _storeOffers; } }

		/// <summary>
		/// The daily spin wheel (Data/Server/DailySpin.json): its sectors' rewards, and the cost of
		/// the first, second, ... spin of a UTC day (the last one holds for later spins).
		/// </summary>
		public JsonObject DailySpin { get { return _dailySpin; } }

		/// <summary>
		/// The global config entries the server sets over the client's own (Data/Server/GlobalConfigs.json),
		/// sent with every UserInit as "globalConfigs".
		/// </summary>
		public JsonObject GlobalConfigs { get { return _globalConfigs; } }

		public JsonObject CreateNewPlayer(string accountId, string name, long serverNow)
		{
			JsonObject user = (JsonObject)_newPlayer.DeepClone();
			user["id"] = accountId;

			JsonObject profile = (JsonObject)user["ProfileData"];
			profile["Name"] = name;
			profile["CreatedAt"] = serverNow;

			var lastUpdate = new JsonObject();
			foreach (var currency in (JsonObject)profile["Currencies"])
			{
				lastUpdate[currency.Key] = serverNow;
			}
			profile["CurrenciesLastUpdate"] = lastUpdate;

			if (user["HarvestData"] is JsonObject harvest)
			{
				harvest["LastHarvestAt"] = serverNow;
			}
			if (user["Inbox"] is JsonObject inbox)
			{
				// The starting messages arrive when the player does.
				foreach (var message in inbox)
				{
					message.Value["timestamp"] = serverNow;
				}
			}
			if (user["MissionData"] is JsonObject missions)
			{
				// The starting missions begin (and their time limits run) when the player arrives.
				foreach (var mission in missions)
				{
					mission.Value["stateChangeTimestamp"] = serverNow;
				}
			}
			if (user["SpecialOfferData"] is JsonObject specialOffers)
			{
				// A new player's special offers run for their duration from the player's arrival.
				foreach (var offer in specialOffers)
				{
					offer.Value["expireTimestamp"] = serverNow + (long)offer.Value["durationSeconds"];
				}
			}
			if (user["Meta"] == null)
			{
				user["Meta"] = new JsonObject();
			}
			return user;
		}
	}
}
