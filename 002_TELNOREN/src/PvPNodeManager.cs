/*
 * Tracks the player's PvP conquest nodes. Load rebuilds the node list and per-node search
 * timestamps from server JSON, and the Is... checks classify a node by its countdown, pause, grace
 * and abandon flags. DetermineNodeState combines the abandon cooldown with a matching battle in
 * the profile's OutpostManager to pick a map state. HarvestNode and RetreatNode send profile
 * transactions whose callbacks record currency rewards and queue events. Setup must run first,
 * since it creates both collections that Teardown later nulls.
 */
using System.Collections.Generic;
using System;
using System.Text;

public class PvPNodeManager
{
	public static readonly string ServerArenaController = "ArenaController";
	public static readonly string ServerUnlockArena = "UnlockArena";
	
	/// <summary>
	/// Names of the events queued by OnRetreatNode and OnHarvestNode once the server answers;
	/// listeners match these exact strings.
	/// </summary>
	public static readonly string RetreatNodeEventName = "RetreatNode";
	public static readonly string HarvestNodeEventName = "HarvesttNode";

	public static readonly string HarvestAction = "HarvestPvPNode";
	public static readonly string RetreatAction = "RetreatPvPNode";

	private Profile _profile;
	private EventManager _eventManager;
	private ProtoDBManager _protoDB;
	private TrackingManager _trackingManager;

	private List<PvPNodeInstance> _nodes;
	/// <summary>
	/// Last target-search server timestamp per node, keyed by GetNodeKey; a missing key reads as 0
	/// in GetLastPvPBattleTime because TryGetValue leaves the out value at its default.
	/// </summary>
	private Dictionary<string, long> _lastRefreshTimes;

	public void Setup(TrackingManager tracking, ProtoDBManager protoDB, Profile profile, EventManager eventManager, NetworkManager networkManager)
	{
		_protoDB = protoDB;
		_profile = profile;
		_eventManager = eventManager;
		_trackingManager = tracking;

		_nodes = new List<PvPNodeInstance>();
		_lastRefreshTimes = new Dictionary<string, long>();
	}

	public void Teardown()
	{
		_lastRefreshTimes.Clear();
		_lastRefreshTimes = null;

		_nodes.Clear();
		_nodes = null;

		_trackingManager = null;
		_profile = null;
		_eventManager = null;
		_protoDB = null;
	}

	/// <summary>
	/// Joins mapId and nodeId with a colon, so "m1" and "n3" give "m1:n3"; campaignId is not used
	/// in the key.
	/// </summary>
	public static string GetNodeKey(string campaignId, string mapId, string nodeId)
	{
		StringBuilder builder = new StringBuilder();
		builder.Append(mapId);
		builder.Append(":");
		builder.Append(nodeId);
		return builder.ToString();
	}

	/// <summary>
	/// Replaces rather than merges: nodes come from the ConquestStates array, each parsed against
	/// the prototype database, and timestamps from the NodeSearchTimestamps object whose property
	/// names are node keys.
	/// </summary>
	public void Load(Json.Value data)
	{
		_nodes.Clear();

		data["ConquestStates"].ForeachArray((i, value) => {

			PvPNodeInstance newNode = new PvPNodeInstance();
			newNode.Load(value, _protoDB );
			_nodes.Add(newNode);
		});

		_lastRefreshTimes.Clear();

		data["NodeSearchTimestamps"].ForeachObject((k, value) => {
			_lastRefreshTimes[k] = value.AsLong;
		});
	}

	public long GetLastPvPBattleTime(string campaignId, string mapId, string nodeId)
	{
		long lastActionTimestamp = 0L;
		_lastRefreshTimes.TryGetValue(GetNodeKey(campaignId, mapId, nodeId), out lastActionTimestamp);
		return lastActionTimestamp;
	}

	public PvPNodeInstance FindNode(SuperteamInstance superteam)
	{
		// Returns the first non-abandoned node held by this superteam, or null; abandoned nodes
		// remain in the list but are skipped here.
		return _nodes.Find(x => x.SuperteamId == superteam.Index && x.Abandoned == false);
	}

	public PvPNodeInstance FindNode(string campaignId, string mapId, string nodeId)
	{
		// Matches all three ids and, unlike the superteam overload, also returns abandoned nodes,
		// so RetreatNode and ClearNode can reach them.
		return _nodes.Find(x => x.CampaignId == campaignId && x.MapId == mapId && x.NodeId == nodeId);
	}

