// Stand-in for the game's server: alliances (info, members, join requests), alliance missions and
// the alliance leaderboard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// Alliances live on the server, shared by all accounts: {id, name, data{description, notice,
	/// isPrivate, owner, emblem, language}, members{userId: rank}, requests[userId], score}. Every
	/// reply's result carries "success" and, when it fails, "error" (a string-table key the client
	/// shows). Names are unique ignoring case; the name length limits and the member cap come from
	/// the AllianceConfig table; the missions from Data/Server/AllianceMissions.json.
	/// </summary>
	public sealed partial class TransactionService
	{
		private const string RankMember = "Member";
		private const string RankOfficer = "Officer";
		private const string RankLeader = "Leader";

		private readonly Dictionary<string, JsonObject> _alliances = new Dictionary<string, JsonObject>();
		private readonly Dictionary<string, string> _allianceOf = new Dictionary<string, string>();
		private readonly HashSet<string> _justJoined = new HashSet<string>();
		private readonly HashSet<string> _justRejected = new HashSet<string>();
		private int _nextAllianceId = 1;
		private JsonObject _allianceMissions;

		private void AddAllianceHandlers()
		{
			Add("AllianceInfoController/CheckAllianceName", CheckAllianceName, true);
			Add("AllianceInfoController/CreateAlliance", CreateAlliance, true);
			Add("AllianceInfoController/DeleteAlliance", DeleteAlliance, true);
			Add("AllianceInfoController/GetAllianceHubInfo", GetAllianceHubInfo, true);
			Add("AllianceInfoController/GetAllianceInfoByID", GetAllianceInfoByID, true);
			Add("AllianceInfoController/GetAllianceInfoByUser", GetAllianceInfoByUser, true);
			Add("AllianceInfoController/UpdateAllianceInfo", UpdateAllianceInfo, true);
			Add("AllianceInfoController/SetJustJoinedAllianceSeenFlag", (a, b, n) => SeenFlag(_justJoined, a, n), true);
			Add("AllianceInfoController/SetJustRejectedAllianceSeenFlag", (a, b, n) => SeenFlag(_justRejected, a, n), true);
			Add("AllianceMemberController/GetUserData", GetAllianceUserData, true);
			Add("AllianceMemberController/GetMemberList", GetMemberList, true);
			Add("AllianceMemberController/PromoteMember", (a, b, n) => ChangeRank(a, b, n, +1), true);
			Add("AllianceMemberController/DemoteMember", (a, b, n) => ChangeRank(a, b, n, -1), true);
			Add("AllianceMemberController/RemoveMember", RemoveMember, true);
			Add("AllianceMemberController/LeaveAlliance", LeaveAlliance, true);
			Add("AllianceMemberController/TransferLeadership", TransferLeadership, true);
			Add("AllianceJoinController/GetRecommendations", GetRecommendations, true);
			Add("AllianceJoinController/Search", SearchAlliances, true);
			Add("AllianceJoinController/MakeRequest", MakeRequest, true);
			Add("AllianceJoinController/CancelRequest", CancelRequest, true);
			Add("AllianceJoinController/GetRequestList", GetRequestList, true);
			Add("AllianceJoinController/AcceptRequest", (a, b, n) => AnswerRequest(a, b, n, true), true);
			Add("AllianceJoinController/RejectRequest", (a, b, n) => AnswerRequest(a, b, n, false), true);
			Add("AllianceMissionController/GetMissionInfo", GetMissionInfo, true);
			Add("AllianceMissionController/GetMissionBadging", GetMissionInfo, true);
			Add("AllianceMissionController/CollectMissionGoalReward", CollectMissionGoalReward, true);
			Add("AllianceMissionController/MarkSeenNewMission", MarkSeenNewMission, true);
			Add("AllianceMissionController/GetLeaderboardInfo", GetContributors, true);
			Add("AllianceLeaderboardController/GetLeaderboardInfo", GetAllianceLeaderboard, true);
			AddAllianceWorld();
		}

		#region Alliance info
		private JsonObject CheckAllianceName(Account account, JsonObject body, long serverNow)
		{
			string error = NameError((string)body["name"]);
			// A free name answers success with the NAME_CHECKED marker the client shows.
			return AllianceReply(serverNow, error == null, error ?? "NAME_CHECKED");
		}

		private JsonObject CreateAlliance(Account account, JsonObject body, long serverNow)
		{
			string name = (string)body["name"];
			if (AllianceIdOf(account) != null)
			{
				return AllianceReply(serverNow, false, "ALREADY_IN_ALLIANCE");
			}
			string error = NameError(name);
			if (error != null)
			{
				return AllianceReply(serverNow, false, error);
			}
			// The creation cost of the AllianceConfig table is paid from the player's currencies.
			JsonNode cost = _content.GameData("AllianceConfig")?["allianceCreationCost"];
			if (cost != null && PayCurrency(account, (string)cost["type"], Protocol.AsLong(cost["value"])) != null)
			{
				return AllianceReply(serverNow, false, "tf_insufficient_currency_title");
			}
			if (cost != null)
			{
				Changed(account);
			}
			string id = "a" + _nextAllianceId++;
			var alliance = new JsonObject
			{
				["id"] = id,
				["name"] = name.Trim(),
				["data"] = new JsonObject
				{
					["description"] = (string)body["description"] ?? string.Empty,
					["notice"] = string.Empty,
					["isPrivate"] = body["isPrivate"] != null && (bool)body["isPrivate"],
					["owner"] = account.Id,
					["emblem"] = body["emblem"] != null ? body["emblem"].DeepClone() : null,
					["language"] = (string)body["language"]
				},
				["members"] = new JsonObject { [account.Id] = RankLeader },
				["requests"] = new JsonArray(),
				["score"] = 0,
				["createdAt"] = serverNow
			};
			_alliances[id] = alliance;
			_allianceOf[account.Id] = id;
			JsonObject reply = AllianceReply(serverNow, true, null);
			reply["result"]["userData"] = AllianceUserJson(account);
			reply["result"]["allianceInfo"] = AllianceInfoJson(alliance);
			return reply;
		}

		private JsonObject DeleteAlliance(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance = OwnAlliance(account, (string)body["id"]);
			if (alliance == null || Rank(alliance, account.Id) != RankLeader)
			{
				return AllianceReply(serverNow, false, "tf_alliance_not_leader");
			}
			foreach (var member in (JsonObject)alliance["members"])
			{
				_allianceOf.Remove(member.Key);
			}
			_alliances.Remove((string)alliance["id"]);
			return AllianceReply(serverNow, true, null);
		}

		/// <summary>
		/// The hub of the player's own alliance: the members, whether the player may answer join
		/// requests (leader or officer) and how many wait, and the current mission.
		/// </summary>
		private JsonObject GetAllianceHubInfo(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance = AllianceOf(account.Id);
			if (alliance == null)
			{
				return AllianceReply(serverNow, false, "tf_alliance_not_member");
			}
			JsonObject reply = AllianceReply(serverNow, true, null);
			JsonObject result = (JsonObject)reply["result"];
			string rank = Rank(alliance, account.Id);
			result["canAcceptMembership"] = rank == RankLeader || rank == RankOfficer;
			result["numRequests"] = ((JsonArray)alliance["requests"]).Count;
			result["memberList"] = MemberListJson(alliance);
			result["allianceInfo"] = AllianceInfoJson(alliance);
			return reply;
		}

		/// <summary>The info itself is the result (the client reads it without a success flag).</summary>
		private JsonObject GetAllianceInfoByID(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance;
			string id = (string)body["allianceId"] ?? string.Empty;
			if (!_alliances.TryGetValue(id, out alliance))
			{
				return Protocol.Error(404, "tf_alliance_not_found", serverNow);
			}
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = AllianceInfoJson(alliance);
			return reply;
		}

		private JsonObject GetAllianceInfoByUser(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance = AllianceOf((string)body["userId"] ?? account.Id);
			JsonObject reply = AllianceReply(serverNow, true, null);
			if (alliance != null)
			{
				reply["result"]["allianceInfo"] = AllianceInfoJson(alliance);
			}
			return reply;
		}

		/// <summary>
		/// Body {id, allianceInfo{description | notice | isPrivate | emblem}}: leaders and officers
		/// change what is sent; the text limits come from AllianceConfig.
		/// </summary>
		private JsonObject UpdateAllianceInfo(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance = OwnAlliance(account, (string)body["id"]);
			string rank = alliance != null ? Rank(alliance, account.Id) : null;
			if (rank != RankLeader && rank != RankOfficer)
			{
				return AllianceReply(serverNow, false, "tf_alliance_no_permission");
			}
			JsonObject info = body["allianceInfo"] as JsonObject ?? new JsonObject();
			JsonObject data = (JsonObject)alliance["data"];
			if (info["description"] != null && ((string)info["description"]).Length > AllianceConfigInt("allianceDescriptionCharacterLimit", 200))
			{
				return AllianceReply(serverNow, false, "INVALID_ALLIANCE_DESCRIPTION");
			}
			if (info["notice"] != null && ((string)info["notice"]).Length > AllianceConfigInt("allianceNoticeCharacterLimit", 200))
			{
				return AllianceReply(serverNow, false, "INVALID_ALLIANCE_NOTICE");
			}
			foreach (var field in info)
			{
				data[field.Key] = field.Value != null ? field.Value.DeepClone() : null;
			}
			return AllianceReply(serverNow, true, null);
		}

		private JsonObject SeenFlag(HashSet<string> flags, Account account, long serverNow)
		{
			flags.Remove(account.Id);
			return AllianceReply(serverNow, true, null);
		}
		#endregion

		#region Members
		private JsonObject GetAllianceUserData(Account account, JsonObject body, long serverNow)
		{
			Account user = _accounts.Find((string)body["userId"]) ?? account;
			if (user.User == null)
			{
				return AllianceReply(serverNow, false, "tf_no_user_profile");
			}
			JsonObject reply = AllianceReply(serverNow, true, null);
			reply["result"]["result"] = AllianceUserJson(user);
			return reply;
		}

		private JsonObject GetMemberList(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance;
			if (!_alliances.TryGetValue((string)body["allianceId"] ?? string.Empty, out alliance))
			{
				return AllianceReply(serverNow, false, "tf_alliance_not_found");
			}
			JsonObject reply = AllianceReply(serverNow, true, null);
			reply["result"]["result"] = MemberListJson(alliance);
			return reply;
		}

		/// <summary>Leaders move members between Member and Officer; the leader's own rank stays.</summary>
		private JsonObject ChangeRank(Account account, JsonObject body, long serverNow, int step)
		{
			JsonObject alliance = OwnAlliance(account, (string)body["allianceId"]);
			string memberId = (string)body["memberId"];
			if (alliance == null || Rank(alliance, account.Id) != RankLeader || Rank(alliance, memberId) == null || Rank(alliance, memberId) == RankLeader)
			{
				return AllianceReply(serverNow, false, "tf_alliance_no_permission");
			}
			alliance["members"][memberId] = step > 0 ? RankOfficer : RankMember;
			return AllianceReply(serverNow, true, null);
		}

		private JsonObject RemoveMember(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance = OwnAlliance(account, (string)body["allianceId"]);
			string memberId = (string)body["memberId"];
			string rank = alliance != null ? Rank(alliance, account.Id) : null;
			string theirs = alliance != null ? Rank(alliance, memberId) : null;
			bool allowed = theirs != null && (rank == RankLeader ? theirs != RankLeader : rank == RankOfficer && theirs == RankMember);
			if (!allowed)
			{
				return AllianceReply(serverNow, false, "tf_alliance_no_permission");
			}
			((JsonObject)alliance["members"]).Remove(memberId);
			_allianceOf.Remove(memberId);
			return AllianceReply(serverNow, true, null);
		}

		/// <summary>A leaving leader hands the alliance to the longest-standing officer or member; the last one out closes it.</summary>
		private JsonObject LeaveAlliance(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance = AllianceOf(account.Id);
			if (alliance == null)
			{
				return AllianceReply(serverNow, false, "tf_alliance_not_member");
			}
			JsonObject members = (JsonObject)alliance["members"];
			bool wasLeader = Rank(alliance, account.Id) == RankLeader;
			members.Remove(account.Id);
			_allianceOf.Remove(account.Id);
			if (members.Count == 0)
			{
				_alliances.Remove((string)alliance["id"]);
			}
			else if (wasLeader)
			{
				string heir = members.FirstOrDefault(m => (string)m.Value == RankOfficer).Key ?? members.First().Key;
				members[heir] = RankLeader;
				alliance["data"]["owner"] = heir;
			}
			return AllianceReply(serverNow, true, null);
		}

		private JsonObject TransferLeadership(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance = OwnAlliance(account, (string)body["allianceId"]);
			string memberId = (string)body["memberId"];
			if (alliance == null || Rank(alliance, account.Id) != RankLeader || Rank(alliance, memberId) == null || memberId == account.Id)
			{
				return AllianceReply(serverNow, false, "tf_alliance_no_permission");
			}
			alliance["members"][account.Id] = RankOfficer;
			alliance["members"][memberId] = RankLeader;
			alliance["data"]["owner"] = memberId;
			return AllianceReply(serverNow, true, null);
		}
		#endregion

		#region Joining
		/// <summary>
		/// Open alliances with room, those of the player's language first, at most the number
		/// asked; plus the alliance the player has asked to join, if any.
		/// </summary>
		private JsonObject GetRecommendations(Account account, JsonObject body, long serverNow)
		{
			int wanted = body["recommendations"] != null ? (int)Protocol.AsLong(body["recommendations"]) : AllianceConfigInt("allianceJoinRecommendations", 10);
			int cap = AllianceConfigInt("allianceMaximumMembers", 30);
			IEnumerable<JsonObject> open = _alliances.Values
				.Where(a => ((JsonObject)a["members"]).Count < cap && !((JsonObject)a["members"]).ContainsKey(account.Id))
				.OrderByDescending(a => ((JsonObject)a["members"]).Count)
				.ThenBy(a => (string)a["id"], StringComparer.Ordinal);
			JsonObject reply = AllianceReply(serverNow, true, null);
			reply["result"]["recommendations"] = new JsonArray(open.Take(wanted).Select(a => (JsonNode)SearchJson(a)).ToArray());
			JsonObject pending = _alliances.Values.FirstOrDefault(a => ((JsonArray)a["requests"]).Any(r => (string)r == account.Id));
			if (pending != null)
			{
				reply["result"]["request"] = new JsonArray(SearchJson(pending));
			}
			return reply;
		}

		private JsonObject SearchAlliances(Account account, JsonObject body, long serverNow)
		{
			string text = ((string)body["searchString"] ?? string.Empty).Trim();
			IEnumerable<JsonObject> found = _alliances.Values
				.Where(a => ((string)a["name"]).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
				.OrderBy(a => (string)a["name"], StringComparer.OrdinalIgnoreCase);
			JsonObject reply = AllianceReply(serverNow, true, null);
			reply["result"]["result"] = new JsonArray(found.Select(a => (JsonNode)SearchJson(a)).ToArray());
			return reply;
		}

		/// <summary>
		/// An open alliance takes the player at once; a private one keeps the request for its
		/// leader and officers. A player has one request at a time.
		/// </summary>
		private JsonObject MakeRequest(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance;
			if (AllianceIdOf(account) != null)
			{
				return AllianceReply(serverNow, false, "ALREADY_IN_ALLIANCE");
			}
			if (!_alliances.TryGetValue((string)body["allianceId"] ?? string.Empty, out alliance))
			{
				return AllianceReply(serverNow, false, "tf_alliance_not_found");
			}
			if (((JsonObject)alliance["members"]).Count >= AllianceConfigInt("allianceMaximumMembers", 30))
			{
				return AllianceReply(serverNow, false, "tf_alliance_full");
			}
			foreach (JsonObject other in _alliances.Values)
			{
				RemoveRequest(other, account.Id);
			}
			JsonObject reply = AllianceReply(serverNow, true, null);
			if ((bool)alliance["data"]["isPrivate"])
			{
				((JsonArray)alliance["requests"]).Add(account.Id);
				reply["result"]["joined"] = false;
			}
			else
			{
				Join(alliance, account.Id);
				reply["result"]["joined"] = true;
			}
			return reply;
		}

		private JsonObject CancelRequest(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance;
			bool removed = _alliances.TryGetValue((string)body["allianceId"] ?? string.Empty, out alliance) && RemoveRequest(alliance, account.Id);
			return AllianceReply(serverNow, removed, removed ? null : "tf_alliance_no_request");
		}

		private JsonObject GetRequestList(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance = OwnAlliance(account, (string)body["allianceId"]);
			if (alliance == null)
			{
				return AllianceReply(serverNow, false, "tf_alliance_not_member");
			}
			var list = new JsonArray();
			foreach (JsonNode id in (JsonArray)alliance["requests"])
			{
				Account asking = _accounts.Find((string)id);
				if (asking != null && asking.User != null)
				{
					list.Add(AllianceUserJson(asking));
				}
			}
			JsonObject reply = AllianceReply(serverNow, true, null);
			reply["result"]["result"] = list;
			return reply;
		}

		private JsonObject AnswerRequest(Account account, JsonObject body, long serverNow, bool accept)
		{
			JsonObject alliance = OwnAlliance(account, (string)body["allianceId"]);
			string userId = (string)body["userId"];
			string rank = alliance != null ? Rank(alliance, account.Id) : null;
			if (rank != RankLeader && rank != RankOfficer)
			{
				return AllianceReply(serverNow, false, "tf_alliance_no_permission");
			}
			if (!RemoveRequest(alliance, userId))
			{
				return AllianceReply(serverNow, false, "tf_alliance_no_request");
			}
			if (accept)
			{
				if (_allianceOf.ContainsKey(userId) || ((JsonObject)alliance["members"]).Count >= AllianceConfigInt("allianceMaximumMembers", 30))
				{
					return AllianceReply(serverNow, false, "tf_alliance_full");
				}
				Join(alliance, userId);
			}
			else
			{
				_justRejected.Add(userId);
			}
			return AllianceReply(serverNow, true, null);
		}
		#endregion

		#region Missions and leaderboards
		/// <summary>
		/// The missions of Data/Server/AllianceMissions.json run one after the other, each for its
		/// "durationHours", counted from the epoch, so every alliance sees the same current and next
		/// mission. Collective goals count the whole alliance's progress, individual goals the
		/// player's; progress is the alliance mission points the server has recorded this mission
		/// (AllianceMissionEvent).
		/// </summary>
		private JsonObject GetMissionInfo(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance = AllianceOf(account.Id);
			if (alliance == null)
			{
				return AllianceReply(serverNow, false, "tf_alliance_not_member");
			}
			JsonObject current, next;
			long start, end;
			CurrentMission(serverNow, out current, out next, out start, out end);
			JsonObject state = MissionState(alliance, account.Id, (string)current["ID"], start);
			long mine = Protocol.AsLong(state["points"][account.Id]);
			long all = ((JsonObject)state["points"]).Sum(p => Protocol.AsLong(p.Value));

			var currentJson = (JsonObject)current.DeepClone();
			currentJson.Remove("durationHours");
			currentJson.Remove("pointsFor");
			currentJson.Remove("pointsPer");
			currentJson.Remove("contributorRewards");
			currentJson["EndTime"] = end;
			currentJson["HasSeenMission"] = ((JsonArray)state["seen"]).Any(s => (string)s == account.Id);
			currentJson["ClaimedGoals"] = state["claimed"][account.Id] != null ? state["claimed"][account.Id].DeepClone() : new JsonArray();
			foreach (JsonObject goal in (JsonArray)currentJson["CollectiveGoals"])
			{
				goal["progress"] = all;
			}
			foreach (JsonObject goal in (JsonArray)currentJson["IndividualGoals"])
			{
				goal["progress"] = mine;
			}
			JsonObject reply = AllianceReply(serverNow, true, null);
			reply["result"]["currentMission"] = currentJson;
			reply["result"]["nextMission"] = new JsonObject { ["ID"] = next["ID"].DeepClone(), ["Name"] = next["Name"].DeepClone(), ["Description"] = next["Description"].DeepClone(), ["StartTime"] = end };
			reply["result"]["memberList"] = MemberListJson(alliance);
			reply["result"]["numRequests"] = ((JsonArray)alliance["requests"]).Count;
			reply["result"]["AllianceId"] = (string)alliance["id"];
			reply["result"]["InAlliance"] = true;
			return reply;
		}

		/// <summary>
		/// Body {GoalIndexToCollect}: an individual goal the player has reached and not yet claimed
		/// pays its rewards (currencies) into the player's state.
		/// </summary>
		private JsonObject CollectMissionGoalReward(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance = AllianceOf(account.Id);
			if (alliance == null)
			{
				return AllianceReply(serverNow, false, "tf_alliance_not_member");
			}
			JsonObject current, next;
			long start, end;
			CurrentMission(serverNow, out current, out next, out start, out end);
			JsonObject state = MissionState(alliance, account.Id, (string)current["ID"], start);
			int index = (int)Protocol.AsLong(body["GoalIndexToCollect"]);
			JsonArray goals = (JsonArray)current["IndividualGoals"];
			JsonArray claimed = state["claimed"][account.Id] as JsonArray;
			if (claimed == null)
			{
				claimed = new JsonArray();
				state["claimed"][account.Id] = claimed;
			}
			if (index < 0 || index >= goals.Count || claimed.Any(c => Protocol.AsLong(c) == index))
			{
				return AllianceReply(serverNow, false, "tf_alliance_mission_goal_unavailable");
			}
			if (Protocol.AsLong(state["points"][account.Id]) < Protocol.AsLong(goals[index]["target"]))
			{
				return AllianceReply(serverNow, false, "tf_alliance_mission_goal_not_reached");
			}
			claimed.Add(index);
			JsonObject currencies = (JsonObject)Profile(account)["Currencies"];
			foreach (JsonObject reward in (JsonArray)goals[index]["rewards"])
			{
				string type = _content.CurrencyType((string)reward["ID"]);
				if (type != null)
				{
					currencies[type] = Protocol.AsLong(currencies[type]) + Protocol.AsLong(reward["Amount"]);
				}
			}
			Changed(account);
			return AllianceReply(serverNow, true, null);
		}

		private JsonObject MarkSeenNewMission(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance = AllianceOf(account.Id);
			JsonObject reply = Protocol.Ok(serverNow);
			if (alliance == null)
			{
				reply["result"] = false;
				return reply;
			}
			JsonObject current, next;
			long start, end;
			CurrentMission(serverNow, out current, out next, out start, out end);
			JsonArray seen = (JsonArray)MissionState(alliance, account.Id, (string)current["ID"], start)["seen"];
			if (!seen.Any(s => (string)s == account.Id))
			{
				seen.Add(account.Id);
			}
			reply["result"] = true;
			return reply;
		}

		/// <summary>
		/// What a player did, counted by the running alliance mission when its "pointsFor" names it
		/// ("WinBattle": a campaign battle won, "WinPvPBattle": a PvP match won): "pointsPer" each
		/// time goes to the player's points this mission and to the alliance's score.
		/// </summary>
		private void AllianceMissionEvent(Account account, string eventId, long times, long serverNow)
		{
			JsonObject alliance = AllianceOf(account.Id);
			if (alliance == null || times <= 0)
			{
				return;
			}
			JsonObject current, next;
			long start, end;
			CurrentMission(serverNow, out current, out next, out start, out end);
			if ((string)current["pointsFor"] != eventId)
			{
				return;
			}
			long points = Protocol.AsLong(current["pointsPer"]) * times;
			JsonObject earned = (JsonObject)MissionState(alliance, account.Id, (string)current["ID"], start)["points"];
			earned[account.Id] = Protocol.AsLong(earned[account.Id]) + points;
			alliance["score"] = Protocol.AsLong(alliance["score"]) + points;
		}

		/// <summary>
		/// The members of the player's alliance ranked by their points this mission, and the
		/// mission's rewards by contributor rank ("contributorRewards").
		/// </summary>
		private JsonObject GetContributors(Account account, JsonObject body, long serverNow)
		{
			JsonObject alliance = AllianceOf(account.Id);
			if (alliance == null)
			{
				return AllianceReply(serverNow, false, "tf_alliance_not_member");
			}
			JsonObject current, next;
			long start, end;
			CurrentMission(serverNow, out current, out next, out start, out end);
			JsonObject points = (JsonObject)MissionState(alliance, account.Id, (string)current["ID"], start)["points"];
			var board = new JsonArray();
			int rank = 0;
			foreach (var member in ((JsonObject)alliance["members"]).OrderByDescending(m => Protocol.AsLong(points[m.Key])).ThenBy(m => m.Key, StringComparer.Ordinal))
			{
				Account a = _accounts.Find(member.Key);
				if (a == null || a.User == null)
				{
					continue;
				}
				board.Add(new JsonObject { ["data"] = AllianceUserJson(a), ["score"] = Protocol.AsLong(points[member.Key]), ["rank"] = ++rank });
			}
			JsonObject reply = AllianceReply(serverNow, true, null);
			reply["result"]["leaderboard"] = board;
			reply["result"]["rewards"] = current["contributorRewards"]?.DeepClone() ?? new JsonArray();
			return reply;
		}

		/// <summary>All alliances ranked by their score (the mission points their members earned).</summary>
		private JsonObject GetAllianceLeaderboard(Account account, JsonObject body, long serverNow)
		{
			JsonObject current, next;
			long start, end;
			CurrentMission(serverNow, out current, out next, out start, out end);
			var ranking = new JsonArray();
			int rank = 0, myRank = 0;
			long myScore = 0;
			string mine = AllianceIdOf(account);
			foreach (JsonObject a in AlliancesByScore())
			{
				rank++;
				if ((string)a["id"] == mine)
				{
					myRank = rank;
					myScore = Protocol.AsLong(a["score"]);
				}
				ranking.Add(new JsonObject { ["Name"] = (string)a["name"], ["Rank"] = rank, ["Score"] = Protocol.AsLong(a["score"]), ["Emblem"] = a["data"]["emblem"] != null ? a["data"]["emblem"].DeepClone() : null });
			}
			JsonObject reply = AllianceReply(serverNow, true, null);
			reply["result"]["alliancesRanking"] = ranking;
			reply["result"]["allianceScore"] = myScore;
			reply["result"]["allianceRank"] = myRank;
			reply["result"]["endTime"] = end;
			reply["result"]["leaderboardRewards"] = AllianceMissions()["leaderboardRewards"].DeepClone();
			return reply;
		}
		#endregion

		#region Helpers
		private static JsonObject AllianceReply(long serverNow, bool success, string error)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			var result = new JsonObject { ["success"] = success };
			if (error != null)
			{
				result["error"] = error;
			}
			reply["result"] = result;
			return reply;
		}

		private string NameError(string name)
		{
			string trimmed = (name ?? string.Empty).Trim();
			if (trimmed.Length < AllianceConfigInt("allianceNameCharacterMinimum", 3) || trimmed.Length > AllianceConfigInt("allianceNameCharacterLimit", 20))
			{
				return "INVALID_ALLIANCE_NAME";
			}
			if (_alliances.Values.Any(a => string.Equals((string)a["name"], trimmed, StringComparison.OrdinalIgnoreCase)))
			{
				return "UNAVAILABLE_ALLIANCE_NAME";
			}
			return null;
		}

		private int AllianceConfigInt(string key, int fallback)
		{
			JsonNode config = _content.GameData("AllianceConfig");
			return config != null && config[key] != null ? (int)Protocol.AsLong(config[key]) : fallback;
		}

		private string AllianceIdOf(Account account)
		{
			string id;
			return _allianceOf.TryGetValue(account.Id, out id) ? id : null;
		}

		private JsonObject AllianceOf(string accountId)
		{
			string id;
			JsonObject alliance;
			return _allianceOf.TryGetValue(accountId ?? string.Empty, out id) && _alliances.TryGetValue(id, out alliance) ? alliance : null;
		}

		/// <summary>The player's alliance, when it is the one the request names.</summary>
		private JsonObject OwnAlliance(Account account, string allianceId)
		{
			JsonObject alliance = AllianceOf(account.Id);
			return alliance != null && (allianceId == null || (string)alliance["id"] == allianceId) ? alliance : null;
		}

		private static string Rank(JsonObject alliance, string accountId)
		{
			JsonNode rank = accountId != null ? alliance["members"][accountId] : null;
			return rank != null ? (string)rank : null;
		}

		private void Join(JsonObject alliance, string accountId)
		{
			alliance["members"][accountId] = RankMember;
			_allianceOf[accountId] = (string)alliance["id"];
			_justJoined.Add(accountId);
		}

		private static bool RemoveRequest(JsonObject alliance, string accountId)
		{
			JsonArray requests = (JsonArray)alliance["requests"];
			JsonNode found = requests.FirstOrDefault(r => (string)r == accountId);
			return found != null && requests.Remove(found);
		}

		/// <summary>What the client's AllianceUserData reads, from the player's state.</summary>
		private JsonObject AllianceUserJson(Account account)
		{
			JsonObject profile = (JsonObject)account.User["ProfileData"];
			JsonObject alliance = AllianceOf(account.Id);
			var json = new JsonObject
			{
				["Name"] = (string)profile["Name"],
				["UserId"] = account.Id,
				["Level"] = Protocol.AsLong(profile["Level"]),
				["LastActive"] = Protocol.AsLong(account.User["Meta"]["LastActive"] ?? profile["CreatedAt"]),
				["LifetimeContribution"] = alliance != null ? Protocol.AsLong(alliance["contributions"]?[account.Id]) : 0L,
				["AllianceId"] = alliance != null ? (string)alliance["id"] : string.Empty,
				["InAlliance"] = alliance != null,
				["JustJoinedAlliance"] = _justJoined.Contains(account.Id),
				["JustRejectedByAlliance"] = _justRejected.Contains(account.Id)
			};
			// The player's first hero (the state keeps them as a list).
			JsonNode owned = account.User["CharacterData"]?["OwnedCharacters"];
			JsonNode first = owned is JsonArray list ? list.FirstOrDefault() : (owned as JsonObject)?.FirstOrDefault().Value;
			if (first != null)
			{
				json["Character"] = first.DeepClone();
			}
			return json;
		}

		private JsonArray MemberListJson(JsonObject alliance)
		{
			var list = new JsonArray();
			foreach (var member in (JsonObject)alliance["members"])
			{
				Account a = _accounts.Find(member.Key);
				if (a != null && a.User != null)
				{
					// The member screens read Rank/UserId/UserData, the chat's rank colours id/rank.
					list.Add(new JsonObject { ["Rank"] = (string)member.Value, ["UserId"] = member.Key, ["UserData"] = AllianceUserJson(a), ["id"] = member.Key, ["rank"] = (string)member.Value });
				}
			}
			return list;
		}

		private JsonObject AllianceInfoJson(JsonObject alliance)
		{
			string owner = (string)alliance["data"]["owner"];
			Account leader = _accounts.Find(owner);
			return new JsonObject
			{
				["id"] = (string)alliance["id"],
				["name"] = (string)alliance["name"],
				["numMembers"] = ((JsonObject)alliance["members"]).Count,
				["ownerUserName"] = leader != null && leader.User != null ? (string)leader.User["ProfileData"]["Name"] : owner,
				["data"] = alliance["data"].DeepClone()
			};
		}

		private JsonObject SearchJson(JsonObject alliance)
		{
			Account leader = _accounts.Find((string)alliance["data"]["owner"]);
			var json = new JsonObject
			{
				["allianceInfo"] = AllianceInfoJson(alliance),
				["numMembers"] = ((JsonObject)alliance["members"]).Count
			};
			if (leader != null && leader.User != null)
			{
				json["leaderInfo"] = AllianceUserJson(leader);
			}
			return json;
		}

		private JsonObject AllianceMissions()
		{
			if (_allianceMissions == null)
			{
				string path = Path.Combine(_players.GameFolder, "Data", "Server", "AllianceMissions.json");
				_allianceMissions = (JsonObject)JsonNode.Parse(File.ReadAllText(path));
			}
			return _allianceMissions;
		}

		private void CurrentMission(long serverNow, out JsonObject current, out JsonObject next, out long start, out long end)
		{
			JsonArray missions = (JsonArray)AllianceMissions()["missions"];
			long cycle = missions.Sum(m => Protocol.AsLong(m["durationHours"]) * 3600L);
			long into = serverNow % cycle;
			start = serverNow - into;
			int i = 0;
			while (into >= Protocol.AsLong(missions[i]["durationHours"]) * 3600L)
			{
				long length = Protocol.AsLong(missions[i]["durationHours"]) * 3600L;
				into -= length;
				start += length;
				i++;
			}
			current = (JsonObject)missions[i];
			next = (JsonObject)missions[(i + 1) % missions.Count];
			end = start + Protocol.AsLong(current["durationHours"]) * 3600L;
		}

		/// <summary>
		/// The alliance's record of the running mission; a new mission starts a fresh one, once the
		/// ended one has paid its contributors (SettleMission).
		/// </summary>
		private JsonObject MissionState(JsonObject alliance, string accountId, string missionId, long start)
		{
			JsonObject state = alliance["mission"] as JsonObject;
			if (state == null || (string)state["id"] != missionId || Protocol.AsLong(state["start"]) != start)
			{
				if (state != null && Protocol.AsLong(state["start"]) < start)
				{
					SettleMission(alliance, state);
				}
				state = new JsonObject { ["id"] = missionId, ["start"] = start, ["points"] = new JsonObject(), ["claimed"] = new JsonObject(), ["seen"] = new JsonArray() };
				alliance["mission"] = state;
			}
			return state;
		}

		/// <summary>
		/// An ended mission pays the members who earned points in it, by a claimable inbox message:
		/// the "contributorRewards" of their rank among them (the most points first, as the
		/// contributors are listed), the rewards of the collective goals the alliance reached and the
		/// "leaderboardRewards" of the first tier whose "topRank" holds the alliance's place on the
		/// leaderboard, which ends with the mission.
		/// </summary>
		private void SettleMission(JsonObject alliance, JsonObject state)
		{
			JsonObject mission = ((JsonArray)AllianceMissions()["missions"]).OfType<JsonObject>().FirstOrDefault(m => (string)m["ID"] == (string)state["id"]);
			if (mission == null)
			{
				return;
			}
			JsonObject points = (JsonObject)state["points"];
			long all = points.Sum(p => Protocol.AsLong(p.Value));
			int place = AlliancesByScore().ToList().IndexOf(alliance) + 1;
			JsonNode tier = ((JsonArray)AllianceMissions()["leaderboardRewards"]).FirstOrDefault(t => place <= Protocol.AsLong(t["topRank"]));
			JsonNode[] collective = ((JsonArray)mission["CollectiveGoals"]).Where(g => all >= Protocol.AsLong(g["target"])).SelectMany(g => (JsonArray)g["rewards"])
				.Concat(tier != null ? (JsonArray)tier["Rewards"] : new JsonArray()).ToArray();
			JsonArray byRank = mission["contributorRewards"] as JsonArray ?? new JsonArray();
			long end = Protocol.AsLong(state["start"]) + Protocol.AsLong(mission["durationHours"]) * 3600L;
			string id = "alliance_mission_" + (string)state["id"] + "_" + Protocol.AsLong(state["start"]);
			int rank = 0;
			foreach (var member in points.Where(p => Protocol.AsLong(p.Value) > 0 && Rank(alliance, p.Key) != null).OrderByDescending(p => Protocol.AsLong(p.Value)).ThenBy(p => p.Key, StringComparer.Ordinal).ToList())
			{
				Account account = _accounts.Find(member.Key);
				JsonNode[] mine = (rank < byRank.Count ? ((JsonArray)byRank[rank]).ToArray() : new JsonNode[0]).Concat(collective).ToArray();
				rank++;
				if (account == null || account.User == null || mine.Length == 0)
				{
					continue;
				}
				Inbox(account)[id] = new JsonObject
				{
					["id"] = id, ["priority"] = 1, ["type"] = "ClaimableMessage", ["timestamp"] = end, ["expirationDate"] = 0,
					["rewards"] = new JsonArray(mine.Select(r => r.DeepClone()).ToArray()), ["seen"] = false, ["localization"] = true,
					["subject"] = "tf_inbox_alliance_mission_title", ["from"] = "tf_inbox_from_alliance", ["header"] = "tf_inbox_alliance_mission_title",
					["body"] = "tf_inbox_alliance_mission_body", ["buttonLabel"] = "tf_inbox_claim",
					["localizedTokens"] = new JsonObject { ["title"] = "tf_inbox_alliance_mission_title", ["body"] = "tf_inbox_alliance_mission_body" }
				};
				Changed(account);
			}
		}

		/// <summary>The alliances as the leaderboard ranks them: the highest score first.</summary>
		private IEnumerable<JsonObject> AlliancesByScore()
		{
			return _alliances.Values.OrderByDescending(a => Protocol.AsLong(a["score"])).ThenBy(a => (string)a["id"], StringComparer.Ordinal);
		}

		/// <summary>Every alliance that keeps the record of an ended mission is paid for it, whoever's request comes first.</summary>
		private void SettleEndedMissions(long serverNow)
		{
			JsonObject current, next;
			long start, end;
			CurrentMission(serverNow, out current, out next, out start, out end);
			foreach (JsonObject alliance in _alliances.Values.Where(a => a["mission"] != null).ToList())
			{
				MissionState(alliance, null, (string)current["ID"], start);
			}
		}
		#endregion
	}
}
