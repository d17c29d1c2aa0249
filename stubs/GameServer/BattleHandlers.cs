// Stand-in for the game's server: the battle transactions (BattleController/*) of campaign and
// live-event battles, worked out from the player's state and the content (ProtoDB ScriptedBattle,
// ScriptedBattleRewards, Campaign, Mapset, Map; GameData Costs, BattleRefreshCosts, HeroStats,
// HeroLevelCost).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// Battle state kept in the player's state:
	/// - "BattleInstances": the battle the player has started and not yet finished (the client loads
	///   it from the user it is sent), named by ProfileData.PvEBattleID;
	/// - "MapStateData": {MapState: {battle: wins}, Expiration: {}, BattleRating: {battle: stars}};
	/// - "BattleCounters": {Battles: {battle: {Day, BattleFought, RefreshCount}},
	///   Maps: {mapSet: {Day, DailyBattlesFought, CooldownEndTime, ResetCount}}}, counted per UTC day.
	/// Failures answer result {"error": reason} and change nothing.
	/// </summary>
	public sealed partial class TransactionService
	{
		private const long SecondsPerDay = 24 * 3600;
		/// <summary>The most stars a battle gives (the game's MapStateManager.MaxBattleRating).</summary>
		private const long MaxBattleRating = 3;
		private int _battleSerial;

		private void AddBattleHandlers()
		{
			Add("BattleController/StartPvEBattle", StartPvEBattle, true);
			Add("BattleController/FinishBattle", FinishBattle, true);
			Add("BattleController/AutoResolveBattle", AutoResolveBattle, true);
			Add("BattleController/MultiAutoResolveBattle", MultiAutoResolveBattle, true);
			Add("BattleController/PreviewPvEBattle", PreviewPvEBattle, true);
			Add("BattleController/GetCooldownData", GetCooldownData, true);
			Add("BattleController/RefreshBattle", RefreshBattle, true);
			Add("BattleController/GetMapCooldownData", GetMapCooldownData, true);
			Add("BattleController/RefreshMap", RefreshMap, true);
			Add("BattleController/ResetMapBattleCount", ResetMapBattleCount, true);
			Add("SurvivalModeController/GetSurvivalModeInfo", GetSurvivalModeInfo, true);
			Add("SurvivalModeController/UpdateTeam", UpdateSurvivalTeam, true);
			Add("SurvivalModeController/StartBattle", StartSurvivalBattle, true);
			Add("SurvivalModeController/ConsumeAbandonedBattles", ConsumeAbandonedBattles, true);
		}

		#region Actions
		/// <summary>
		/// Body {"scriptedBattleID", "superteamIndex"}: charges the battle's cost and makes the battle
		/// instance (the team's heroes against the scripted battle's characters).
		/// </summary>
		private JsonObject StartPvEBattle(Account account, JsonObject body, long serverNow)
		{
			string battleId = ((string)body["scriptedBattleID"] ?? string.Empty).ToLowerInvariant();
			JsonObject battle = _content.Proto("ScriptedBattle", battleId);
			BattlePlace place = FindBattlePlace(battleId);
			JsonArray team = Team(account, (int)Protocol.AsLong(body["superteamIndex"]));

			string error = battle == null || place == null ? "no_such_battle"
				: team == null || team.Count == 0 ? "invalid_superteam"
				: BattleLimitError(account, battleId, battle, place, serverNow)
				?? PayCost(account, (string)battle["Cost"], 1);
			if (error != null)
			{
				return Failed(serverNow, error);
			}

			string instanceId = "pve_" + account.Id + "_" + serverNow + "_" + (++_battleSerial);
			JsonObject instance = NewBattleInstance(account, instanceId, battleId, battle, team, place, serverNow);
			account.User["BattleInstances"] = new JsonArray(instance);
			Profile(account)["PvEBattleID"] = instanceId;
			CountBattle(account, battleId, place, serverNow, 1);
			Changed(account);

			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["battleID"] = instanceId };
			return reply;
		}

		/// <summary>
		/// Body {"battleInstanceID", "battleResults": {conquered, ...}}: ends the started battle. A
		/// win records the battle on its map and gives the first-win rewards the first time, the
		/// later-win rewards after, and the battle's XP to the player and the heroes who fought.
		/// </summary>
		private JsonObject FinishBattle(Account account, JsonObject body, long serverNow)
		{
			string instanceId = (string)body["battleInstanceID"];
			JsonArray instances = account.User["BattleInstances"] as JsonArray;
			JsonObject instance = instances?.OfType<JsonObject>().FirstOrDefault(b => (string)b["ID"] == instanceId);
			if (instance == null)
			{
				return Failed(serverNow, "no_such_battle_instance");
			}
			JsonObject results = body["battleResults"] as JsonObject ?? new JsonObject();
			bool conquered = results["conquered"] != null && (bool)results["conquered"];

			string battleId = (string)instance["ScriptedBattle"];
			var heroes = ((JsonArray)instance["AttackerCharacters"]).OfType<JsonObject>().Select(c => (string)c["ID"]).ToList();
			// Stars as the game rates a battle (BattleResultData.CombatRating): the most, less one for
			// each attacker who died in it, and at least one.
			long deaths = (results["attackCharacterStatus"] as JsonObject ?? new JsonObject()).Count(c => c.Value?["hasBeenDead"] != null && (bool)c.Value["hasBeenDead"]);
			JsonArray rewards = conquered ? WinBattle(account, battleId, heroes, 1, Math.Max(MaxBattleRating - deaths, 1), serverNow) : new JsonArray();
			bool survival = instance["IsSurvivalMode"] != null && (bool)instance["IsSurvivalMode"];
			if (survival)
			{
				FinishSurvivalBattle(account, instance, conquered, results["attackCharacterStatus"] as JsonObject, serverNow);
			}

			instances.Remove(instance);
			Profile(account)["PvEBattleID"] = string.Empty;
			Changed(account);

			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = BattleResult(instance, battleId, conquered, rewards);
			reply["result"]["battleID"] = instanceId;
			reply["result"]["AttackerPowerScore"] = results["AttackerPowerScore"]?.DeepClone();
			reply["result"]["DefenderPowerScore"] = results["DefenderPowerScore"]?.DeepClone();
			if (survival)
			{
				reply["result"]["IsSurvivalMode"] = true;
				reply["result"]["attackCharacterStatus"] = results["attackCharacterStatus"]?.DeepClone() ?? new JsonObject();
				reply["result"]["defendCharacterStatus"] = results["defendCharacterStatus"]?.DeepClone() ?? new JsonObject();
			}
			return reply;
		}

		/// <summary>
		/// Body {"battleInstanceID": scripted battle}: wins a battle the player has already won,
		/// without playing it, for its cost and its auto-resolve cost.
		/// </summary>
		private JsonObject AutoResolveBattle(Account account, JsonObject body, long serverNow)
		{
			return AutoResolve(account, (string)body["battleInstanceID"], 1, serverNow);
		}

		/// <summary>As AutoResolveBattle, "AutoResolveCount" times at once (costs and rewards times that).</summary>
		private JsonObject MultiAutoResolveBattle(Account account, JsonObject body, long serverNow)
		{
			return AutoResolve(account, (string)body["battleInstanceID"], (int)Protocol.AsLong(body["AutoResolveCount"]), serverNow);
		}

		/// <summary>
		/// Body {"scriptedBattleID"}: what the battle holds (its enemies, encounters and recommended
		/// power), for the battle panel.
		/// </summary>
		private JsonObject PreviewPvEBattle(Account account, JsonObject body, long serverNow)
		{
			string battleId = ((string)body["scriptedBattleID"] ?? string.Empty).ToLowerInvariant();
			JsonObject battle = _content.Proto("ScriptedBattle", battleId);
			if (battle == null)
			{
				return Failed(serverNow, "no_such_battle");
			}
			var encounters = new JsonArray();
			foreach (JsonObject encounter in ((JsonArray)battle["Encounters"]).OfType<JsonObject>())
			{
				encounters.Add(new JsonObject { ["DefenderStatusEffects"] = encounter["DefenderStatusEffects"]?.DeepClone() ?? new JsonArray(), ["Defenders"] = encounter["Defenders"].DeepClone() });
			}
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject
			{
				["ScriptedBattle"] = battleId,
				["BattleState"] = Wins(account, battleId) > 0 ? "Conquered" : "Open",
				["RecommendedPowerScore"] = Protocol.AsLong(battle["RecommendedPowerScore"]),
				["WaveBosses"] = new JsonArray(),
				["Encounters"] = encounters,
				["Enemies"] = battle["EncounterCharacters"].DeepClone()
			};
			return reply;
		}

		/// <summary>Body {"battleInstanceID": scripted battle}: today's fights and refreshes of the battle.</summary>
		private JsonObject GetCooldownData(Account account, JsonObject body, long serverNow)
		{
			string battleId = ((string)body["battleInstanceID"] ?? string.Empty).ToLowerInvariant();
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = BattleCounterReply(battleId, BattleCounter(account, battleId, serverNow));
			return reply;
		}

		/// <summary>
		/// Body {"battleInstanceID"}: pays the next refresh (BattleRefreshCosts, one entry per refresh
		/// of the day) to fight the battle its daily maximum again; no more than RefreshMaximum a day.
		/// </summary>
		private JsonObject RefreshBattle(Account account, JsonObject body, long serverNow)
		{
			string battleId = ((string)body["battleInstanceID"] ?? string.Empty).ToLowerInvariant();
			JsonObject battle = _content.Proto("ScriptedBattle", battleId);
			JsonObject counter = BattleCounter(account, battleId, serverNow);
			long refreshes = Protocol.AsLong(counter["RefreshCount"]);
			JsonArray costs = _content.GameData("BattleRefreshCosts")?[battleId] as JsonArray;
			string error = battle == null ? "no_such_battle"
				: refreshes >= Protocol.AsLong(battle["RefreshMaximum"]) && (costs == null || refreshes >= costs.Count) ? "no_refreshes_left"
				: null;
			if (error == null && costs != null && costs.Count > 0)
			{
				JsonObject cost = (JsonObject)costs[(int)Math.Min(refreshes, costs.Count - 1)];
				error = Pay(account, new Dictionary<string, long> { [(string)cost["CurrencyId"]] = Protocol.AsLong(cost["CurrencyValue"]) });
			}
			if (error != null)
			{
				return Failed(serverNow, error);
			}
			counter["RefreshCount"] = refreshes + 1;
			counter["BattleFought"] = 0;
			Changed(account);
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = BattleCounterReply(battleId, counter);
			return reply;
		}

		/// <summary>Body {"mapSetId"}: today's fights on the live-event map, its cooldown and resets.</summary>
		private JsonObject GetMapCooldownData(Account account, JsonObject body, long serverNow)
		{
			string mapSetId = ((string)body["mapSetId"] ?? string.Empty).ToLowerInvariant();
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = MapCounterReply(mapSetId, MapCounter(account, mapSetId, serverNow));
			return reply;
		}

		/// <summary>
		/// Body {"mapSetId"}: pays the map's refresh cost (RefreshCurrencyId/Value of the campaign map)
		/// to end its cooldown now.
		/// </summary>
		private JsonObject RefreshMap(Account account, JsonObject body, long serverNow)
		{
			string mapSetId = ((string)body["mapSetId"] ?? string.Empty).ToLowerInvariant();
			JsonObject campaignMap = FindCampaignMap(mapSetId);
			JsonObject counter = MapCounter(account, mapSetId, serverNow);
			string error = campaignMap == null ? "no_such_map"
				: Protocol.AsLong(counter["CooldownEndTime"]) <= serverNow ? "map_not_cooling_down"
				: PayCurrency(account, (string)campaignMap["RefreshCurrencyId"], Protocol.AsLong(campaignMap["RefreshCurrencyValue"]));
			if (error != null)
			{
				return Failed(serverNow, error);
			}
			counter["CooldownEndTime"] = 0;
			counter["DailyBattlesFought"] = 0;
			Changed(account);
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = MapCounterReply(mapSetId, counter);
			return reply;
		}

		/// <summary>
		/// Body {"mapSetId"}: pays the map's reset cost to fight its daily maximum again; no more than
		/// MaximumResets a day.
		/// </summary>
		private JsonObject ResetMapBattleCount(Account account, JsonObject body, long serverNow)
		{
			string mapSetId = ((string)body["mapSetId"] ?? string.Empty).ToLowerInvariant();
			JsonObject campaignMap = FindCampaignMap(mapSetId);
			JsonObject counter = MapCounter(account, mapSetId, serverNow);
			string error = campaignMap == null ? "no_such_map"
				: Protocol.AsLong(counter["ResetCount"]) >= Protocol.AsLong(campaignMap["MaximumResets"]) ? "no_resets_left"
				: PayCurrency(account, (string)campaignMap["ResetCountCurrencyId"], Protocol.AsLong(campaignMap["ResetCountCurrencyValue"]));
			if (error != null)
			{
				return Failed(serverNow, error);
			}
			counter["ResetCount"] = Protocol.AsLong(counter["ResetCount"]) + 1;
			counter["DailyBattlesFought"] = 0;
			counter["CooldownEndTime"] = 0;
			Changed(account);
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = MapCounterReply(mapSetId, counter);
			return reply;
		}
		#endregion

		#region Rules
		/// <summary>Where a scripted battle is fought: its campaign, campaign map, map and node.</summary>
		private sealed class BattlePlace
		{
			public string CampaignId;
			public JsonObject CampaignMap;
			public string MapSetId;
			public string MapId;
			public string NodeId;
		}

		/// <summary>
		/// A battle instance as the client loads it: the team's heroes (their owned records) against
		/// the scripted battle's characters and encounters.
		/// </summary>
		private static JsonObject NewBattleInstance(Account account, string instanceId, string battleId, JsonObject battle, JsonArray team, BattlePlace place, long serverNow)
		{
			var attackers = new JsonArray();
			var owned = (JsonArray)account.User["CharacterData"]["OwnedCharacters"];
			foreach (JsonObject slot in team.OfType<JsonObject>())
			{
				JsonNode hero = owned.OfType<JsonObject>().FirstOrDefault(c => (string)c["ID"] == (string)slot["characterId"]);
				if (hero != null)
				{
					attackers.Add(hero.DeepClone());
				}
			}
			var encounters = new JsonArray();
			foreach (JsonObject encounter in ((JsonArray)battle["Encounters"]).OfType<JsonObject>())
			{
				encounters.Add(new JsonObject { ["DefenderStatusEffects"] = encounter["DefenderStatusEffects"]?.DeepClone() ?? new JsonArray(), ["Defenders"] = encounter["Defenders"].DeepClone() });
			}
			var defenderTeam = new JsonArray();
			foreach (JsonNode id in (JsonArray)battle["DefendingSuperteam"]["Heroes"])
			{
				defenderTeam.Add(new JsonObject { ["characterId"] = (string)id, ["teamPosition"] = defenderTeam.Count });
			}

			return new JsonObject
			{
				["ID"] = instanceId,
				["ScriptedBattle"] = battleId,
				["CampaignId"] = place == null ? null : place.CampaignId,
				["MapId"] = place == null ? null : place.MapId,
				["NodeId"] = place == null ? null : place.NodeId,
				["DefenderCharacterData"] = battle["EncounterCharacters"].DeepClone(),
				["DefenderSuperteam"] = defenderTeam,
				["DefenderUserName"] = (string)battle["Name"],
				["AttackerCharacters"] = attackers,
				["AttackerSuperteam"] = team.DeepClone(),
				["IsNPC"] = true,
				["IsPVP"] = false,
				["IsSurvivalMode"] = false,
				["Encounters"] = encounters,
				["StartedAt"] = serverNow
			};
		}

		private BattlePlace FindBattlePlace(string battleId)
		{
			foreach (var campaign in _content.Protos("Campaign"))
			{
				foreach (JsonObject campaignMap in ((campaign.Value["Maps"] as JsonArray) ?? new JsonArray()).OfType<JsonObject>())
				{
					string mapSetId = ((string)campaignMap["MapID"] ?? string.Empty).ToLowerInvariant();
					JsonObject mapset = _content.Proto("Mapset", mapSetId);
					var mapIds = mapset == null ? new[] { mapSetId } : new[] { (string)mapset["NormalMapId"], (string)mapset["HardMapId"] };
					foreach (string mapId in mapIds.Where(m => m != null))
					{
						JsonObject nodes = _content.Proto("Map", mapId)?["Nodes"] as JsonObject;
						var node = nodes?.FirstOrDefault(n => ((n.Value["Battles"] as JsonArray) ?? new JsonArray()).Any(b => ((string)b).ToLowerInvariant() == battleId));
						if (node?.Key != null)
						{
							return new BattlePlace { CampaignId = campaign.Key, CampaignMap = campaignMap, MapSetId = mapSetId, MapId = mapId.ToLowerInvariant(), NodeId = node.Value.Key };
						}
					}
				}
			}
			return null;
		}

		private JsonObject FindCampaignMap(string mapSetId)
		{
			return _content.Protos("Campaign").SelectMany(c => ((c.Value["Maps"] as JsonArray) ?? new JsonArray()).OfType<JsonObject>())
				.FirstOrDefault(m => ((string)m["MapID"] ?? string.Empty).ToLowerInvariant() == mapSetId);
		}

		/// <summary>The slots of the player's team at the index, or null.</summary>
		private static JsonArray Team(Account account, int index)
		{
			JsonArray teams = account.User["SuperteamData"]["Teams"] as JsonArray;
			return teams != null && index >= 0 && index < teams.Count ? teams[index] as JsonArray : null;
		}

		/// <summary>
		/// Why the battle cannot be fought now: its daily maximum is reached, or its live-event map's
		/// daily maximum is reached or the map is cooling down. Null when it can.
		/// </summary>
		private string BattleLimitError(Account account, string battleId, JsonObject battle, BattlePlace place, long serverNow)
		{
			long dailyMax = Protocol.AsLong(battle["DailyMaximum"]);
			if (dailyMax > 0 && Protocol.AsLong(BattleCounter(account, battleId, serverNow)["BattleFought"]) >= dailyMax)
			{
				return "battle_daily_maximum";
			}
			long mapMax = Protocol.AsLong(place.CampaignMap["DailyMaximum"]);
			if (mapMax > 0)
			{
				JsonObject counter = MapCounter(account, place.MapSetId, serverNow);
				if (Protocol.AsLong(counter["CooldownEndTime"]) > serverNow)
				{
					return "map_cooling_down";
				}
				if (Protocol.AsLong(counter["DailyBattlesFought"]) >= mapMax && Protocol.AsLong(counter["CooldownEndTime"]) == 0)
				{
					return "map_daily_maximum";
				}
			}
			return null;
		}

		/// <summary>
		/// Counts fights of the battle and of its live-event map; a map that reaches its daily maximum
		/// cools down for its Cooldown seconds, after which it may be fought again.
		/// </summary>
		private void CountBattle(Account account, string battleId, BattlePlace place, long serverNow, int times)
		{
			JsonObject counter = BattleCounter(account, battleId, serverNow);
			counter["BattleFought"] = Protocol.AsLong(counter["BattleFought"]) + times;
			long mapMax = Protocol.AsLong(place.CampaignMap["DailyMaximum"]);
			if (mapMax > 0)
			{
				JsonObject map = MapCounter(account, place.MapSetId, serverNow);
				if (Protocol.AsLong(map["CooldownEndTime"]) != 0 && Protocol.AsLong(map["CooldownEndTime"]) <= serverNow)
				{
					map["CooldownEndTime"] = 0;
					map["DailyBattlesFought"] = 0;
				}
				map["DailyBattlesFought"] = Protocol.AsLong(map["DailyBattlesFought"]) + times;
				if (Protocol.AsLong(map["DailyBattlesFought"]) >= mapMax)
				{
					map["CooldownEndTime"] = serverNow + Protocol.AsLong(place.CampaignMap["Cooldown"]);
				}
			}
		}

		private JsonObject AutoResolve(Account account, string scriptedBattleId, int times, long serverNow)
		{
			string battleId = (scriptedBattleId ?? string.Empty).ToLowerInvariant();
			JsonObject battle = _content.Proto("ScriptedBattle", battleId);
			BattlePlace place = FindBattlePlace(battleId);
			string error = battle == null || place == null ? "no_such_battle"
				: times < 1 ? "invalid_count"
				: Wins(account, battleId) == 0 ? "battle_not_won_yet"
				: BattleLimitError(account, battleId, battle, place, serverNow);
			if (error == null)
			{
				Dictionary<string, long> total = CostOf((string)battle["Cost"], times);
				foreach (var c in CostOf((string)battle["AutoResolveCost"], times))
				{
					total[c.Key] = (total.TryGetValue(c.Key, out long v) ? v : 0) + c.Value;
				}
				error = Pay(account, total);
			}
			if (error != null)
			{
				return Failed(serverNow, error);
			}
			CountBattle(account, battleId, place, serverNow, times);
			JsonArray team = Team(account, 0) ?? new JsonArray();
			var heroes = team.OfType<JsonObject>().Select(s => (string)s["characterId"]).Where(h => !string.IsNullOrEmpty(h)).ToList();
			JsonArray rewards = WinBattle(account, battleId, heroes, times, 0, serverNow);
			Changed(account);

			var instance = new JsonObject { ["CampaignId"] = place.CampaignId, ["MapId"] = place.MapId, ["NodeId"] = place.NodeId };
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = BattleResult(instance, battleId, true, rewards);
			reply["result"]["BattleID"] = battleId;
			return reply;
		}

		/// <summary>
		/// A won battle: counted on its map; rewards of the first-win table the first time and of the
		/// later-win table after (granted, and returned as {Type, ID, Amount, Rank}); the battle's XP
		/// to the player and to each hero named. The battle keeps its best stars so far; each win
		/// moves on the player's "WinBattle" mission goals and alliance mission, each hero level
		/// gained "LevelUpHero".
		/// </summary>
		private JsonArray WinBattle(Account account, string battleId, List<string> heroes, int times, long stars, long serverNow)
		{
			JsonObject battle = _content.Proto("ScriptedBattle", battleId);
			var rewards = new JsonArray();
			for (int i = 0; i < times; i++)
			{
				bool first = Wins(account, battleId) == 0;
				string table = (string)battle[first ? "FirstRewardTable" : "SubsequentRewardTable"];
				JsonObject rewardProto = _content.Proto("ScriptedBattleRewards", table);
				for (int slot = 1; rewardProto != null && slot <= 4; slot++)
				{
					string type = (string)rewardProto["RewardType" + slot];
					long amount = Protocol.AsLong(rewardProto["RewardAmount" + slot]);
					if (string.IsNullOrEmpty(type) || amount <= 0)
					{
						continue;
					}
					var reward = new JsonObject { ["Type"] = type, ["ID"] = (string)rewardProto["RewardId" + slot], ["Amount"] = amount, ["Rank"] = 0 };
					GrantReward(account, reward);
					rewards.Add(reward);
				}
				JsonObject mapState = MapStateData(account);
				mapState["MapState"][battleId] = Wins(account, battleId) + 1;
				mapState["BattleRating"][battleId] = Math.Max(Protocol.AsLong(mapState["BattleRating"][battleId]), stars);
			}
			long xp = Protocol.AsLong(battle["XP"]) * times;
			AddPlayerXP(account, xp);
			long levels = 0;
			foreach (string hero in heroes)
			{
				JsonObject owned = OwnedHero(account, hero);
				levels += owned == null ? 0 : AddHeroXP(account, owned, xp);
			}
			MissionEvent(account, "WinBattle", times, false, serverNow);
			AllianceMissionEvent(account, "WinBattle", times, serverNow);
			MissionEvent(account, "LevelUpHero", levels, false, serverNow);
			return rewards;
		}

		private static JsonObject BattleResult(JsonObject instance, string battleId, bool conquered, JsonArray rewards)
		{
			return new JsonObject
			{
				["Rewards"] = rewards,
				["Conquered"] = conquered,
				["ScriptedBattleID"] = battleId,
				["IsPVP"] = false,
				["IsSurvivalMode"] = false,
				["MatchmakingBand"] = string.Empty,
				["CampaignId"] = (string)instance["CampaignId"],
				["MapId"] = (string)instance["MapId"],
				["NodeId"] = (string)instance["NodeId"]
			};
		}

		/// <summary>
		/// Adds player XP; each level's XPtoLevel (HeroLevelCost PlayerLevel rows:
		/// [maxHeroLevel, ..., totalXP, XPtoLevel]) passed raises the level, up to the last row, and
		/// the user's "levelUp" says whether this did.
		/// </summary>
		private void AddPlayerXP(Account account, long xp)
		{
			JsonObject profile = Profile(account);
			JsonArray levels = _content.GameData("HeroLevelCost")?["PlayerLevel"] as JsonArray ?? new JsonArray();
			long level = Math.Max(1, Protocol.AsLong(profile["Level"]));
			long total = Protocol.AsLong(profile["XP"]) + xp;
			bool leveledUp = false;
			while (level < levels.Count && total >= Protocol.AsLong(levels[(int)level - 1][6]))
			{
				total -= Protocol.AsLong(levels[(int)level - 1][6]);
				level++;
				leveledUp = true;
			}
			profile["Level"] = level;
			profile["XP"] = total;
			account.User["levelUp"] = leveledUp;
		}

		private long Wins(Account account, string battleId)
		{
			return Protocol.AsLong(MapStateData(account)["MapState"][battleId]);
		}

		private static JsonObject MapStateData(Account account)
		{
			JsonObject state = account.User["MapStateData"] as JsonObject;
			if (state == null)
			{
				state = new JsonObject();
				account.User["MapStateData"] = state;
			}
			foreach (string part in new[] { "MapState", "Expiration", "BattleRating" })
			{
				if (!(state[part] is JsonObject))
				{
					state[part] = new JsonObject();
				}
			}
			return state;
		}

		/// <summary>A counter of the battle or map for today (started again on a new UTC day).</summary>
		private static JsonObject Counter(Account account, string kind, string id, long serverNow, Func<JsonObject> fresh)
		{
			JsonObject counters = account.User["BattleCounters"] as JsonObject;
			if (counters == null)
			{
				counters = new JsonObject();
				account.User["BattleCounters"] = counters;
			}
			JsonObject ofKind = counters[kind] as JsonObject;
			if (ofKind == null)
			{
				ofKind = new JsonObject();
				counters[kind] = ofKind;
			}
			JsonObject counter = ofKind[id] as JsonObject;
			long today = serverNow / SecondsPerDay;
			if (counter == null || Protocol.AsLong(counter["Day"]) != today)
			{
				counter = fresh();
				counter["Day"] = today;
				ofKind[id] = counter;
			}
			return counter;
		}

		private static JsonObject BattleCounter(Account account, string battleId, long serverNow)
		{
			return Counter(account, "Battles", battleId, serverNow, () => new JsonObject { ["BattleFought"] = 0, ["RefreshCount"] = 0 });
		}

		private static JsonObject MapCounter(Account account, string mapSetId, long serverNow)
		{
			return Counter(account, "Maps", mapSetId, serverNow, () => new JsonObject { ["DailyBattlesFought"] = 0, ["CooldownEndTime"] = 0, ["ResetCount"] = 0 });
		}

		private static JsonObject BattleCounterReply(string battleId, JsonObject counter)
		{
			return new JsonObject { ["BattleInstanceID"] = battleId, ["RefreshCount"] = Protocol.AsLong(counter["RefreshCount"]), ["BattleFought"] = Protocol.AsLong(counter["BattleFought"]) };
		}

		private static JsonObject MapCounterReply(string mapSetId, JsonObject counter)
		{
			return new JsonObject
			{
				["MapSetId"] = mapSetId,
				["DailyBattlesFought"] = Protocol.AsLong(counter["DailyBattlesFought"]),
				["CooldownEndTime"] = Protocol.AsLong(counter["CooldownEndTime"]),
				["ResetCount"] = Protocol.AsLong(counter["ResetCount"])
			};
		}

		/// <summary>A cost of Data/GameData/Costs.json ({currency type: amount}) times n; none for no id.</summary>
		private Dictionary<string, long> CostOf(string costId, int times)
		{
			var cost = new Dictionary<string, long>();
			JsonObject entry = string.IsNullOrEmpty(costId) ? null : _content.GameData("Costs")?[costId.ToLowerInvariant()] as JsonObject;
			foreach (var c in entry ?? new JsonObject())
			{
				cost[c.Key] = Protocol.AsLong(c.Value) * times;
			}
			return cost;
		}

		private string PayCost(Account account, string costId, int times)
		{
			return Pay(account, CostOf(costId, times));
		}

		private string PayCurrency(Account account, string currency, long amount)
		{
			return string.IsNullOrEmpty(currency) ? null : Pay(account, new Dictionary<string, long> { [currency] = amount });
		}

		/// <summary>Takes the amounts from the player's currencies if all can be paid; else names what is short.</summary>
		private string Pay(Account account, Dictionary<string, long> cost)
		{
			JsonObject currencies = (JsonObject)Profile(account)["Currencies"];
			foreach (var c in cost)
			{
				string type = _content.CurrencyType(c.Key) ?? c.Key;
				if (Protocol.AsLong(currencies[type]) < c.Value)
				{
					return "insufficient_" + type;
				}
			}
			foreach (var c in cost)
			{
				string type = _content.CurrencyType(c.Key) ?? c.Key;
				currencies[type] = Protocol.AsLong(currencies[type]) - c.Value;
			}
			return null;
		}

		private static JsonObject Failed(long serverNow, string error)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["error"] = error };
			return reply;
		}
		#endregion
	}
}
