// Stand-in for the game's server: the PvP arena (match list, battle start and finish, the top 100
// and the league rewards, the defence log and its revenge battles), worked out from the players'
// states and the ArenaLadder table.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed partial class TransactionService
	{
		/// <summary>How many opponents a match list offers.</summary>
		private const int MatchesPerList = 3;

		private void AddPvPHandlers()
		{
			Add("PvPMatchController/GetNewMatchList", GetNewMatchList, true);
			Add("PvPMatchController/StartBattle", StartPvPMatchBattle, true);
			Add("PvPMatchController/StartRevenge", StartRevenge, true);
			Add("RollingLeaderboardController/GetTop100", GetTop100, true);
			Add("RollingLeaderboardController/GetPvPRewardsAndUpdateUserPosition", GetPvPRewards, true);

			// The battle finish is shared with the other battles: PvP match and revenge battles are
			// settled here and every other battle goes on to the handler registered before (if any).
			Handler other;
			_handlers.TryGetValue("BattleController/FinishBattle", out other);
			Add("BattleController/FinishBattle", (account, body, serverNow) =>
				FindMatch(account, (string)body["battleInstanceID"]) != null || FindRevenge(account, (string)body["battleInstanceID"]) != null || other == null
					? FinishPvPMatchBattle(account, body, serverNow)
					: other(account, body, serverNow), true);
		}

		#region PvP actions
		/// <summary>
		/// Body {"Cost"}: a new list of opponents (kept in the player's PvPMatchData). When every match
		/// of the list was won, the new list is free and the league's completion rewards are given
		/// (returned as "rewards"); otherwise the refresh cost is paid.
		/// </summary>
		private JsonObject GetNewMatchList(Account account, JsonObject body, long serverNow)
		{
			JsonObject data = PvPData(account);
			JsonArray matches = (JsonArray)data["matches"];
			bool allWon = matches.Count > 0 && matches.OfType<JsonObject>().All(m => m["cleared"] != null && (bool)m["cleared"]);
			var rewards = new JsonArray();
			if (allWon)
			{
				foreach (JsonObject reward in LeagueRewards(League(account)))
				{
					GrantReward(account, reward);
					rewards.Add(reward.DeepClone());
				}
			}
			else if (!Pay(account, body["Cost"] as JsonObject))
			{
				return Failed(serverNow, "cannot_afford");
			}

			long trophies = Trophies(account);
			List<Account> opponents = _accounts.All
				.Where(a => a != account && a.User != null && Roster(a).Count > 0)
				.OrderBy(a => Math.Abs(Trophies(a) - trophies)).Take(MatchesPerList).ToList();
			var list = new JsonArray();
			for (int i = 0; i < MatchesPerList; i++)
			{
				Account opponent = i < opponents.Count ? opponents[i] : null;
				JsonArray defenders = opponent != null ? Roster(opponent) : SparringTeam(account, i);
				if (defenders.Count == 0)
				{
					break;
				}
				long opponentTrophies = opponent != null ? Trophies(opponent) : Math.Max(0, trophies + (i - 1) * 10);
				string id = "pvp_" + account.Id + "_" + serverNow + "_" + i;
				JsonObject battle = ArenaBattle(id, defenders, opponent != null ? opponent.Id : string.Empty,
					opponent != null ? (string)Profile(opponent)["Name"] : "Sparring " + (i + 1),
					opponent != null ? Protocol.AsLong(Profile(opponent)["Level"]) : Protocol.AsLong(Profile(account)["Level"]),
					opponentTrophies, (string)LeagueRow(opponentTrophies)?["ScriptedBattle"] ?? string.Empty);
				list.Add(new JsonObject
				{
					["cleared"] = false,
					["battleInstance"] = battle,
					["opponentTrophies"] = opponentTrophies,
					["Rank"] = i,
					["rewards"] = new JsonArray(VictoryPointsReward(VictoryGain(trophies, opponentTrophies)))
				});
			}
			data["matches"] = list;
			data["streak"] = allWon ? Protocol.AsLong(data["streak"]) + 1 : 0L;
			data["expires"] = serverNow + 24 * 3600;
			data["rank"] = PlayerRank(account);
			Changed(account);

			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["matches"] = list.Count, ["rewards"] = rewards };
			return reply;
		}

		/// <summary>
		/// Body {"battleInstanceId", "superteamIndex", "Cost"}: starts a listed, not yet won match with
		/// one of the player's non-empty teams; the reply's battleInstance holds both sides.
		/// </summary>
		private JsonObject StartPvPMatchBattle(Account account, JsonObject body, long serverNow)
		{
			JsonObject match = FindMatch(account, (string)body["battleInstanceId"]);
			if (match == null || (match["cleared"] != null && (bool)match["cleared"]))
			{
				return Failed(serverNow, "no_such_match");
			}
			return StartArenaBattle(account, (JsonObject)match["battleInstance"], body, serverNow, null);
		}

		/// <summary>
		/// Body as StartBattle, naming the revenge battle of a BattleLog entry: revenge on the player
		/// who attacked, once an entry.
		/// </summary>
		private JsonObject StartRevenge(Account account, JsonObject body, long serverNow)
		{
			JsonObject entry = FindRevenge(account, (string)body["battleInstanceId"]);
			if (entry == null || (bool)entry["revengeAttempted"])
			{
				return Failed(serverNow, "no_such_revenge");
			}
			return StartArenaBattle(account, (JsonObject)entry["revengeBattleInstance"], body, serverNow, () => entry["revengeAttempted"] = true);
		}

		/// <summary>Puts the team of "superteamIndex" into the battle once its "Cost" is paid.</summary>
		private JsonObject StartArenaBattle(Account account, JsonObject battle, JsonObject body, long serverNow, Action started)
		{
			int teamIndex = (int)Protocol.AsLong(body["superteamIndex"]);
			JsonArray teams = account.User["SuperteamData"]["Teams"] as JsonArray ?? new JsonArray();
			JsonArray team = teamIndex >= 0 && teamIndex < teams.Count ? teams[teamIndex] as JsonArray : null;
			var attackers = new JsonArray();
			foreach (JsonObject slot in (team ?? new JsonArray()).OfType<JsonObject>())
			{
				JsonObject hero = OwnedHero(account, (string)slot["characterId"]);
				if (hero != null)
				{
					attackers.Add(hero.DeepClone());
				}
			}
			if (attackers.Count == 0)
			{
				JsonObject failed = Failed(serverNow, "empty_team");
				failed["result"]["requirements"] = new JsonArray(new JsonObject { ["string"] = "Heroes in the team", ["value"] = "0" });
				return failed;
			}
			if (!Pay(account, body["Cost"] as JsonObject))
			{
				return Failed(serverNow, "cannot_afford");
			}
			battle["AttackerCharacters"] = attackers.DeepClone();
			battle["AttackerSuperteam"] = team.DeepClone();
			battle["AttackerSuperteamIndex"] = teamIndex;
			started?.Invoke();
			Changed(account);
			return Done(serverNow, new JsonObject { ["battleInstance"] = battle.DeepClone() });
		}

		/// <summary>
		/// Body {"battleInstanceID", "battleResults": {"conquered", ...}}: a won match is cleared and
		/// its victory points are given; a lost one costs the points the opponent would have won.
		/// </summary>
		private JsonObject FinishPvPMatchBattle(Account account, JsonObject body, long serverNow)
		{
			string battleId = (string)body["battleInstanceID"];
			JsonObject match = FindMatch(account, battleId);
			JsonObject revenge = match == null ? FindRevenge(account, battleId) : null;
			if (match == null && revenge == null)
			{
				return Failed(serverNow, "no_such_battle");
			}
			bool won = body["battleResults"]?["conquered"] != null && (bool)body["battleResults"]["conquered"];
			JsonObject battle = (JsonObject)(match ?? revenge)[match != null ? "battleInstance" : "revengeBattleInstance"];
			long opponentTrophies = Protocol.AsLong((match ?? revenge)["opponentTrophies"]);
			string before = (string)LeagueRow(Trophies(account))?["LocTitle"];
			long gain = won ? VictoryGain(Trophies(account), opponentTrophies) : -Math.Min(Trophies(account), VictoryGain(opponentTrophies, Trophies(account)));
			JsonObject currencies = (JsonObject)Profile(account)["Currencies"];
			currencies["VictoryPoints"] = Trophies(account) + gain;
			if (won)
			{
				if (match != null)
				{
					match["cleared"] = true;
				}
				AllianceMissionEvent(account, "WinPvPBattle", 1, serverNow);
			}
			if (revenge != null)
			{
				revenge["revengeWon"] = won;
			}
			else
			{
				LogDefence(account, battle, won, won ? gain : 0, serverNow);
			}
			battle.Remove("AttackerCharacters");
			battle.Remove("AttackerSuperteam");
			string after = (string)LeagueRow(Trophies(account))?["LocTitle"];
			PvPData(account)["rank"] = PlayerRank(account);
			Changed(account);
			return Done(serverNow, new JsonObject
			{
				["Conquered"] = won,
				["IsPVP"] = true,
				["ScriptedBattleID"] = (string)battle["ScriptedBattle"],
				["battleID"] = (string)battle["ID"],
				["MatchmakingBand"] = (string)battle["MatchmakingBand"],
				["AttackerVictoryPointCount"] = Trophies(account),
				["AttackerVictoryPointGain"] = gain,
				["DefenderVictoryPointGain"] = -gain,
				["DefenderVictoryPointCount"] = Math.Max(0, opponentTrophies - gain),
				["NewLeagueName"] = after != before ? after : null,
				["Rewards"] = new JsonArray()
			});
		}

		/// <summary>
		/// A match against another player goes into that player's BattleLog: who attacked with which
		/// heroes, whether the defence fell (the defender then loses the points the attacker won), and
		/// the revenge battle against the attacker's team.
		/// </summary>
		private void LogDefence(Account attacker, JsonObject battle, bool attackerWon, long attackerGain, long serverNow)
		{
			Account defender = _accounts.Find((string)battle["DefenderUserID"] ?? string.Empty);
			if (defender == null || defender.User == null || defender == attacker)
			{
				return;
			}
			long lost = Math.Min(Trophies(defender), attackerGain);
			Profile(defender)["Currencies"]["VictoryPoints"] = Trophies(defender) - lost;
			JsonArray heroes = (JsonArray)battle["AttackerCharacters"].DeepClone();
			JsonArray log = defender.User["BattleLog"] as JsonArray ?? new JsonArray();
			defender.User["BattleLog"] = log;
			log.Add(new JsonObject
			{
				["opponentName"] = (string)Profile(attacker)["Name"],
				["opponentTrophies"] = Trophies(attacker),
				["time"] = serverNow,
				["defeated"] = attackerWon,
				["revengeAttempted"] = false,
				["revengeWon"] = false,
				["rewards"] = new JsonArray(VictoryPointsReward(-lost)),
				["revengeBattleInstance"] = ArenaBattle("revenge_" + defender.Id + "_" + (string)battle["ID"], heroes, attacker.Id,
					(string)Profile(attacker)["Name"], Protocol.AsLong(Profile(attacker)["Level"]), Trophies(attacker), (string)battle["ScriptedBattle"])
			});
			Changed(defender);
		}

		/// <summary>
		/// The players with the most victory points (at most 100), each with their level, league and
		/// team leader, and the asking player's own rank and league.
		/// </summary>
		private JsonObject GetTop100(Account account, JsonObject body, long serverNow)
		{
			var top = new JsonArray();
			int rank = 0;
			foreach (Account player in Ranked().Take(100))
			{
				JsonObject league = LeagueRow(Trophies(player));
				top.Add(new JsonObject
				{
					["rank"] = ++rank,
					["score"] = Trophies(player),
					["data"] = new JsonObject
					{
						["userID"] = player.Id,
						["userName"] = (string)Profile(player)["Name"],
						["Level"] = Protocol.AsLong(Profile(player)["Level"]),
						["leagueName"] = (string)league?["LocTitle"],
						["leagueIcon"] = (string)league?["Icon"],
						["Characters"] = Roster(player)
					}
				});
			}
			return Done(serverNow, new JsonObject { ["playerRank"] = PlayerRank(account), ["playerLeague"] = League(account), ["top100"] = top });
		}

		/// <summary>
		/// Body {"lootTables": [...]}: the rewards of each named loot table (in the order sent, from the
		/// ArenaLadder rows), the player's rank and league, and the current league's completion reward.
		/// </summary>
		private JsonObject GetPvPRewards(Account account, JsonObject body, long serverNow)
		{
			var rewardList = new JsonArray();
			foreach (JsonNode table in body["lootTables"] as JsonArray ?? new JsonArray())
			{
				JsonObject row = Ladder().FirstOrDefault(r => (string)r["LootTableRank"] == (string)table);
				rewardList.Add(row?["Rewards"]?.DeepClone() ?? new JsonArray());
			}
			PvPData(account)["rank"] = PlayerRank(account);
			return Done(serverNow, new JsonObject
			{
				["playerRank"] = PlayerRank(account),
				["playerLeague"] = League(account),
				["rewardList"] = rewardList,
				["completionReward"] = new JsonArray(LeagueRewards(League(account)).Select(r => r.DeepClone()).ToArray())
			});
		}
		#endregion

		#region PvP helpers
		private static long Trophies(Account account)
		{
			return Protocol.AsLong(Profile(account)["Currencies"]["VictoryPoints"]);
		}

		/// <summary>Players with heroes, most victory points first (earlier accounts first on a tie).</summary>
		private IEnumerable<Account> Ranked()
		{
			return _accounts.All.Where(a => a.User != null && Roster(a).Count > 0).OrderByDescending(Trophies);
		}

		private long PlayerRank(Account account)
		{
			int index = Ranked().ToList().IndexOf(account);
			return index < 0 ? 0 : index + 1;
		}

		private List<JsonObject> Ladder()
		{
			return (_content.GameData("ArenaLadder") as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
		}

		/// <summary>The index of the highest ladder row whose trophy requirement is met (the rows rise).</summary>
		private int League(Account account)
		{
			List<JsonObject> ladder = Ladder();
			int league = 0;
			for (int i = 0; i < ladder.Count; i++)
			{
				if (Trophies(account) >= Protocol.AsLong(ladder[i]["TrophyRequirement"]))
				{
					league = i;
				}
			}
			return league;
		}

		private JsonObject LeagueRow(long trophies)
		{
			return Ladder().LastOrDefault(r => trophies >= Protocol.AsLong(r["TrophyRequirement"])) ?? Ladder().FirstOrDefault();
		}

		private IEnumerable<JsonObject> LeagueRewards(int league)
		{
			List<JsonObject> ladder = Ladder();
			return league < ladder.Count ? (ladder[league]["Rewards"] as JsonArray ?? new JsonArray()).OfType<JsonObject>() : Enumerable.Empty<JsonObject>();
		}

		/// <summary>Victory points for beating an opponent: 10, more against stronger, fewer against weaker (1..20).</summary>
		private static long VictoryGain(long own, long opponent)
		{
			return Math.Max(1, Math.Min(20, 10 + (opponent - own) / 10));
		}

		/// <summary>A player's defending heroes: their first team, or their strongest three heroes.</summary>
		private static JsonArray Roster(Account account)
		{
			JsonArray teams = account.User["SuperteamData"]?["Teams"] as JsonArray;
			var heroes = new JsonArray();
			JsonArray first = teams != null && teams.Count > 0 ? teams[0] as JsonArray : null;
			foreach (JsonObject slot in (first ?? new JsonArray()).OfType<JsonObject>())
			{
				JsonObject hero = OwnedHero(account, (string)slot["characterId"]);
				if (hero != null)
				{
					heroes.Add(hero.DeepClone());
				}
			}
			if (heroes.Count == 0)
			{
				foreach (JsonObject hero in (account.User["CharacterData"]["OwnedCharacters"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
					.OrderByDescending(h => Protocol.AsLong(h["Level"])).Take(3))
				{
					heroes.Add(hero.DeepClone());
				}
			}
			return heroes;
		}

		/// <summary>
		/// With fewer real opponents than a list holds, a sparring team: the player's own heroes,
		/// one level lower for the first list entry, equal for the second and higher for the third.
		/// </summary>
		private static JsonArray SparringTeam(Account account, int index)
		{
			JsonArray heroes = Roster(account);
			foreach (JsonObject hero in heroes.OfType<JsonObject>())
			{
				hero["Level"] = Math.Max(1, Protocol.AsLong(hero["Level"]) + index - 1);
				hero["ID"] = "sparring_" + index + "_" + (string)hero["ID"];
			}
			return heroes;
		}

		/// <summary>An arena battle against the defenders of a player (or a sparring team), in the league band of their points.</summary>
		private JsonObject ArenaBattle(string id, JsonArray defenders, string userId, string userName, long level, long trophies, string scriptedBattle)
		{
			return new JsonObject
			{
				["ID"] = id,
				["DefenderCharacterData"] = defenders,
				["DefenderSuperteam"] = TeamOf(defenders),
				["DefenderUserID"] = userId,
				["DefenderUserName"] = userName,
				["DefenderLevel"] = level,
				["MatchmakingBand"] = (string)LeagueRow(trophies)?["LocTitle"] ?? string.Empty,
				["ScriptedBattle"] = scriptedBattle,
				["IsPVP"] = true,
				["Encounters"] = EncounterOf(defenders)
			};
		}

		/// <summary>The battle's one encounter: the defending heroes in the defenders' places (3, 4, 5).</summary>
		private static JsonArray EncounterOf(JsonArray heroes)
		{
			var defenders = new JsonArray();
			for (int i = 0; i < heroes.Count; i++)
			{
				defenders.Add(new JsonObject { ["CharacterID"] = (string)heroes[i]["ID"], ["SlotID"] = 3 + i });
			}
			return new JsonArray(new JsonObject { ["DefenderStatusEffects"] = new JsonArray(), ["Defenders"] = defenders });
		}

		private static JsonObject VictoryPointsReward(long amount)
		{
			return new JsonObject { ["Type"] = "Currency", ["ID"] = "proto_currency_victorypoints", ["Amount"] = amount, ["Rank"] = 0 };
		}

		private static JsonArray TeamOf(JsonArray heroes)
		{
			var team = new JsonArray();
			for (int i = 0; i < heroes.Count; i++)
			{
				team.Add(new JsonObject { ["characterId"] = (string)heroes[i]["ID"], ["teamIndex"] = 0, ["teamPosition"] = i });
			}
			return team;
		}

		private static JsonObject PvPData(Account account)
		{
			JsonObject data = account.User["PvPMatchData"] as JsonObject;
			if (data == null || data["matches"] == null)
			{
				data = new JsonObject { ["streak"] = 0L, ["expires"] = 0L, ["rank"] = 0L, ["matches"] = new JsonArray() };
				account.User["PvPMatchData"] = data;
			}
			return data;
		}

		private static JsonObject FindRevenge(Account account, string battleId)
		{
			JsonArray log = account.User?["BattleLog"] as JsonArray;
			return log?.OfType<JsonObject>().FirstOrDefault(e => (string)e["revengeBattleInstance"]["ID"] == battleId);
		}

		private static JsonObject FindMatch(Account account, string battleId)
		{
			JsonArray matches = account.User?["PvPMatchData"]?["matches"] as JsonArray;
			return matches?.OfType<JsonObject>().FirstOrDefault(m => (string)m["battleInstance"]["ID"] == battleId);
		}
		#endregion
	}
}