	public BattleInstance GetBattleForNode(PvPNodeInstance pvpNodeData)
	{
		string campaignId = pvpNodeData.CampaignId;
		string nodeId = pvpNodeData.NodeId;
		string mapId = pvpNodeData.MapId;

		List<BattleInstance> battleInstances = _profile.OutpostManager.BattleInstances;
		return battleInstances.Find( x => x.CampaignID == campaignId && x.MapID == mapId && x.NodeID == nodeId );
	}

	public bool IsNodeHarvestable( PvPNodeInstance pvpNodeData )
	{
		bool isHarvestable = false;
		if(pvpNodeData != null)
		{
			long timeLeft = pvpNodeData.GetTimeLeft();
			// Harvestable needs the active countdown to have reached exactly zero; a node with
			// time left counts as busy instead, so the two states never overlap.
			isHarvestable = (pvpNodeData.CountdownActive && timeLeft == 0L) && !pvpNodeData.Paused && !pvpNodeData.Abandoned;
		}

		return isHarvestable;
	}

	public bool IsNodeBusy( PvPNodeInstance pvpNodeData )
	{
		bool isBusy = false;
		if(pvpNodeData != null)
		{
			long timeLeft = pvpNodeData.GetTimeLeft();
			isBusy = pvpNodeData.CountdownActive && timeLeft > 0L && !pvpNodeData.Paused;

			// An abandoned node is never busy, even while its countdown still runs.
			if(pvpNodeData.Abandoned)
			{
				isBusy = false;
			}
		}

		return isBusy;
	}

	public bool IsNodeInGracePeriod( PvPNodeInstance pvpNodeData )
	{
		bool isInGracePeriod = false;
		if(pvpNodeData != null)
		{
			long graceTimeLeft = pvpNodeData.GraceTimeLeft;
			long timeLeft = pvpNodeData.GetTimeLeft();
			// Grace needs both the grace time and the main countdown above zero, so a
			// non-abandoned node in grace also reads as busy.
			isInGracePeriod = pvpNodeData.CountdownActive && graceTimeLeft > 0L && timeLeft > 0L && !pvpNodeData.Paused;
		}

		return isInGracePeriod;
	}

	public BattleInstance GetBattleForMapAndNode(string mapProtoID, string nodeID)
	{
		List<BattleInstance> battleInstances = _profile.OutpostManager.BattleInstances;

		// Returns the first battle on this map and node in list order, whatever its campaign.
		foreach(BattleInstance battleInstance in battleInstances)
		{
			if(battleInstance.MapID == mapProtoID && 
			   battleInstance.NodeID == nodeID)
			{
				return battleInstance;
			}
		}

		return null;
	}

	public bool IsNodeTargetFound(string mapProtoID, string nodeID)
	{
		bool isTargetFound = false;

		BattleInstance battleInstance = GetBattleForMapAndNode(mapProtoID, nodeID);
		if(battleInstance != null)
		{
			isTargetFound = true;
			// Side effect: the found battle becomes OutpostManager's current battle, so
			// DetermineNodeState also selects it.
			_profile.OutpostManager.CurrentBattleInstance = battleInstance;
		}

		return isTargetFound;
	}

	public bool IsNodePaused( PvPNodeInstance pvpNodeData )
	{
		bool isPaused = false;
		if(pvpNodeData != null)
		{
			long timeLeft = pvpNodeData.GetTimeLeft();
			isPaused = timeLeft > 0L && pvpNodeData.Paused;
		}

		return isPaused;
	}

	public bool IsNodeOnCooldown(PvPNodeInstance pvpNodeData)
	{
		bool isOnCooldown = false;

		if(pvpNodeData != null)
		{
			// Cooldown length comes from the node's matchmaking band. Example:
			// CooldownAfterAbandon 600, LastModified 1000, now 1400 gives 400 < 600, so an
			// abandoned node is still cooling down; from 1600 it is not.
			MatchmakingBandPrototype band = _protoDB.GetPrototype<MatchmakingBandPrototype>(pvpNodeData.MatchmakingBand);
			long timeSinceCooldown = ServerTime.Now - pvpNodeData.LastModified;
			long cooldown = band.CooldownAfterAbandon;
			isOnCooldown = pvpNodeData.Abandoned && (timeSinceCooldown < cooldown);
		}

		return isOnCooldown;
	}

