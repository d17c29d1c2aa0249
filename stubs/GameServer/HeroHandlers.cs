// Stand-in for the game's server: the hero transactions (XP items, gear, skill tree, rank-up and
// unlock), worked out from the player's state and the served content tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed partial class TransactionService
	{
		/// <summary>Registers the hero and PvP transactions; called once from the constructor.</summary>
		private void AddHeroAndPvPHandlers()
		{
			Add("InventoryController/ApplyXPItemsToHero", ApplyXPItemsToHero, true);
			Add("CharacterController/LevelUpGear", LevelUpGear, true);
			Add("CharacterController/LevelUpGearPiece", LevelUpGearPiece, true);
			Add("CharacterController/UpgradeMove", UpgradeMove, true);
			Add("CharacterController/RankUp", RankUp, true);
			AddPvPHandlers();
		}

		#region Hero actions
		/// <summary>
		/// Body {"CharacterId", "XPItems": {protoId: count}, "Cost"}: spends the items (and the cost)
		/// and adds their XP to the hero (the item's bonus when its damage type is the hero's), who
		/// levels up through the HeroLevel table up to the lower of the rank's and the player level's cap.
		/// </summary>
		private JsonObject ApplyXPItemsToHero(Account account, JsonObject body, long serverNow)
		{
			JsonObject hero = OwnedHero(account, (string)body["CharacterId"]);
			JsonObject items = body["XPItems"] as JsonObject ?? new JsonObject();
			JsonObject held = (JsonObject)account.User["InventoryData"]["XPItems"];
			if (hero == null)
			{
				return Failed(serverNow, "not_owned");
			}
			JsonObject heroProto = _content.Proto("Character", (string)hero["ProtoID"]);
			long xp = 0;
			foreach (var item in items)
			{
				long count = Protocol.AsLong(item.Value);
				if (count == 0)
				{
					// The client lists every item it holds, with 0 for those not in the cart.
					continue;
				}
				JsonObject proto = _content.Proto("XPItem", item.Key);
				if (proto == null || count < 0 || Protocol.AsLong(held[item.Key]) < count)
				{
					return Failed(serverNow, "not_enough_items");
				}
				long value = Protocol.AsLong(proto["XPValue"]);
				if (heroProto != null && proto["DamageType"] != null && (string)proto["DamageType"] == (string)heroProto["damageType"])
				{
					value += (long)Math.Round(value * (double)proto["DamageTypeBonus"]);
				}
				xp += value * count;
			}
			if (xp == 0 || !Pay(account, body["Cost"] as JsonObject))
			{
				return Failed(serverNow, "cannot_afford");
			}
			foreach (var item in items)
			{
				held[item.Key] = Protocol.AsLong(held[item.Key]) - Protocol.AsLong(item.Value);
			}
			long level = Math.Max(1, Protocol.AsLong(hero["Level"]));
			AddHeroXP(account, hero, xp);
			MissionEvent(account, "LevelUpHero", Protocol.AsLong(hero["Level"]) - level, false, serverNow);
			Changed(account);
			return Done(serverNow, new JsonObject { ["Level"] = hero["Level"]?.DeepClone(), ["XP"] = hero["XP"]?.DeepClone() });
		}

		/// <summary>
		/// Body {"CharacterId", "Cost"}: raises the hero's gear level when every piece is at the next
		/// level and the hero meets the GearLevel row [level, rank, HeroPoints cost] of that level.
		/// </summary>
		private JsonObject LevelUpGear(Account account, JsonObject body, long serverNow)
		{
			JsonObject hero = OwnedHero(account, (string)body["CharacterId"]);
			JsonArray levels = _content.GameData("GearLevel") as JsonArray;
			if (hero == null || levels == null)
			{
				return Failed(serverNow, "not_owned");
			}
			long next = Protocol.AsLong(hero["GearLevel"]) + 1;
			if (next > levels.Count)
			{
				return Failed(serverNow, "max_gear_level");
			}
			JsonArray row = (JsonArray)levels[(int)next - 1];
			JsonObject gear = Gear(account, hero);
			if (Protocol.AsLong(hero["Level"]) < Protocol.AsLong(row[0]) || Protocol.AsLong(hero["Rank"]) < Protocol.AsLong(row[1])
				|| gear.Any(g => Protocol.AsLong(g.Value) != next))
			{
				return Failed(serverNow, "requirements_not_met");
			}
			if (!Pay(account, new JsonObject { ["HeroPoints"] = Protocol.AsLong(row[2]) }))
			{
				return Failed(serverNow, "cannot_afford");
			}
			hero["GearLevel"] = next;
			Changed(account);
			return Done(serverNow, new JsonObject { ["GearLevel"] = next });
		}

		/// <summary>
		/// Body {"CharacterId", "GearProtoId", "Cost"}: levels one gear piece (at the hero's gear level)
		/// by spending its next rank's recipe materials and HeroPoints upgrade cost.
		/// </summary>
		private JsonObject LevelUpGearPiece(Account account, JsonObject body, long serverNow)
		{
			JsonObject hero = OwnedHero(account, (string)body["CharacterId"]);
			string pieceId = (string)body["GearProtoId"];
			if (hero == null)
			{
				return Failed(serverNow, "not_owned");
			}
			JsonObject gear = Gear(account, hero);
			JsonObject proto = _content.Proto("Gear", pieceId);
			if (proto == null || !gear.ContainsKey(pieceId))
			{
				return Failed(serverNow, "no_such_gear");
			}
			long level = Protocol.AsLong(gear[pieceId]);
			JsonArray ranks = proto["ranks"] as JsonArray ?? new JsonArray();
			if (level >= ranks.Count || level != Protocol.AsLong(hero["GearLevel"]))
			{
				return Failed(serverNow, "requirements_not_met");
			}
			JsonObject rank = (JsonObject)ranks[(int)level];
			JsonArray recipe = rank["recipe"] as JsonArray ?? new JsonArray();
			JsonArray materials = (JsonArray)account.User["InventoryData"]["GearMaterials"];
			foreach (JsonObject line in recipe.OfType<JsonObject>())
			{
				if (MaterialCount(materials, (string)line["ID"], Protocol.AsLong(line["Rank"])) < Protocol.AsLong(line["Amount"]))
				{
					return Failed(serverNow, "not_enough_materials");
				}
			}
			if (!Pay(account, new JsonObject { ["HeroPoints"] = Protocol.AsLong(rank["upgradeCost"]) }))
			{
				return Failed(serverNow, "cannot_afford");
			}
			foreach (JsonObject line in recipe.OfType<JsonObject>())
			{
				TakeMaterial(materials, (string)line["ID"], Protocol.AsLong(line["Rank"]), Protocol.AsLong(line["Amount"]));
			}
			gear[pieceId] = level + 1;
			Changed(account);
			return Done(serverNow, new JsonObject { ["GearProtoId"] = pieceId, ["Level"] = level + 1 });
		}

		/// <summary>
		/// Body {"CharacterId", "MoveId", "UpgradeLevel", "IsAscensionUpgrade", "Cost"}: one step up a
		/// move's common (or ascension) track: the level must be the next one of the move's upgrades in the
		/// Moves table, the hero must meet its requirements, and its currency and material costs are paid.
		/// </summary>
		private JsonObject UpgradeMove(Account account, JsonObject body, long serverNow)
		{
			JsonObject hero = OwnedHero(account, (string)body["CharacterId"]);
			string moveId = (string)body["MoveId"];
			long level = Protocol.AsLong(body["UpgradeLevel"]);
			bool ascension = body["IsAscensionUpgrade"] != null && (bool)body["IsAscensionUpgrade"];
			if (hero == null || string.IsNullOrEmpty(moveId))
			{
				return Failed(serverNow, "not_owned");
			}
			JsonArray upgrades = hero["MoveUpgrades"] as JsonArray;
			if (upgrades == null)
			{
				hero["MoveUpgrades"] = upgrades = new JsonArray();
			}
			JsonObject move = upgrades.OfType<JsonObject>().FirstOrDefault(m => (string)m["MoveId"] == moveId);
			string track = ascension ? "AscensionLevel" : "CommonLevel";
			long current = move == null ? 0 : Protocol.AsLong(move[track]);
			JsonObject moveData = (_content.GameData("Moves") as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(m => (string)m["Id"] == moveId);
			JsonArray steps = moveData?[ascension ? "AscensionUpgrades" : "CommonUpgrades"] as JsonArray ?? new JsonArray();
			if (level != current + 1 || level > steps.Count)
			{
				return Failed(serverNow, "not_next_level");
			}
			JsonObject step = (JsonObject)steps[(int)level - 1];
			JsonArray materials = (JsonArray)account.User["InventoryData"]["GearMaterials"];
			JsonArray materialCosts = step["MaterialCosts"] as JsonArray ?? new JsonArray();
			if (Protocol.AsLong(hero["Level"]) < Protocol.AsLong(step["LevelReq"]) || Protocol.AsLong(hero["GearLevel"]) < Protocol.AsLong(step["GearReq"])
				|| Protocol.AsLong(hero["Rank"]) < Protocol.AsLong(step["RankReq"]) || Protocol.AsLong(hero["AscendedTalentPoints"]) < Protocol.AsLong(step["AscendedPointsCost"]))
			{
				return Failed(serverNow, "requirements_not_met");
			}
			if (materialCosts.OfType<JsonObject>().Any(c => MaterialCount(materials, (string)c["Id"], 0) < Protocol.AsLong(c["Amount"])))
			{
				return Failed(serverNow, "not_enough_materials");
			}
			var cost = new JsonObject();
			foreach (JsonObject c in (step["CurrencyCosts"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
			{
				cost[(string)c["Id"]] = Protocol.AsLong(cost[(string)c["Id"]]) + Protocol.AsLong(c["Amount"]);
			}
			if (!Pay(account, cost))
			{
				return Failed(serverNow, "cannot_afford");
			}
			foreach (JsonObject c in materialCosts.OfType<JsonObject>())
			{
				TakeMaterial(materials, (string)c["Id"], 0, Protocol.AsLong(c["Amount"]));
			}
			if (move == null)
			{
				move = new JsonObject { ["MoveId"] = moveId, ["CommonLevel"] = 0L, ["AscensionLevel"] = 0L };
				upgrades.Add(move);
			}
			move[track] = level;
			Changed(account);
			return Done(serverNow, new JsonObject { ["MoveId"] = moveId, [track] = level });
		}

		/// <summary>
		/// Body {"CharacterProtoId", "Cost"}: spends the HeroStats row's rank-up shards and currency
		/// for the hero's rank and raises the rank (resetting XP, lifting the level to the rank's
		/// minimum). A hero not owned yet is at rank 0, and ranking it up unlocks it.
		/// </summary>
		private JsonObject RankUp(Account account, JsonObject body, long serverNow)
		{
			string protoId = (string)body["CharacterProtoId"];
			JsonArray stats = (_content.GameData("HeroStats") as JsonObject)?[protoId ?? string.Empty] as JsonArray;
			if (stats == null)
			{
				return Failed(serverNow, "no_such_hero");
			}
			JsonObject hero = OwnedHero(account, protoId);
			long rank = hero == null ? 0 : Protocol.AsLong(hero["Rank"]);
			if (rank + 1 >= stats.Count)
			{
				return Failed(serverNow, "max_rank");
			}
			JsonObject row = (JsonObject)stats[(int)rank];
			string shard = (string)row["RankUpItem"];
			long shards = Protocol.AsLong(row["RankUpItemQty"]);
			JsonObject heldShards = (JsonObject)account.User["InventoryData"]["Shards"];
			if (!string.IsNullOrEmpty(shard) && Protocol.AsLong(heldShards[shard]) < shards)
			{
				return Failed(serverNow, "not_enough_shards");
			}
			string currency = _content.CurrencyType((string)row["RankUpCurrency"]) ?? "HeroPoints";
			if (!Pay(account, new JsonObject { [currency] = Protocol.AsLong(row["RankUpCost"]) }))
			{
				return Failed(serverNow, "cannot_afford");
			}
			if (!string.IsNullOrEmpty(shard))
			{
				heldShards[shard] = Protocol.AsLong(heldShards[shard]) - shards;
			}
			if (hero == null)
			{
				hero = NewHero(protoId, serverNow);
				((JsonArray)account.User["CharacterData"]["OwnedCharacters"]).Add(hero);
				MissionEvent(account, "OwnHero", ((JsonArray)account.User["CharacterData"]["OwnedCharacters"]).Count, true, serverNow);
			}
			hero["Rank"] = rank + 1;
			hero["XP"] = 0L;
			long minLevel = Protocol.AsLong(((JsonObject)stats[(int)rank + 1])["MinLevel"]);
			if (Protocol.AsLong(hero["Level"]) < minLevel)
			{
				hero["Level"] = minLevel;
			}
			Changed(account);
			return Done(serverNow, new JsonObject { ["CharacterProtoId"] = protoId, ["Rank"] = rank + 1 });
		}
		#endregion

		#region Hero helpers
		/// <summary>A level-1, rank-0 hero of the prototype, wearing its CharacterGear pieces at level 0.</summary>
		private JsonObject NewHero(string protoId, long serverNow)
		{
			var gear = new JsonObject();
			foreach (JsonNode piece in (_content.GameData("CharacterGear") as JsonObject)?[protoId] as JsonArray ?? new JsonArray())
			{
				gear[(string)piece] = 0L;
			}
			return new JsonObject
			{
				["ID"] = protoId, ["ProtoID"] = protoId, ["Rank"] = 0L, ["XP"] = 0L, ["Level"] = 1L, ["Gear"] = gear,
				["GearLevel"] = 0L, ["AscendedTalentPoints"] = 0L, ["LastUpdated"] = serverNow, ["LastBattle"] = 0L,
				["MoveUpgrades"] = new JsonArray(), ["TrainedAbilities"] = new JsonArray()
			};
		}

		/// <summary>The player's hero with this id (or prototype id); null when not owned.</summary>
		private static JsonObject OwnedHero(Account account, string id)
		{
			JsonArray owned = account.User["CharacterData"]["OwnedCharacters"] as JsonArray ?? new JsonArray();
			return owned.OfType<JsonObject>().FirstOrDefault(c => (string)c["ID"] == id)
				?? owned.OfType<JsonObject>().FirstOrDefault(c => string.Equals((string)c["ProtoID"], id, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The hero's gear pieces {protoId: level}; a hero stored without them gets the CharacterGear pieces.</summary>
		private JsonObject Gear(Account account, JsonObject hero)
		{
			JsonObject gear = hero["Gear"] as JsonObject;
			if (gear == null || gear.Count == 0)
			{
				gear = (JsonObject)NewHero((string)hero["ProtoID"], 0)["Gear"].DeepClone();
				hero["Gear"] = gear;
			}
			return gear;
		}

		/// <summary>
		/// Adds XP and levels the hero up as the HeroLevel table allows, up to the lower of its rank's
		/// MaxLevel (HeroStats) and the player level's cap, where the XP over the cap is dropped.
		/// Returns the levels gained.
		/// </summary>
		private long AddHeroXP(Account account, JsonObject hero, long xp)
		{
			JsonArray levels = (JsonArray)_content.GameData("HeroLevelCost")["HeroLevel"];
			JsonArray playerLevels = (JsonArray)_content.GameData("HeroLevelCost")["PlayerLevel"];
			long playerLevel = Math.Max(1, Protocol.AsLong(Profile(account)["Level"]));
			long cap = Protocol.AsLong(playerLevels[(int)Math.Min(playerLevel, playerLevels.Count) - 1][0]);
			JsonArray stats = (_content.GameData("HeroStats") as JsonObject)?[(string)hero["ProtoID"]] as JsonArray;
			long rank = Protocol.AsLong(hero["Rank"]);
			if (stats != null && rank < stats.Count)
			{
				cap = Math.Min(cap, Protocol.AsLong(stats[(int)rank]["MaxLevel"]));
			}

			long level = Math.Max(1, Protocol.AsLong(hero["Level"]));
			long held = Protocol.AsLong(hero["XP"]) + xp;
			long toNext = level <= levels.Count ? Protocol.AsLong(levels[(int)level - 1][1]) : 0;
			while (toNext != 0 && held >= toNext && level < cap)
			{
				held -= toNext;
				level++;
				toNext = level <= levels.Count ? Protocol.AsLong(levels[(int)level - 1][1]) : 0;
			}
			if (level == cap && held > toNext)
			{
				held = 0;
			}
			long gained = level - Math.Max(1, Protocol.AsLong(hero["Level"]));
			hero["Level"] = level;
			hero["XP"] = held;
			return gained;
		}

		/// <summary>Takes the currencies {type: amount} if the player has them all; false (and nothing taken) otherwise.</summary>
		private bool Pay(Account account, JsonObject cost)
		{
			JsonObject currencies = (JsonObject)Profile(account)["Currencies"];
			if (cost == null)
			{
				return true;
			}
			if (cost.Any(c => Protocol.AsLong(c.Value) < 0 || Protocol.AsLong(currencies[c.Key]) < Protocol.AsLong(c.Value)))
			{
				return false;
			}
			foreach (var c in cost.ToList())
			{
				currencies[c.Key] = Protocol.AsLong(currencies[c.Key]) - Protocol.AsLong(c.Value);
			}
			return true;
		}

		private static long MaterialCount(JsonArray materials, string id, long rank)
		{
			JsonObject held = materials.OfType<JsonObject>().FirstOrDefault(m => (string)m["ID"] == id && Protocol.AsLong(m["RK"]) == rank);
			return held == null ? 0 : Protocol.AsLong(held["NUM"]);
		}

		private static void TakeMaterial(JsonArray materials, string id, long rank, long amount)
		{
			JsonObject held = materials.OfType<JsonObject>().First(m => (string)m["ID"] == id && Protocol.AsLong(m["RK"]) == rank);
			held["NUM"] = Protocol.AsLong(held["NUM"]) - amount;
		}

		private static JsonObject Done(long serverNow, JsonObject result)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = result;
			return reply;
		}
		#endregion
	}
}
