// Stand-in for the game's server: survival mode ("red alerts", SurvivalModeController/*), worked
// out from the player's state and the content (ProtoDB ThreatNode and ScriptedBattle).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// Survival state kept in the player's state under "SurvivalMode": {Day, Team: [hero ids],
	/// Nodes: [{nodeProtoId, threatId, cleared}], NumNodesCleared, EngagedNode, ActiveBattle, Characters: {hero id: status after the day's battles}}.
	/// The threat nodes are the ThreatNode prototypes; each UTC day they roll over: every node is
	/// open again with the next threat of its pool. The team starts as the player's first superteam.
	/// </summary>
	public sealed partial class TransactionService
	{
		#region Actions
		/// <summary>The player's survival state, as the survival screens read it.</summary>
		private JsonObject GetSurvivalModeInfo(Account account, JsonObject body, long serverNow)
		{
			JsonObject state = SurvivalState(account, serverNow);
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["userData"] = SurvivalUserData(account, state, serverNow) };
			return reply;
		}

		/// <summary>Body {"team": [hero ids]}: the survival team; every hero must be owned, none twice.</summary>
		private JsonObject UpdateSurvivalTeam(Account account, JsonObject body, long serverNow)
		{
			JsonArray team = body["team"] as JsonArray;
			var owned = ((JsonArray)account.User["CharacterData"]["OwnedCharacters"]).OfType<JsonObject>().Select(c => (string)c["ID"]).ToList();
			var ids = (team ?? new JsonArray()).Select(t => (string)t).Where(t => !string.IsNullOrEmpty(t)).ToList();
			if (team == null || ids.Any(id => !owned.Contains(id)) || ids.Distinct().Count() != ids.Count)
			{
				return Failed(serverNow, "invalid_team");
			}
			SurvivalState(account, serverNow)["Team"] = new JsonArray(ids.Select(id => (JsonNode)id).ToArray());
			Changed(account);
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject();
			return reply;
		}

		/// <summary>
		/// Body {"nodeIndex"}: fights the node's threat with the survival team, while no other node
		/// is engaged and the node is not cleared.
		/// </summary>
		private JsonObject StartSurvivalBattle(Account account, JsonObject body, long serverNow)
		{
			JsonObject state = SurvivalState(account, serverNow);
			JsonArray nodes = (JsonArray)state["Nodes"];
			int index = (int)Protocol.AsLong(body["nodeIndex"]);
			JsonArray team = new JsonArray(((JsonArray)state["Team"]).Select((id, i) => (JsonNode)new JsonObject { ["characterId"] = (string)id, ["teamPosition"] = i }).ToArray());
			long engaged = Protocol.AsLong(state["EngagedNode"]);

			string code = nodes.Count == 0 ? "NoNodesData"
				: index < 0 || index >= nodes.Count ? "InvalidNodeIndex"
				: engaged >= 0 && engaged != index ? "AnotherNodeAlreadyEngaged"
				: (bool)nodes[index]["cleared"] ? "NodeAlreadyCleared"
				: team.Count == 0 ? "EmptyTeamProvided"
				: null;
			if (code != null)
			{
				JsonObject failed = Protocol.Ok(serverNow);
				failed["result"] = new JsonObject { ["startBattleResultCode"] = code, ["error"] = "survival_start_refused" };
				return failed;
			}

			JsonObject node = _content.Proto("ThreatNode", (string)nodes[index]["nodeProtoId"]);
			string battleId = ((string)node["ThreatPool"][(string)nodes[index]["threatId"]]["ScriptedBattleID"]).ToLowerInvariant();
			JsonObject battle = _content.Proto("ScriptedBattle", battleId);
			string instanceId = "survival_" + account.Id + "_" + serverNow + "_" + (++_battleSerial);
			JsonObject instance = NewBattleInstance(account, instanceId, battleId, battle, team, null, serverNow);
			instance["IsSurvivalMode"] = true;
			instance["SurvivalNode"] = index;

			account.User["BattleInstances"] = new JsonArray(instance);
			state["EngagedNode"] = index;
			state["ActiveBattle"] = new JsonObject { ["ID"] = instanceId, ["StartedAt"] = serverNow };
			Changed(account);

			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["startBattleResultCode"] = "Success", ["battleInstance"] = instance.DeepClone() };
			return reply;
		}

		/// <summary>Body {"ids"}: battles left unfinished are settled; none are kept, so this succeeds.</summary>
		private JsonObject ConsumeAbandonedBattles(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["success"] = true };
			return reply;
		}
		#endregion

		#region Rules
		/// <summary>
		/// A finished survival battle: a win clears its node; the node is no longer engaged; the
		/// heroes keep the state they ended in (health, shields) for the day's next battles.
		/// </summary>
		private void FinishSurvivalBattle(Account account, JsonObject instance, bool conquered, JsonObject heroStatus, long serverNow)
		{
			JsonObject state = SurvivalState(account, serverNow);
			JsonObject kept = state["Characters"] as JsonObject ?? new JsonObject();
			foreach (var hero in heroStatus ?? new JsonObject())
			{
				kept[hero.Key] = hero.Value?.DeepClone();
			}
			state["Characters"] = kept;
			int index = (int)Protocol.AsLong(instance["SurvivalNode"]);
			JsonArray nodes = (JsonArray)state["Nodes"];
			if (conquered && index >= 0 && index < nodes.Count && !(bool)nodes[index]["cleared"])
			{
				nodes[index]["cleared"] = true;
				state["NumNodesCleared"] = Protocol.AsLong(state["NumNodesCleared"]) + 1;
			}
			state["EngagedNode"] = -1;
			state["ActiveBattle"] = null;
		}

		private JsonObject SurvivalState(Account account, long serverNow)
		{
			long today = serverNow / SecondsPerDay;
			JsonObject state = account.User["SurvivalMode"] as JsonObject;
			if (state == null)
			{
				JsonArray first = Team(account, 0) ?? new JsonArray();
				state = new JsonObject
				{
					["Day"] = -1,
					["Team"] = new JsonArray(first.OfType<JsonObject>().Select(s => (string)s["characterId"]).Where(h => !string.IsNullOrEmpty(h)).Select(h => (JsonNode)h).ToArray())
				};
				account.User["SurvivalMode"] = state;
			}
			if (Protocol.AsLong(state["Day"]) != today)
			{
				var nodes = new JsonArray();
				foreach (var node in _content.Protos("ThreatNode").OrderBy(n => n.Key, StringComparer.Ordinal))
				{
					var pool = ((JsonObject)node.Value["ThreatPool"]).Select(t => t.Key).OrderBy(t => t, StringComparer.Ordinal).ToList();
					if (pool.Count > 0)
					{
						nodes.Add(new JsonObject { ["nodeProtoId"] = node.Key, ["threatId"] = pool[(int)(today % pool.Count)], ["cleared"] = false });
					}
				}
				state["Day"] = today;
				state["Nodes"] = nodes;
				state["NumNodesCleared"] = 0;
				state["EngagedNode"] = -1;
				state["ActiveBattle"] = null;
				state["Characters"] = new JsonObject();
			}
			return state;
		}

		private JsonObject SurvivalUserData(Account account, JsonObject state, long serverNow)
		{
			JsonArray nodes = (JsonArray)state["Nodes"];
			// Heroes not yet fought today have no status: the client shows them at full health.
			JsonNode allCharacters = state["Characters"]?.DeepClone() ?? new JsonObject();
			return new JsonObject
			{
				["nextRolloverTime"] = (serverNow / SecondsPerDay + 1) * SecondsPerDay,
				["numNodesCleared"] = Protocol.AsLong(state["NumNodesCleared"]),
				["survivalModeComplete"] = nodes.Count > 0 && nodes.All(n => (bool)n["cleared"]),
				["engagedNode"] = Protocol.AsLong(state["EngagedNode"]),
				["activeBattle"] = state["ActiveBattle"]?.DeepClone(),
				["activeBattleRewardsTier"] = 0,
				["lastRegeneratedThreats"] = Protocol.AsLong(state["Day"]) * SecondsPerDay,
				["nodes"] = new JsonArray(nodes.OfType<JsonObject>().Select(n => (JsonNode)ThreatView(account, n, serverNow)).ToArray()),
				["abandonedBattleResults"] = new JsonObject(),
				["playerData"] = new JsonObject { ["team"] = state["Team"].DeepClone(), ["allCharacters"] = allCharacters }
			};
		}

		/// <summary>A node as the map shows it: with the battle of its threat (the enemies it fields), not yet fought.</summary>
		private JsonObject ThreatView(Account account, JsonObject node, long serverNow)
		{
			JsonObject view = (JsonObject)node.DeepClone();
			JsonObject proto = _content.Proto("ThreatNode", (string)node["nodeProtoId"]);
			string battleId = ((string)proto["ThreatPool"][(string)node["threatId"]]["ScriptedBattleID"]).ToLowerInvariant();
			JsonObject battle = NewBattleInstance(account, "threat_" + (string)node["nodeProtoId"], battleId, _content.Proto("ScriptedBattle", battleId), new JsonArray(), null, serverNow);
			battle["IsSurvivalMode"] = true;
			view["battleInstance"] = battle;
			return view;
		}
		#endregion
	}
}
