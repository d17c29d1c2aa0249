// Stand-in for the game's server: the store (soft-currency purchases, real-money purchases for a billing receipt, paid refreshes, pack look-ins),
// the daily drip, missions moved on by what the player does and their collection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed partial class TransactionService
	{
		private void AddStoreAndRewardsHandlers()
		{
			Add("StoreController/PurchaseProduct", PurchaseProduct, true);
			Add("StoreController/RefreshOffers", RefreshStoreOffers, true);
			Add("StoreController/SetSeenStoreToday", SetSeenStoreToday, true);
			Add("StoreController/GetPackLookInById", GetPackLookInById, true);
			Add("DailyDripController/CollectDailyDrip", CollectDailyDrip, true);
			Add("AchievementController/CollectMission", CollectMission, true);
		}

		#region Store
		/// <summary>
		/// Body {"offerId", "costs": {currency: amount}}: buys a soft-currency offer. The costs sent
		/// must be the offer's, the player must afford them and be under its purchase limit. Offers
		/// with an IAPPackageId are paid through the platform's billing: the body then carries
		/// {"offerId", "receipt", "signature"}, and the offer is given only for a receipt of a paid
		/// purchase (purchaseState 0) of that product whose order was not given before. A pack
		/// (offer with "LookInRewards") gives one reward drawn from each of its panels; other offers
		/// give their "Rewards"; an offer of a special offer is kept in that special offer's purchases.
		/// Replies the rewards given, as an array.
		/// </summary>
		private JsonObject PurchaseProduct(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			string id = (string)body["offerId"];
			JsonObject offer = _players.StoreOffers.OfType<JsonObject>().FirstOrDefault(o => (string)o["id"] == id);
			JsonObject profile = Profile(account);
			JsonObject purchased = (JsonObject)profile["OffersPurchased"];
			JsonObject cost = offer?["costs"] as JsonObject ?? new JsonObject();
			JsonObject asked = body["costs"] as JsonObject ?? new JsonObject();

			string error = null;
			if (offer == null) error = "no_such_offer";
			else if (!string.IsNullOrEmpty((string)offer["IAPPackageId"])) error = TakeReceipt(profile, (string)offer["IAPPackageId"], (string)body["receipt"]);
			else if (Protocol.AsLong(offer["PurchaseLimit"]) > 0 && Protocol.AsLong(purchased[id]) >= Protocol.AsLong(offer["PurchaseLimit"])) error = "purchase_limit_reached";
			else if (cost.Count != asked.Count || cost.Any(c => Protocol.AsLong(asked[c.Key]) != Protocol.AsLong(c.Value))) error = "cost_changed";
			else error = TakeCost(profile, cost);
			if (error != null)
			{
				return Protocol.Error(400, error, serverNow);
			}

			var given = new JsonArray();
			if (offer["LookInRewards"] is JsonArray panels)
			{
				foreach (JsonArray panel in panels.OfType<JsonArray>())
				{
					given.Add(panel[_random.Next(panel.Count)].DeepClone());
				}
			}
			else
			{
				foreach (JsonNode reward in (JsonArray)offer["Rewards"])
				{
					given.Add(reward.DeepClone());
				}
			}
			foreach (JsonObject reward in given.OfType<JsonObject>())
			{
				GrantReward(account, reward);
			}
			purchased[id] = Protocol.AsLong(purchased[id]) + 1;
			string specialOffer = (string)offer["SpecialOfferId"];
			if (specialOffer != null && account.User["SpecialOfferData"]?[specialOffer]?["purchases"] is JsonArray specialPurchases)
			{
				specialPurchases.Add(id);
			}
			Changed(account);

			reply["result"] = given;
			return reply;
		}

		/// <summary>
		/// Checks a billing receipt ({"orderId", "productId", "purchaseState", ...}) for the product
		/// and keeps its order in ProfileData.IAPOrders so that it is given once. Null when good.
		/// </summary>
		private static string TakeReceipt(JsonObject profile, string productId, string receipt)
		{
			JsonObject paid = null;
			try { paid = string.IsNullOrEmpty(receipt) ? null : JsonNode.Parse(receipt) as JsonObject; }
			catch (System.Text.Json.JsonException) { }
			if (paid == null) return "offer_needs_billing";
			if ((string)paid["productId"] != productId || Protocol.AsLong(paid["purchaseState"]) != 0 || string.IsNullOrEmpty((string)paid["orderId"])) return "receipt_invalid";
			if (!(profile["IAPOrders"] is JsonArray orders)) profile["IAPOrders"] = orders = new JsonArray();
			if (orders.Any(o => (string)o == (string)paid["orderId"])) return "receipt_already_used";
			orders.Add((string)paid["orderId"]);
			return null;
		}

		/// <summary>
		/// Body {"Tab", "Cost": {currency: amount}}: a paid refresh of a store tab. The cost is the
		/// tab's tier in Data/GameData/StoreRefreshes.json for the player's refresh count so far
		/// (the last tier repeats); it is taken and the count goes up. Replies the offers.
		/// </summary>
		private JsonObject RefreshStoreOffers(Account account, JsonObject body, long serverNow)
		{
			string tab = (string)body["Tab"];
			JsonArray tiers = tab != null ? _content.GameData("StoreRefreshes")?[tab] as JsonArray : null;
			if (tiers == null || tiers.Count == 0)
			{
				return Protocol.Error(400, "no_refresh_for_tab", serverNow);
			}
			JsonObject profile = Profile(account);
			JsonObject refreshes = profile["StoreRefreshData"] as JsonObject;
			if (refreshes == null)
			{
				refreshes = new JsonObject();
				profile["StoreRefreshData"] = refreshes;
			}
			long count = Protocol.AsLong(refreshes[tab]);
			JsonNode tier = tiers[(int)Math.Min(count, tiers.Count - 1)];
			var cost = new JsonObject { [_content.CurrencyType((string)tier["CurrencyId"]) ?? (string)tier["CurrencyId"]] = Protocol.AsLong(tier["CurrencyValue"]) };
			JsonObject asked = body["Cost"] as JsonObject ?? new JsonObject();

			string error = cost.Count != asked.Count || cost.Any(c => Protocol.AsLong(asked[c.Key]) != Protocol.AsLong(c.Value))
				? "cost_changed" : TakeCost(profile, cost);
			if (error != null)
			{
				return Protocol.Error(400, error, serverNow);
			}
			refreshes[tab] = count + 1;
			Changed(account);
			return GetOffers(account, body, serverNow);
		}

		/// <summary>
		/// Marks that the player opened the store today (ProfileData.SeenStoreToday; the day it was
		/// set is kept so that it reads false again on a later UTC day).
		/// </summary>
		private JsonObject SetSeenStoreToday(Account account, JsonObject body, long serverNow)
		{
			JsonObject profile = Profile(account);
			string day = DateTimeOffset.FromUnixTimeSeconds(serverNow).UtcDateTime.ToString("yyyy-MM-dd");
			if ((string)profile["SeenStoreDay"] != day || profile["SeenStoreToday"] == null || !(bool)profile["SeenStoreToday"])
			{
				profile["SeenStoreToday"] = true;
				profile["SeenStoreDay"] = day;
				Changed(account);
			}
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["SeenStoreToday"] = true };
			return reply;
		}

		/// <summary>
		/// Body {"id"}: what a pack may hold, as one array of rewards per panel.
		/// </summary>
		private JsonObject GetPackLookInById(Account account, JsonObject body, long serverNow)
		{
			string id = (string)body["id"];
			JsonObject offer = _players.StoreOffers.OfType<JsonObject>().FirstOrDefault(o => (string)o["id"] == id);
			if (offer == null || !(offer["LookInRewards"] is JsonArray panels))
			{
				return Protocol.Error(404, "no_look_in_for_offer", serverNow);
			}
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = panels.DeepClone();
			return reply;
		}

		/// <summary>
		/// Takes the cost from the player's currencies, or answers "insufficient_X" and takes nothing.
		/// </summary>
		private static string TakeCost(JsonObject profile, JsonObject cost)
		{
			JsonObject currencies = (JsonObject)profile["Currencies"];
			foreach (var c in cost)
			{
				if (Protocol.AsLong(currencies[c.Key]) < Protocol.AsLong(c.Value))
				{
					return "insufficient_" + c.Key;
				}
			}
			foreach (var c in cost)
			{
				currencies[c.Key] = Protocol.AsLong(currencies[c.Key]) - Protocol.AsLong(c.Value);
			}
			return null;
		}
		#endregion

		#region Daily drip
		/// <summary>
		/// Body {"Currency"}: pays out the drip (Data/GameData/DailyDrip.json): after the cooldown
		/// since the last collection it fills FillRate an hour up to MaxAmount. Nothing to collect
		/// (still resting, or under one unit) is refused. The collection time is kept in the
		/// player's "DailyDrip" section; replies {currency: amount paid}.
		/// </summary>
		private JsonObject CollectDailyDrip(Account account, JsonObject body, long serverNow)
		{
			JsonNode tuning = _content.GameData("DailyDrip");
			string currency = (string)tuning?["Currency"];
			if (tuning == null || (string)body["Currency"] != currency)
			{
				return Protocol.Error(400, "wrong_drip_currency", serverNow);
			}
			JsonObject drip = account.User["DailyDrip"] as JsonObject;
			if (drip == null)
			{
				drip = new JsonObject { ["LastCollected"] = 0L };
				account.User["DailyDrip"] = drip;
			}
			long filling = serverNow - (Protocol.AsLong(drip["LastCollected"]) + Protocol.AsLong(tuning["CooldownSeconds"]));
			long amount = filling <= 0 ? 0 : Math.Min(Protocol.AsLong(tuning["FillRate"]) * filling / 3600, Protocol.AsLong(tuning["MaxAmount"]));
			if (amount <= 0)
			{
				return Protocol.Error(400, "nothing_to_collect", serverNow);
			}

			JsonObject currencies = (JsonObject)Profile(account)["Currencies"];
			currencies[currency] = Protocol.AsLong(currencies[currency]) + amount;
			drip["LastCollected"] = serverNow;
			Changed(account);

			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { [currency] = amount };
			return reply;
		}
		#endregion

		#region Missions
		/// <summary>
		/// Moves on the goals of the player's active missions that count the event, as the Mission
		/// prototypes' goals name it ({"eventID", "count"}): "Login" (a sign-in), "WinBattle" (a battle
		/// won), "LevelUpHero" (a hero level gained), "OwnHero" (heroes owned, a total). A goal goes up
		/// by the amount, or to it for a total, no further than its count; a mission whose goals all
		/// reach their counts becomes Collectable.
		/// </summary>
		private void MissionEvent(Account account, string eventId, long amount, bool total, long serverNow)
		{
			if (!(account.User?["MissionData"] is JsonObject missions) || (amount <= 0 && !total))
			{
				return;
			}
			foreach (var entry in missions)
			{
				JsonArray goals = _content.Proto("Mission", entry.Key)?["goals"] as JsonArray;
				if (!(entry.Value is JsonObject mission) || goals == null || (string)mission["state"] != "Active" || !goals.Any(g => (string)g["eventID"] == eventId))
				{
					continue;
				}
				if (!(mission["storedGoalProgress"] is JsonArray progress))
				{
					mission["storedGoalProgress"] = progress = new JsonArray();
				}
				bool done = true;
				for (int i = 0; i < goals.Count; i++)
				{
					long count = Protocol.AsLong(goals[i]["count"]);
					long now = i < progress.Count ? Protocol.AsLong(progress[i]) : 0;
					if ((string)goals[i]["eventID"] == eventId)
					{
						now = Math.Min(count, total ? amount : now + amount);
					}
					if (i < progress.Count) progress[i] = now; else progress.Add(now);
					done &= now >= count;
				}
				if (done)
				{
					mission["state"] = "Collectable";
					mission["stateChangeTimestamp"] = serverNow;
				}
				Changed(account);
			}
		}

		/// <summary>
		/// Body {"id"}: collects a mission the player has finished (state Collectable in
		/// "MissionData"). Gives the rewards of its summary (ScriptedBattleRewards prototype named by
		/// rewardsSummaryProtoID) and its playerXPReward, and moves it to "MissionDataFinished".
		/// Replies the rewards given, as an array.
		/// </summary>
		private JsonObject CollectMission(Account account, JsonObject body, long serverNow)
		{
			string id = (string)body["id"];
			JsonObject missions = account.User["MissionData"] as JsonObject;
			JsonObject mission = id != null ? missions?[id] as JsonObject : null;
			JsonObject proto = _content.Proto("Mission", id);
			if (mission == null || proto == null || (string)mission["state"] != "Collectable")
			{
				return Protocol.Error(400, "mission_not_collectable", serverNow);
			}

			var given = new JsonArray();
			JsonObject summary = _content.Proto("ScriptedBattleRewards", (string)proto["rewardsSummaryProtoID"]);
			for (int i = 1; summary != null && summary["RewardType" + i] != null; i++)
			{
				var reward = new JsonObject
				{
					["Type"] = (string)summary["RewardType" + i],
					["ID"] = (string)summary["RewardId" + i],
					["Amount"] = Protocol.AsLong(summary["RewardAmount" + i]),
					["Rank"] = 0L
				};
				GrantReward(account, reward);
				given.Add(reward);
			}
			JsonObject profile = Profile(account);
			profile["XP"] = Protocol.AsLong(profile["XP"]) + Protocol.AsLong(proto["playerXPReward"]);

			missions.Remove(id);
			JsonArray finished = account.User["MissionDataFinished"] as JsonArray;
			if (finished == null)
			{
				finished = new JsonArray();
				account.User["MissionDataFinished"] = finished;
			}
			finished.Add(id);
			Changed(account);

			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = given;
			return reply;
		}
		#endregion
	}
}