	public PvPNodeState DetermineNodeState(string campaignID,
	                                       string mapProtoID,
	                                       string nodeID, 
	                                       PvPNodeInstance pvpNodeData)
	{
		PvPNodeState nodeState = PvPNodeState.Empty;
		// The abandon cooldown takes priority over a found target, and IsNodeTargetFound with its
		// side effect runs only when the node isn't cooling down.
		if(IsNodeOnCooldown(pvpNodeData))
		{
			nodeState = PvPNodeState.OnCooldown;
		}
		else if(IsNodeTargetFound(mapProtoID, nodeID))
		{
			long lastActionTime = GetLastPvPBattleTime(campaignID, mapProtoID, nodeID);
			long refreshCooldown = RalveRen.Instance.GetGlobalConfig().findTargetsRefreshCooldown;
			long currentTime = RalveRen.Instance.GetNetworkManager().CurrentServerTimeUtc;

			// TargetFound lasts only through the refresh window after the last search. Example:
			// last search 1000, refresh cooldown 300, now 1200 gives 1300 > 1200, so TargetFound;
			// from 1300 on the node reads Empty even though a battle exists.
			bool stillOnCooldown = (lastActionTime + refreshCooldown) > currentTime;
			if(stillOnCooldown)
			{
				nodeState = PvPNodeState.TargetFound;
			}
		}

		return nodeState;
	}

	public bool HarvestNode( string campaignId, string mapId, string nodeId )
	{
		bool success = true;

		Json.Builder builder = new Json.Builder();
		builder["CampaignId"] = campaignId;
		builder["MapId"] = mapId;
		builder["NodeId"] = nodeId;
		// Returns true at once; the server's reward array arrives later in OnHarvestNode.
		_profile.SendProfileTransaction(OutpostManager.ServerBattleController, HarvestAction, builder, OnHarvestNode, null, true);

		return success;
	}

	public bool RetreatNode( string campaignId, string mapId, string nodeId )
	{
		bool success = true;

		Json.Builder builder = new Json.Builder();
		builder["CampaignId"] = campaignId;
		builder["MapId"] = mapId;
		builder["NodeId"] = nodeId;

		// Flags the node as abandoned so that no smoketrail shows up on the map when
		// outstanding transactions are still in progress on this node.
		// Plus by changing the node state to abandoned, we display the cooldown
		// downtime. (Cooldown call to action)
		PvPNodeInstance node = FindNode(campaignId, mapId, nodeId);
		if(node != null)
		{
			node.Abandoned = true;
			// Stamping the current server time starts IsNodeOnCooldown's window immediately,
			// before the server replies.
			node.LastModified = ServerTime.Now;
		}

		_profile.SendProfileTransaction(OutpostManager.ServerBattleController, RetreatAction, builder, OnRetreatNode, null, true);

		return success;
	}

	public void ClearNode(string campaignId, string mapId, string nodeId )
	{
		PvPNodeInstance matchedNodeInstance = FindNode(campaignId, mapId, nodeId);
		if(matchedNodeInstance != null)
		{
			_nodes.Remove(matchedNodeInstance);
		}
	}

	public void OnRetreatNode(Json.Value jsonValue)
	{
		_eventManager.QueueEvent( new ObjectEvent(RetreatNodeEventName, jsonValue) );
	}

	public void OnHarvestNode(Json.Value jsonValue)
	{
		// Rewards were updated on the server upon harvesting
		jsonValue.ForeachArray(
			(int i, Json.Value r) => {
				Reward reward = RewardFactory.CreateFromJson(r);
				if(reward.Type == "Currency")
				{
					// Only "Currency" rewards go to tracking, under the source "pvp_harvest";
					// other reward types appear only in the queued event.
					_trackingManager.AddCurrency(reward.ID, "pvp_harvest", String.Empty, null, Convert.ToInt32(reward.Amount));
				}
			});

		_eventManager.QueueEvent( new ObjectEvent(HarvestNodeEventName, jsonValue) );
	}

	public ArenaState GetArenaDisplayState()
	{
		bool arenaUnlocked = _profile.ProfileData.IsRoomUnlocked(MapTerminalWatchtowerRoom.RoomName);
		// The arena shows as active once the watchtower room is unlocked in profile data,
		// otherwise as locked.
		return arenaUnlocked ? ArenaState.Active : ArenaState.Locked;
	}
}
