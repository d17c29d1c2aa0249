// Stand-in for the game's server: the other players and their alliances that a server already keeps when a
// new player arrives (Data/Server/Alliances.json), made as accounts and alliances like any other when the first alliance transaction comes; and
// at every alliance transaction, the pay of the alliance missions that have ended.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed partial class TransactionService
	{
		private bool _allianceWorldMade;

		/// <summary>
		/// The world is made when the first alliance transaction arrives, so that the players who
		/// were there first stay first where the server orders equals by arrival (the arena ladder).
		/// </summary>
		private void AddAllianceWorld()
		{
			foreach (string key in _handlers.Keys.Where(k => k.StartsWith("Alliance", StringComparison.Ordinal)).ToList())
			{
				Handler handler = _handlers[key];
				_handlers[key] = (account, body, serverNow) =>
				{
					MakeAllianceWorld(serverNow);
					SettleEndedMissions(serverNow);
					return handler(account, body, serverNow);
				};
			}
		}

		/// <summary>
		/// Makes the accounts of Data/Server/Alliances.json ("players" without an alliance, and each
		/// alliance's members with their level and rank, and its emblem) and their alliances, as CreateAlliance and Join
		/// keep them.
		/// </summary>
		private void MakeAllianceWorld(long now)
		{
			if (_allianceWorldMade)
			{
				return;
			}
			_allianceWorldMade = true;
			string path = Path.Combine(_players.GameFolder, "Data", "Server", "Alliances.json");
			if (!File.Exists(path))
			{
				return;
			}
			JsonObject world = (JsonObject)JsonNode.Parse(File.ReadAllText(path));
			foreach (JsonObject player in (JsonArray)world["players"] ?? new JsonArray())
			{
				WorldPlayer(player, now);
			}
			foreach (JsonObject seed in (JsonArray)world["alliances"] ?? new JsonArray())
			{
				string id = "a" + _nextAllianceId++;
				var members = new JsonObject();
				string owner = null;
				foreach (JsonObject member in (JsonArray)seed["members"])
				{
					Account account = WorldPlayer(member, now);
					members[account.Id] = (string)member["rank"];
					_allianceOf[account.Id] = id;
					if ((string)member["rank"] == RankLeader)
					{
						owner = account.Id;
					}
				}
				_alliances[id] = new JsonObject
				{
					["id"] = id,
					["name"] = (string)seed["name"],
					["data"] = new JsonObject
					{
						["description"] = (string)seed["description"] ?? string.Empty,
						["notice"] = string.Empty,
						["isPrivate"] = seed["isPrivate"] != null && (bool)seed["isPrivate"],
						["owner"] = owner,
						["emblem"] = seed["emblem"]?.DeepClone(),
						["language"] = (string)seed["language"]
					},
					["members"] = members,
					["requests"] = new JsonArray(),
					["score"] = 0,
					["createdAt"] = now
				};
			}
		}

		/// <summary>An account with a player of the name and level given, as auth and UserInit make one.</summary>
		private Account WorldPlayer(JsonObject seed, long now)
		{
			string name = (string)seed["name"];
			JsonObject reply = _accounts.Auth(new JsonObject { ["UUID"] = "world-" + name.ToLowerInvariant() }, now);
			Account account = _accounts.Find((string)reply["account_id"]);
			account.User = _players.CreateNewPlayer(account.Id, name, now);
			account.User["ProfileData"]["Level"] = seed["level"] != null ? Protocol.AsLong(seed["level"]) : 1L;
			return account;
		}
	}
}
