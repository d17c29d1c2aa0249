// Stand-in for the game's server: the transaction service (controller/action requests).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// Answers POST /transaction bodies {"controller", "action", ...} from the account's state.
	/// Replies {"code", "serverNow", "result", "user"?, "extra"}; "user" is sent whenever the
	/// action changed the player's state, and the client reloads its profile from it.
	/// </summary>
	public sealed partial class TransactionService
	{
		private delegate JsonObject Handler(Account account, JsonObject body, long serverNow);

		private readonly AccountStore _accounts;
		private readonly ContentStore _content;
		private readonly PlayerStateFactory _players;
		private readonly Dictionary<string, Handler> _handlers = new Dictionary<string, Handler>();
		private readonly HashSet<string> _withoutAuth = new HashSet<string>();
		private readonly List<JsonObject> _anonymousErrors = new List<JsonObject>();
		private readonly Random _random;

		public TransactionService(AccountStore accounts, ContentStore content, PlayerStateFactory players)
		{
			_accounts = accounts;
			_content = content;
			_players = players;
			_random = new Random();

			Add("UserController/GetTransactionBuildVersion", GetTransactionBuildVersion, false);
			Add("UnhandledExceptionController/OnError", OnError, false);
			Add("UserController/UserInit", UserInit, true);
			Add("StoreController/GetOffers", GetOffers, true);
			Add("AchievementController/GetAchievements", GetAchievements, true);
			Add("AchievementController/UnlockAchievement", UnlockAchievement, true);
			Add("WatchtowerController/UnlockRoom", UnlockRoom, true);
			Add("WatchtowerController/GetWatchtowerBadgingInfo", GetWatchtowerBadgingInfo, true);
			Add("UserController/MarkAsSeen", MarkAsSeen, true);
			Add("UserController/SetName", SetName, true);
			Add("UserController/SetRateMe", SetRateMe, true);
			Add("UserController/InspectProfile", InspectProfile, true);
			Add("UserController/DORMEDORSignUp", AccountSignUp, true);
			Add("UserController/DORMEDORLogin", AccountLogin, true);
			Add("AuthController/GetConflictInfo", GetConflictInfo, true);
			Add("LoginRewardController/UpdateUser", LoginRewardUpdateUser, true);
			Add("SuperteamsController/UpdateSuperteams", UpdateSuperteams, true);
			Add("InboxController/GetMessages", GetMessages, true);
			Add("DailySpinController/GetDailySpinInfo", GetDailySpinInfo, true);
			Add("DailySpinController/SpinRewards", SpinRewards, true);
			Add("InboxController/ClaimMessage", ClaimMessage, true);
			Add("InboxController/SetMessageSeenStates", SetMessageSeenStates, true);
			Add("SuperteamsController/RenameSuperteam", RenameSuperteam, true);
			Add("LoginRewardController/CollectDailyLoginBonus", CollectDailyLoginBonus, true);
			AddBattleHandlers();
			AddHeroAndPvPHandlers();
			AddStoreAndRewardsHandlers();
			AddAllianceHandlers();
			AddChatAndOptionsHandlers();
		}

		/// <summary>The settings of the run (the host sets it); the client version gates are read from it.</summary>
		public ServerOptions Options { get; set; }

		/// <summary>
		/// A hash of the served action names: it changes whenever the set of transactions does.
		/// </summary>
		public string TransactionVersion
		{
			get
			{
				string names = string.Join(",", _handlers.Keys.OrderBy(k => k, StringComparer.Ordinal));
				return Fnv32(names).ToString();
			}
		}

		public IReadOnlyList<JsonObject> AnonymousErrors { get { return _anonymousErrors; } }

		/// <summary>
		/// Runs one transaction. Unknown actions answer 404; actions that need a session answer 401
		/// unless the auth-user-key and auth-token headers name an account and its current token.
		/// </summary>
		public JsonObject Handle(JsonObject body, string accountId, string token, string deviceUuid, long serverNow)
		{
			// The game's requests and a test's own (another player's client) take turns on the state.
			lock (_handlers)
			{
				return Run(body, accountId, token, deviceUuid, serverNow);
			}
		}

		private JsonObject Run(JsonObject body, string accountId, string token, string deviceUuid, long serverNow)
		{
			string controller = (string)body["controller"];
			string action = (string)body["action"];
			string key = controller + "/" + action;

			Handler handler;
			if (!_handlers.TryGetValue(key, out handler))
			{
				return Protocol.Error(404, "no such transaction: " + key, serverNow);
			}

			Account account = _accounts.Authenticate(accountId, token);
			if (account == null && !_withoutAuth.Contains(key))
			{
				return Protocol.Error(401, "not signed in, or signed in elsewhere", serverNow);
			}

			if (account != null && key == "UserController/UserInit")
			{
				_accounts.Resolve(deviceUuid, account);
			}

			int versionBefore = account == null ? 0 : account.Version;
			JsonObject reply = handler(account, body, serverNow);

			if (account != null && account.User != null && (account.Version != versionBefore || key == "UserController/UserInit"))
			{
				reply["user"] = account.User.DeepClone();
			}
			if (reply["extra"] == null)
			{
				reply["extra"] = new JsonObject();
			}
			Gate(body, (JsonObject)reply["extra"]);
			return reply;
		}

		#region Actions
		private JsonObject GetTransactionBuildVersion(Account account, JsonObject body, long serverNow)
		{
			// The platform version is the client build that asked; the client only needs it to be
			// set and keeps it with the others.
			string platformVersion = body["GateVersion"] != null ? body["GateVersion"].ToString() : "0";
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject
			{
				["AssetVersion"] = _content.AssetVersion,
				["DataVersion"] = _content.DataVersion,
				["TransactionVersion"] = TransactionVersion,
				["PlatformVersion"] = platformVersion,
				["AssetProtocol"] = "http",
				["DataProtocol"] = "http"
			};
			Gate(body, (JsonObject)reply["result"]);
			return reply;
		}

		/// <summary>
		/// The update gate for the client build that asked (its "GateVersion"): older than the
		/// minimum client version it gets "HardGate", older than the latest "SoftGate", each the
		/// page to update from. Without those settings nothing is gated.
		/// </summary>
		private void Gate(JsonObject body, JsonObject into)
		{
			string build = body["GateVersion"]?.ToString();
			if (Older(build, Options?.MinimumClientVersion))
			{
				into["HardGate"] = Options.UpdateUrl;
			}
			else if (Older(build, Options?.LatestClientVersion))
			{
				into["SoftGate"] = Options.UpdateUrl;
			}
		}

		/// <summary>True when the dotted build number is below the other, part by part ("9" &lt; "10").</summary>
		private static bool Older(string build, string than)
		{
			if (string.IsNullOrEmpty(build) || string.IsNullOrEmpty(than))
			{
				return false;
			}
			string[] a = build.Split('.'), b = than.Split('.');
			for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
			{
				long x = i < a.Length && long.TryParse(a[i], out long p) ? p : 0;
				long y = i < b.Length && long.TryParse(b[i], out long q) ? q : 0;
				if (x != y)
				{
					return x < y;
				}
			}
			return false;
		}

		/// <summary>
		/// Keeps the report with the account that sent it (or with the anonymous ones before login).
		/// </summary>
		private JsonObject OnError(Account account, JsonObject body, long serverNow)
		{
			JsonObject report = (JsonObject)body.DeepClone();
			report["receivedAt"] = serverNow;
			if (account != null)
			{
				account.ReportedErrors.Add(report);
			}
			else
			{
				_anonymousErrors.Add(report);
			}
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["logged"] = true };
			return reply;
		}

		/// <summary>
		/// A new account gets a new player's state, named after the profileName sent (the social
		/// user name) or after its id; later UserInits return the state as it now is.
		/// </summary>
		private JsonObject UserInit(Account account, JsonObject body, long serverNow)
		{
			if (account.User == null)
			{
				string name = (string)body["profileName"];
				if (string.IsNullOrEmpty(name))
				{
					name = "Player " + account.Id;
				}
				account.User = _players.CreateNewPlayer(account.Id, name, serverNow);
				account.Version = 1;
			}
			MissionEvent(account, "Login", 1, false, serverNow);
			MissionEvent(account, "OwnHero", ((JsonArray)account.User["CharacterData"]["OwnedCharacters"]).Count, true, serverNow);
			account.User["Meta"]["Version"] = account.Version;
			// The profile carries the player's login bonus state as of this sign-in.
			LoginRewardState(account, serverNow);

			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["globalConfigs"] = _players.GlobalConfigs.DeepClone() };
			return reply;
		}

		/// <summary>
		/// The store offers that the player has not bought to its limit; with none configured the
		/// list is empty and the client skips billing.
		/// </summary>
		private JsonObject GetOffers(Account account, JsonObject body, long serverNow)
		{
			var offers = new JsonArray();
			JsonObject purchased = account.User != null ? account.User["ProfileData"]["OffersPurchased"] as JsonObject : null;
			foreach (JsonObject offer in _players.StoreOffers)
			{
				string id = (string)offer["id"];
				long limit = Protocol.AsLong(offer["PurchaseLimit"]) > 0 ? Protocol.AsLong(offer["PurchaseLimit"]) : long.MaxValue;
				long bought = purchased != null ? Protocol.AsLong(purchased[id]) : 0L;
				if (bought < limit)
				{
					offers.Add(offer.DeepClone());
				}
			}
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = offers;
			return reply;
		}

		/// <summary>
		/// The ids of the achievements the player has earned so far (none for a new player).
		/// </summary>
		private JsonObject GetAchievements(Account account, JsonObject body, long serverNow)
		{
			JsonNode earned = account.User != null ? account.User["ProfileData"]["Achievements"] : null;
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = earned != null ? earned.DeepClone() : new JsonArray();
			return reply;
		}

		/// <summary>
		/// Body {"achievementId"}: records the achievement as earned (once).
		/// </summary>
		private JsonObject UnlockAchievement(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			string id = (string)body["achievementId"];
			if (string.IsNullOrEmpty(id))
			{
				reply["result"] = new JsonObject { ["error"] = "achievementId_missing" };
				return reply;
			}
			JsonObject profile = Profile(account);
			JsonArray earned = profile["Achievements"] as JsonArray;
			if (earned == null)
			{
				earned = new JsonArray();
				profile["Achievements"] = earned;
			}
			if (!earned.Any(a => (string)a == id))
			{
				earned.Add(id);
				Changed(account);
			}
			reply["result"] = new JsonObject { ["achievementId"] = id };
			return reply;
		}

		/// <summary>
		/// Body {"RoomName", "Cost": {currency: amount}}. Takes the cost from the player's
		/// currencies and adds the room to the unlocked rooms; a room already unlocked, or a cost
		/// the player cannot pay, answers result.error and changes nothing.
		/// </summary>
		private JsonObject UnlockRoom(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			if (account.User == null)
			{
				reply["result"] = new JsonObject { ["error"] = "no_profile" };
				return reply;
			}

			string room = (string)body["RoomName"];
			JsonObject profile = (JsonObject)account.User["ProfileData"];
			JsonArray rooms = profile["UnlockedRooms"] as JsonArray;
			if (rooms == null)
			{
				rooms = new JsonArray();
				profile["UnlockedRooms"] = rooms;
			}
			if (string.IsNullOrEmpty(room) || rooms.Any(r => (string)r == room))
			{
				reply["result"] = new JsonObject { ["error"] = "room_already_unlocked" };
				return reply;
			}

			JsonObject currencies = (JsonObject)profile["Currencies"];
			JsonObject cost = body["Cost"] as JsonObject ?? new JsonObject();
			foreach (KeyValuePair<string, JsonNode> c in cost)
			{
				long have = Protocol.AsLong(currencies[c.Key]);
				if (have < Protocol.AsLong(c.Value))
				{
					reply["result"] = new JsonObject { ["error"] = "insufficient_" + c.Key };
					return reply;
				}
			}
			foreach (KeyValuePair<string, JsonNode> c in cost)
			{
				currencies[c.Key] = Protocol.AsLong(currencies[c.Key]) - Protocol.AsLong(c.Value);
			}
			rooms.Add(room);
			Changed(account);

			reply["result"] = new JsonObject { ["RoomName"] = room };
			return reply;
		}

		/// <summary>
		/// The hub's badges: for an alliance member, the alliance's running mission and pending join
		/// requests (as GetMissionInfo answers); for everyone the alliance id and the just-joined /
		/// just-rejected flags.
		/// </summary>
		private JsonObject GetWatchtowerBadgingInfo(Account account, JsonObject body, long serverNow)
		{
			JsonArray requests = account.User != null ? account.User["ProfileData"]["AllianceRequests"] as JsonArray : null;
			JsonObject reply = AllianceOf(account.Id) != null ? GetMissionInfo(account, body, serverNow) : Protocol.Ok(serverNow);
			JsonObject result = reply["result"] as JsonObject ?? new JsonObject { ["success"] = true, ["numRequests"] = requests != null ? requests.Count : 0 };
			result["AllianceId"] = AllianceIdOf(account) ?? string.Empty;
			result["InAlliance"] = AllianceIdOf(account) != null;
			result["JustJoinedAlliance"] = _justJoined.Contains(account.Id);
			result["JustRejectedByAlliance"] = _justRejected.Contains(account.Id);
			reply["result"] = result;
			return reply;
		}
		/// <summary>
		/// Sent, as the social account, with the conflict reply as body: result is [that account,
		/// the device's account], each {userKey, token, profileData.cachedData}.
		/// </summary>
		private JsonObject GetConflictInfo(Account account, JsonObject body, long serverNow)
		{
			JsonNode data = body["error"]?["data"] ?? body["message"]?["data"];
			JsonArray info = _accounts.ConflictInfo(account, data != null ? (string)data["account_A_id"] : null);
			if (info == null)
			{
				return Protocol.Error(404, "no account conflict", serverNow);
			}
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = info;
			return reply;
		}

		/// <summary>
		/// Body {"Flag"}: adds the flag to the player's seen flags (once).
		/// </summary>
		private JsonObject MarkAsSeen(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			string flag = (string)body["Flag"];
			JsonArray seen = Profile(account)["SeenFlags"] as JsonArray;
			if (string.IsNullOrEmpty(flag))
			{
				reply["result"] = new JsonObject { ["error"] = "flag_missing" };
				return reply;
			}
			if (!seen.Any(f => (string)f == flag))
			{
				seen.Add(flag);
				Changed(account);
			}
			reply["result"] = new JsonObject { ["Flag"] = flag };
			return reply;
		}

		/// <summary>
		/// Body {"Name"}: renames the player; an empty name is refused.
		/// </summary>
		private JsonObject SetName(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			string name = (string)body["Name"];
			if (string.IsNullOrWhiteSpace(name))
			{
				reply["result"] = new JsonObject { ["error"] = "name_empty" };
				return reply;
			}
			Profile(account)["Name"] = name.Trim();
			Changed(account);
			reply["result"] = new JsonObject { ["Name"] = name.Trim() };
			return reply;
		}

		/// <summary>
		/// Body {"RateMeSeen", "NoMoreRateMe"}: keeps the rate-me popup state.
		/// </summary>
		private JsonObject SetRateMe(Account account, JsonObject body, long serverNow)
		{
			JsonObject profile = Profile(account);
			profile["RateMeSeen"] = Protocol.AsLong(body["RateMeSeen"]);
			profile["NoMoreRateMe"] = body["NoMoreRateMe"] != null && (bool)body["NoMoreRateMe"];
			Changed(account);
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject();
			return reply;
		}

		/// <summary>
		/// Body {"OtherUserID"}: what another player shows of themselves (id, name and level, heroes,
		/// teams, items, PvP section); result.error when there is no such player.
		/// </summary>
		private JsonObject InspectProfile(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			Account other = _accounts.Find((string)body["OtherUserID"]);
			if (other == null || other.User == null)
			{
				reply["result"] = new JsonObject { ["error"] = "no_such_player" };
				return reply;
			}
			JsonObject profile = (JsonObject)other.User["ProfileData"];
			reply["result"] = new JsonObject
			{
				["id"] = other.Id,
				["ProfileData"] = new JsonObject { ["Name"] = profile["Name"]?.DeepClone(), ["Level"] = profile["Level"]?.DeepClone(), ["XP"] = profile["XP"]?.DeepClone() },
				["CharacterData"] = other.User["CharacterData"]?.DeepClone(),
				["SuperteamData"] = other.User["SuperteamData"]?.DeepClone(),
				["InventoryData"] = other.User["InventoryData"]?.DeepClone(),
				["PvPMatchData"] = other.User["PvPMatchData"]?.DeepClone()
			};
			return reply;
		}

		/// <summary>
		/// Body {"email", "password", "optIn", "age"}: ties an e-mail login to this account. The
		/// e-mail must be free, the password at least 6 characters and the age at least 13.
		/// </summary>
		private JsonObject AccountSignUp(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			string email = ((string)body["email"] ?? string.Empty).Trim().ToLowerInvariant();
			string password = (string)body["password"] ?? string.Empty;
			long age = Protocol.AsLong(body["age"]);

			string error = null;
			if (email.Length == 0 || !email.Contains("@")) error = "invalid_email";
			else if (password.Length < 6) error = "invalid_password";
			else if (age < 13) error = "invalid_age";
			else if (!_accounts.RegisterEmail(account, email, password)) error = "email_taken";

			if (error != null)
			{
				reply["result"] = new JsonObject { ["error"] = error };
				return reply;
			}
			JsonObject profile = Profile(account);
			profile["IsWBIDLoggedIn"] = true;
			profile["WBIDEmail"] = email;
			profile["EmailOptIn"] = body["optIn"] != null && (bool)body["optIn"];
			Changed(account);
			reply["result"] = new JsonObject { ["email"] = email };
			return reply;
		}

		/// <summary>
		/// Body {"email", "password", ...}: signs in with an e-mail login. If it belongs to another
		/// account, this device is moved to that account (it takes effect at the next auth).
		/// </summary>
		private JsonObject AccountLogin(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			string email = ((string)body["email"] ?? string.Empty).Trim().ToLowerInvariant();
			Account owner = _accounts.LoginEmail(account, email, (string)body["password"] ?? string.Empty);
			if (owner == null)
			{
				reply["result"] = new JsonObject { ["error"] = "wrong_email_or_password" };
				return reply;
			}
			reply["result"] = new JsonObject { ["email"] = email, ["account_id"] = owner.Id };
			return reply;
		}
		/// <summary>
		/// The wheel: {"rewards": [reward per sector], "cost": cost of the player's next spin today,
		/// "nextRollover": when the day's count starts again (next UTC midnight)}.
		/// </summary>
		private JsonObject GetDailySpinInfo(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject
			{
				["rewards"] = _players.DailySpin["sectors"].DeepClone(),
				["cost"] = NextSpinCost(account, serverNow).DeepClone(),
				["nextRollover"] = NextUtcMidnight(serverNow)
			};
			return reply;
		}

		/// <summary>
		/// Body {"Cost": {currency: amount}}: the cost the client showed must be the player's next
		/// spin cost and affordable; it is taken, a sector is drawn at random and its reward given.
		/// Replies {"reward", "sector"}.
		/// </summary>
		private JsonObject SpinRewards(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			JsonObject cost = NextSpinCost(account, serverNow);
			JsonObject asked = body["Cost"] as JsonObject ?? new JsonObject();
			bool same = cost.Count == asked.Count && cost.All(c => Protocol.AsLong(asked[c.Key]) == Protocol.AsLong(c.Value));
			JsonObject currencies = (JsonObject)Profile(account)["Currencies"];
			if (!same)
			{
				reply["result"] = new JsonObject { ["error"] = "cost_changed" };
				return reply;
			}
			if (cost.Any(c => Protocol.AsLong(currencies[c.Key]) < Protocol.AsLong(c.Value)))
			{
				reply["result"] = new JsonObject { ["error"] = "insufficient_currency" };
				return reply;
			}

			foreach (var c in cost)
			{
				currencies[c.Key] = Protocol.AsLong(currencies[c.Key]) - Protocol.AsLong(c.Value);
			}
			JsonArray sectors = (JsonArray)_players.DailySpin["sectors"];
			int sector = _random.Next(sectors.Count);
			JsonObject reward = (JsonObject)sectors[sector].DeepClone();
			GrantReward(account, reward);

			JsonObject spins = DailySpinState(account, serverNow);
			spins["SpinsToday"] = Protocol.AsLong(spins["SpinsToday"]) + 1;
			Changed(account);

			reply["result"] = new JsonObject { ["reward"] = reward, ["sector"] = sector };
			return reply;
		}

		private JsonObject NextSpinCost(Account account, long serverNow)
		{
			JsonArray costs = (JsonArray)_players.DailySpin["costsBySpinOfTheDay"];
			long spins = Protocol.AsLong(DailySpinState(account, serverNow)["SpinsToday"]);
			return (JsonObject)costs[(int)Math.Min(spins, costs.Count - 1)];
		}

		/// <summary>The player's spins of the current UTC day, kept in ProfileData.DailySpin.</summary>
		private static JsonObject DailySpinState(Account account, long serverNow)
		{
			JsonObject profile = Profile(account);
			string day = DateTimeOffset.FromUnixTimeSeconds(serverNow).UtcDateTime.ToString("yyyy-MM-dd");
			JsonObject state = profile["DailySpin"] as JsonObject;
			if (state == null || (string)state["Day"] != day)
			{
				state = new JsonObject { ["Day"] = day, ["SpinsToday"] = 0L };
				profile["DailySpin"] = state;
			}
			return state;
		}

		private static long NextUtcMidnight(long serverNow)
		{
			DateTime day = DateTimeOffset.FromUnixTimeSeconds(serverNow).UtcDateTime.Date;
			return new DateTimeOffset(day.AddDays(1), TimeSpan.Zero).ToUnixTimeSeconds();
		}

		/// <summary>
		/// Body {"limit"}: the player's inbox messages that have not expired, newest first, as
		/// {"messages": {id: message}}. Messages live in the player's state ("Inbox").
		/// </summary>
		private JsonObject GetMessages(Account account, JsonObject body, long serverNow)
		{
			long limit = body["limit"] != null ? Protocol.AsLong(body["limit"]) : long.MaxValue;
			var messages = new JsonObject();
			foreach (var m in Inbox(account)
				.Select(kv => (JsonObject)kv.Value)
				.Where(m => Protocol.AsLong(m["expirationDate"]) == 0 || Protocol.AsLong(m["expirationDate"]) > serverNow)
				.OrderByDescending(m => Protocol.AsLong(m["timestamp"]))
				.Take((int)Math.Min(limit, int.MaxValue)))
			{
				messages[(string)m["id"]] = m.DeepClone();
			}
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["messages"] = messages };
			return reply;
		}

		/// <summary>
		/// Body {"messageId"}: gives the message's rewards and removes it. {"success", "errorCode"}
		/// with the client's codes: 1 unknown message, 2 expired, 3 no rewards.
		/// </summary>
		private JsonObject ClaimMessage(Account account, JsonObject body, long serverNow)
		{
			JsonObject inbox = Inbox(account);
			string id = (string)body["messageId"];
			JsonObject message = id != null ? inbox[id] as JsonObject : null;
			int code = -1;
			if (message == null) code = 1;
			else if (Protocol.AsLong(message["expirationDate"]) != 0 && Protocol.AsLong(message["expirationDate"]) <= serverNow) code = 2;
			else if (!(message["rewards"] is JsonArray rewards) || rewards.Count == 0) code = 3;

			if (code == -1)
			{
				foreach (JsonObject reward in ((JsonArray)message["rewards"]).OfType<JsonObject>())
				{
					GrantReward(account, reward);
				}
				inbox.Remove(id);
				Changed(account);
			}
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["success"] = code == -1, ["errorCode"] = code };
			return reply;
		}

		/// <summary>
		/// Body {"messageStates": {id: seen}}: keeps which messages the player has seen.
		/// </summary>
		private JsonObject SetMessageSeenStates(Account account, JsonObject body, long serverNow)
		{
			JsonObject inbox = Inbox(account);
			int updated = 0;
			foreach (var state in (body["messageStates"] as JsonObject) ?? new JsonObject())
			{
				if (inbox[state.Key] is JsonObject message)
				{
					message["seen"] = state.Value != null && (bool)state.Value;
					updated++;
				}
			}
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["updated"] = updated };
			return reply;
		}

		private static JsonObject Inbox(Account account)
		{
			JsonObject inbox = account.User["Inbox"] as JsonObject;
			if (inbox == null)
			{
				inbox = new JsonObject();
				account.User["Inbox"] = inbox;
			}
			return inbox;
		}

		/// <summary>
		/// Body {"SuperTeam": [[{characterId, teamIndex, teamPosition, teamName}, ...], ...]}: the
		/// player's teams as a whole. Every hero named must be one the player owns, and a hero
		/// stands in one slot of a team at most; otherwise nothing changes.
		/// </summary>
		private JsonObject UpdateSuperteams(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			JsonArray teams = body["SuperTeam"] as JsonArray;
			if (teams == null)
			{
				reply["result"] = new JsonObject { ["error"] = "SuperTeam_missing" };
				return reply;
			}

			var owned = new HashSet<string>(((account.User["CharacterData"]["OwnedCharacters"] as JsonArray) ?? new JsonArray())
				.OfType<JsonObject>().Select(c => (string)c["ID"]));
			for (int t = 0; t < teams.Count; t++)
			{
				var inTeam = new HashSet<string>();
				foreach (JsonObject slot in ((teams[t] as JsonArray) ?? new JsonArray()).OfType<JsonObject>())
				{
					string hero = (string)slot["characterId"];
					if (string.IsNullOrEmpty(hero))
					{
						continue;
					}
					if (!owned.Contains(hero) || !inTeam.Add(hero))
					{
						reply["result"] = new JsonObject { ["error"] = "invalid_team_member_" + hero };
						return reply;
					}
				}
			}

			account.User["SuperteamData"]["Teams"] = teams.DeepClone();
			Changed(account);
			reply["result"] = new JsonObject();
			return reply;
		}

		/// <summary>
		/// Body {"teamIndex", "name"}: renames one of the player's teams.
		/// </summary>
		private JsonObject RenameSuperteam(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			JsonArray teams = account.User["SuperteamData"]["Teams"] as JsonArray;
			long index = Protocol.AsLong(body["teamIndex"]);
			string name = (string)body["name"];
			if (teams == null || index < 0 || index >= teams.Count || string.IsNullOrWhiteSpace(name))
			{
				reply["result"] = new JsonObject { ["error"] = "invalid_team" };
				return reply;
			}
			foreach (JsonObject slot in ((teams[(int)index] as JsonArray) ?? new JsonArray()).OfType<JsonObject>())
			{
				slot["teamName"] = name.Trim();
			}
			Changed(account);
			reply["result"] = new JsonObject();
			return reply;
		}

		/// <summary>
		/// The player's daily login bonus state for this month (the count starts again each UTC
		/// month): {TimesCollectedThisMonth, LastTimeCollected, LastTimeUpdated}.
		/// </summary>
		private JsonObject LoginRewardUpdateUser(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = LoginRewardState(account, serverNow);
			return reply;
		}

		/// <summary>
		/// Collects today's login bonus: the next day of this month in the login calendar
		/// (Data/GameData/LoginRewards.json, {year: [12 months of [days]]}). Once a UTC day, and no
		/// more than the month has days.
		/// </summary>
		private JsonObject CollectDailyLoginBonus(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			JsonObject state = LoginRewardState(account, serverNow);
			long times = Protocol.AsLong(state["TimesCollectedThisMonth"]);
			DateTime now = DateTimeOffset.FromUnixTimeSeconds(serverNow).UtcDateTime;
			DateTime last = DateTimeOffset.FromUnixTimeSeconds(Protocol.AsLong(state["LastTimeCollected"])).UtcDateTime;

			JsonArray month = _content.GameData("LoginRewards")?[now.Year.ToString()]?[now.Month - 1] as JsonArray;
			string error = null;
			if (last.Date == now.Date && Protocol.AsLong(state["LastTimeCollected"]) > 0) error = "already_collected_today";
			else if (month == null || times >= month.Count) error = "no_reward_left_this_month";
			if (error != null)
			{
				reply["result"] = new JsonObject { ["error"] = error };
				return reply;
			}

			JsonNode day = month[(int)times];
			var reward = new JsonObject
			{
				["Type"] = (string)day["Type"],
				["ID"] = (string)day["Reward"],
				["Amount"] = Protocol.AsLong(day["Amount"]),
				["Rank"] = Protocol.AsLong(day["Rank"])
			};
			GrantReward(account, reward);

			JsonObject kept = (JsonObject)Profile(account)["LoginReward"];
			kept["TimesCollectedThisMonth"] = times + 1;
			kept["LastTimeCollected"] = serverNow;
			Changed(account);

			JsonObject result = LoginRewardState(account, serverNow);
			result["Reward"] = reward;
			reply["result"] = result;
			return reply;
		}

		/// <summary>The player's login bonus state now; the user document keeps a copy under "DailyLogin".</summary>
		private static JsonObject LoginRewardState(Account account, long serverNow)
		{
			JsonObject profile = Profile(account);
			JsonObject kept = profile["LoginReward"] as JsonObject;
			string month = DateTimeOffset.FromUnixTimeSeconds(serverNow).UtcDateTime.ToString("yyyy-MM");
			if (kept == null || (string)kept["Month"] != month)
			{
				kept = new JsonObject
				{
					["Month"] = month,
					["TimesCollectedThisMonth"] = 0L,
					["LastTimeCollected"] = kept != null ? Protocol.AsLong(kept["LastTimeCollected"]) : 0L
				};
				profile["LoginReward"] = kept;
			}
			var state = new JsonObject
			{
				["TimesCollectedThisMonth"] = Protocol.AsLong(kept["TimesCollectedThisMonth"]),
				["LastTimeCollected"] = Protocol.AsLong(kept["LastTimeCollected"]),
				["LastTimeUpdated"] = serverNow
			};
			// The user document's copy, which the client's profile reads on load.
			account.User["DailyLogin"] = state.DeepClone();
			return state;
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Gives a reward {Type, ID, Amount, Rank}: a currency is added to the player's currencies,
		/// shards and XP items to their counts in the inventory, materials to the ranked materials.
		/// </summary>
		private void GrantReward(Account account, JsonObject reward)
		{
			string type = (string)reward["Type"];
			string id = (string)reward["ID"];
			long amount = Protocol.AsLong(reward["Amount"]);
			JsonObject inventory = account.User["InventoryData"] as JsonObject;

			switch (type)
			{
				case "Currency":
				{
					string currency = _content.CurrencyType(id) ?? id;
					JsonObject currencies = (JsonObject)Profile(account)["Currencies"];
					currencies[currency] = Protocol.AsLong(currencies[currency]) + amount;
					break;
				}
				case "Shard":
				case "XPItem":
				{
					JsonObject counts = (JsonObject)inventory[type == "Shard" ? "Shards" : "XPItems"];
					counts[id] = Protocol.AsLong(counts[id]) + amount;
					break;
				}
				case "Material":
				{
					JsonArray materials = (JsonArray)inventory["GearMaterials"];
					long rank = Protocol.AsLong(reward["Rank"]);
					JsonObject held = materials.OfType<JsonObject>().FirstOrDefault(m => (string)m["ID"] == id && Protocol.AsLong(m["RK"]) == rank);
					if (held == null)
					{
						materials.Add(new JsonObject { ["ID"] = id, ["RK"] = rank, ["NUM"] = amount });
					}
					else
					{
						held["NUM"] = Protocol.AsLong(held["NUM"]) + amount;
					}
					break;
				}
				default:
					throw new InvalidOperationException("reward type not handled: " + type);
			}
		}

		/// <summary>The player's ProfileData; actions after UserInit only.</summary>
		private static JsonObject Profile(Account account)
		{
			if (account.User == null)
			{
				throw new InvalidOperationException("UserInit has not run for " + account.Id);
			}
			return (JsonObject)account.User["ProfileData"];
		}

		private void Add(string key, Handler handler, bool needsSession)
		{
			_handlers[key] = handler;
			if (!needsSession)
			{
				_withoutAuth.Add(key);
			}
		}

		private static void Changed(Account account)
		{
			account.Version++;
			account.User["Meta"]["Version"] = account.Version;
		}

		/// <summary>FNV-1a, 32 bits, over the UTF-8 bytes.</summary>
		public static uint Fnv32(string text)
		{
			uint hash = 2166136261;
			foreach (byte b in Encoding.UTF8.GetBytes(text))
			{
				hash ^= b;
				hash *= 16777619;
			}
			return hash;
		}
		#endregion
	}
}
