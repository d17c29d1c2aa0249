/*
 * Keeps the client's copy of the rotating survival mode: its threat nodes, clear count, rollover
 * time, active battle flags, abandoned battle results and the player's team. RefetchData asks the
 * profile for the mode's info, and UpdateSurvivalModeData replaces every field from the reply,
 * hands the player part to SurvivalModePlayerData and queues an update event. OnUpdate, when
 * called repeatedly, starts the first fetch once the profile is ready. After that, whenever
 * ServerTime.Now has changed, it queues rolled-over, opened or closed events and refetches after a
 * rollover. Team edits stay local until FlushTeam sends them, while StartBattle and
 * ConsumeAbandonedBattles are server transactions. OnUpdate does nothing until Setup has supplied
 * the app.
 */
using System.Collections.Generic;

public class SurvivalModeManager
{
	public static readonly string SurvivalModeOpenedMessage = "SurvivalModeOpened";
	public static readonly string SurvivalModeClosedMessage = "SurvivalModeClosed";
	public static readonly string SurvivalModeRolledOverMessage = "SurvivalModeRolledOver";
	public static readonly string SurvivalModeUserDataUpdatedMessage = "SurvivalModeUserDataUpdated";

	/// <summary>
	/// Parsed from the startBattleResultCode field of the StartBattle reply, so these numbers must
	/// match the server's codes. TransactionFailure is also produced locally when the transaction
	/// itself fails.
	/// </summary>
	public enum StartBattleResultCode : int
	{
		Success                       = 0,
		TransactionFailure            = 1,	// internal error attempting battle transaction
		NoNodesData                   = 10,	// no nodes data -> refetch
		InvalidNodeIndex              = 11,	// invalid node index -> may have stale data
		AnotherNodeAlreadyEngaged     = 12,	// another node already engaged
		NodeAlreadyCleared            = 13,	// node already cleared
		EmptyTeamProvided             = 14,   // empty team provided
		EmptyFinalTeam                = 15,   // empty team after alive/dead filtering
		SurvivalModeExpired           = 16,   // survival mode expired
		BattleCouldNotBeStarted       = 17,   // internal error creating the battle
		ModeNotRunning                = 18,   // when a battle is started while mode is not running
	}

	// these values should "loosely" resemble what's accessible on the server
	public class ThreatNode
	{
		/// <summary>
		/// Set from one element of the nodes array by FromJson; the prototype objects are resolved
		/// lazily from these ids by the properties below.
		/// </summary>
		public string NodeProtoId { get; private set; }
		public string ThreatId { get; private set; }
		public bool Cleared { get; private set; }

		/// <summary>
		/// Raw battleInstance object from the node entry, kept unparsed.
		/// </summary>
		public Json.Value BattleJson { get; private set; }

		private ThreatNodePrototype _prototypeNode;
		public ThreatNodePrototype PrototypeNode
		{
			get
			{
				// Looked up on first access and cached. When there is no app instance or the
				// prototype isn't found, the field stays null and the lookup is retried on the
				// next access.
				if (_prototypeNode == null && RalveRen.Instance != null)
				{
					_prototypeNode = RalveRen.Instance.GetProtoDB().GetPrototype<ThreatNodePrototype>(NodeProtoId);
					DebugUtils.Assert(_prototypeNode != null, "Unable to find threat node prototype for '", NodeProtoId, "'");
				}
				return _prototypeNode;
			}
		}

		public ThreatNodePrototype.Threat PrototypeThreat
		{
			get
			{
				// Resolves the node prototype first, which may trigger its lookup, then picks the
				// threat matching this node's ThreatId.
				ThreatNodePrototype nodePrototype = PrototypeNode;
				return nodePrototype.GetThreatById(ThreatId);
			}
		}

		public static ThreatNode FromJson(Json.Value v)
		{
			return new ThreatNode
			{
        NodeProtoId = v["nodeProtoId"].AsString,
        ThreatId = v["threatId"].AsString,
        Cleared = v["cleared"].AsBoolean,

        BattleJson = v["battleInstance"],
			};
		}
	}

	/// <summary>
	/// Data accessors for the player's account
	/// </summary>
	/// <unique_id>E2DEB652-EC67-45CD-AA1C-50A075F54B87</unique_id>
	public class SurvivalModePlayerData
	{
    /// <summary>
    /// Status per character id, read from allCharacters; null until the first UpdateFromJson, which
    /// TryGetCharacterStatus allows for.
    /// </summary>
    private Dictionary<string, CharacterStatusData> _playersCharacterStatusData;

    /// <summary>
    /// Static getter to access the globalconfig survivalModeMaxTeamSize value.
    /// </summary>
    /// <value>Max size of User's Champion Team allowed in Survival Mode</value>
		static private int maxCharactersOnTeam { get { return RalveRen.Instance.GetGlobalConfig().survivalModeMaxTeamSize; } }

    public SurvivalModePlayerData()
    {
      LockLocalTeam = false;
    }

		/// <summary>
		/// While true, UpdateFromJson refreshes ServerTeam but leaves LocallyModifiedTeam alone, so
		/// edits in progress survive a refetch.
		/// </summary>
		public bool LockLocalTeam { get; set; }

  	/// <summary>
		/// Returns the user's currently selected Survival Mode team as last
    /// acknowledged by the server.
		/// </summary>
		/// <unique_id>25C5E4CB-AF33-40C1-8B21-626DFDAE4C42</unique_id>
		public List<string> ServerTeam { get; private set; }
		/// <summary>
		/// Working copy changed by the add and remove methods. Each slot holds a character id or
		/// string.Empty for a free slot, and the list is only set by UpdateFromJson, which those
		/// methods expect to have run.
		/// </summary>
		public List<string> LocallyModifiedTeam { get; private set; }
		/// <summary>
		/// Gives null both before any status data has arrived and for an unknown id.
		/// </summary>
		public CharacterStatusData TryGetCharacterStatus(string characterId)
		{
			CharacterStatusData result = null;
			if (_playersCharacterStatusData != null) {
				_playersCharacterStatusData.TryGetValue(characterId, out result);
			}
			return result;
		}

    /// <summary>
    /// Called after the server accepts the team; ServerTeam becomes a separate copy, so later local
    /// edits don't change it.
    /// </summary>
    public void OnFlushedLocallyModifiedTeam()
    {
      ServerTeam = new List<string>(LocallyModifiedTeam);
    }

    /// <summary>
    /// Append/insert or overwrite a character at the specified position into the locally modified team.
    /// </summary>
    /// <param name='characterId'>Character identifier</param>
    /// <param name='teamPosition'>Team position</param>
    /// <returns>true if the local team is modified</returns>
    public bool AddCharacterToTeamLocally(string characterId, int teamPosition = -1)
    {
      // Looked up before any check, because both choosing a default slot and the duplicate rule
      // depend on it.
      int foundAtPosition = LocallyModifiedTeam.IndexOf(characterId); 
      // Positions at or past the configured maximum are refused up front; a negative position
      // means pick a slot.
      if (teamPosition >= maxCharactersOnTeam)
        return false;

      // Example: with team [a, "", b], adding c with no position finds no c, takes the first empty
      // slot 1 and writes c there. Adding b with no position reuses its own slot 2 and returns
      // true with nothing changed.
      if (teamPosition < 0)
      {
        if (foundAtPosition >= 0)
          teamPosition = foundAtPosition;
        else
          teamPosition = LocallyModifiedTeam.IndexOf(string.Empty);
      }

      // Still negative only when the character is new and no empty slot remains, that is, the team
      // is full.
      if (teamPosition < 0)
        return false;

      // a character already on the team can't be placed at a different position.
      if (foundAtPosition >= 0 && foundAtPosition != teamPosition)
        return false;

      // Overwrites whatever id held the slot, so the character that was there leaves the team.
      LocallyModifiedTeam[teamPosition] = characterId;
      return true;
    }

    public bool RemoveCharacterFromTeamLocally(string characterId)
    {
      int pos = LocallyModifiedTeam.IndexOf(characterId);
      if (pos < 0)
        return false;
      // Frees the slot by writing string.Empty instead of removing it, so the list keeps its
      // length and the other members keep their positions.
      LocallyModifiedTeam[pos] = string.Empty;
      return true;
    }

    /// <summary>
    /// Parse and update with ServerProfile data
    /// </summary>
    /// <param name='v'>Json data</param>
    public void UpdateFromJson(Json.Value v)
    {
		// AsStringList gets an empty list as its fallback, then the team is padded with empty
		// strings up to the configured maximum. This gives the fixed-size slot list that the add
		// and remove methods rely on.
		ServerTeam = v["team"]
						.AsStringList(new List<string>())
						.PadList(string.Empty, maxCharactersOnTeam);
		if (LockLocalTeam == false)
		{
			// Copied rather than shared, so local edits never alter ServerTeam.
			LocallyModifiedTeam = new List<string>(ServerTeam);
		}

		_playersCharacterStatusData = v["allCharacters"].AsObjectDictionary(CharacterStatusData.FromJson);
    }
	}

	/// <summary>
	/// Server time of the next rollover as received; zero or less makes OnUpdate skip its rollover
	/// and open/close checks.
	/// </summary>
	public long NextRolloverTime { get; private set; }

	public long TimeRemaining
	{
		// Clamped at zero, so once the rollover has passed it reads 0 until refetched data brings
		// a new time.
		get { return Mathl.Max(0, NextRolloverTime - ServerTime.Now); }
	}

	/// <summary>
	/// Bumps the count locally between fetches; the next UpdateSurvivalModeData overwrites it with
	/// the server's value.
	/// </summary>
	public void IncrementNumNodesCleared()
	{
		++NumNodesCleared;
	}

	public int NumNodesCleared { get; private set; }

	/// <summary>
	/// Counts parsed nodes, so it needs data loaded first, since _nodes is only set by
	/// UpdateSurvivalModeData.
	/// </summary>
	public int TotalNodes
	{
		get { return _nodes.Count; }
	}

	public bool SurvivalModeComplete { get; private set; }

	public int EngagedNode { get; private set; }
	public bool ActiveBattleExists { get; private set; }

	public int ActiveBattleRewardsTier { get; private set; }

	/// <summary>
	/// Derived in UpdateSurvivalModeData by comparing the last threat regeneration time with the
	/// active battle's start time.
	/// </summary>
	public bool ActiveBattleStartedPreRollover { get; private set; }

	/// <summary>
	/// Counts results still held in the dictionary, not queued ids, and reads 0 before data has
	/// loaded.
	/// </summary>
	public int NumAbandonedBattles
	{
		get { return (_abandonedBattleResults != null) ? _abandonedBattleResults.Count : 0; }
	}

	private RalveRen	_app;
	public SurvivalModePlayerData PlayerData = new SurvivalModePlayerData();
	/// <summary>
	/// Last ServerTime.Now value OnUpdate handled; a repeated value makes OnUpdate return early.
	/// </summary>
	private long		_lastTimeChecked;
	/// <summary>
	/// Rollover time OnUpdate is waiting for; 0 means none captured yet, either at startup or just
	/// after a rollover was announced.
	/// </summary>
	private long		_cachedRolloverTime;
  /// <summary>
  /// Last completion state that was announced or taken as baseline, compared on each update to
  /// decide on opened/closed events.
  /// </summary>
  private bool    _cachedCompletionState;
	/// <summary>
	/// Set by a successful fetch; while it is false and the profile is ready, OnUpdate keeps
	/// requesting data.
	/// </summary>
	private bool		_dataLoaded;
	/// <summary>
	/// Guards RefetchData so only one request is in flight; both reply callbacks clear it.
	/// </summary>
	private bool    _isFetchingData;
	/// <summary>
	/// Results keyed by battle id, paired with the queue below that holds the same ids in the order
	/// PopNextAbandonedBattleResults hands them out.
	/// </summary>
	private Dictionary<string, BattleResultData> _abandonedBattleResults;
	private Queue<string> _abandonedBattleResultsIds;
	private List<ThreatNode> _nodes;

	// ------------------------------------------------------------------------------
	#region Setup/Teardown
	public void Setup(RalveRen app)
	{
		// _dataLoaded is reset so the next OnUpdate with a ready profile fetches fresh data.
		_app = app;
		_dataLoaded = false;

	}

	public void Teardown()
	{
		// With the app cleared, OnUpdate returns at once until Setup runs again.
		_app = null;
	}

	public void OnUpdate()
	{
		if(_app == null)
		{
			return;
		}
		
		EventManager evMgr = _app.GetEventManager();
		if(evMgr == null)
		{
			return;
		}

		// Returns straight after requesting, so the rollover logic never runs before data has
		// arrived. RefetchData ignores repeat calls while a fetch is pending.
		if (_app.GetProfile().Ready && _dataLoaded == false)
		{
			RefetchData();
			return;
		}

		if (NextRolloverTime <= 0)
		{
			return;
		}

		long currentTime = ServerTime.Now;
		// Limits the checks below to one pass per distinct server time value.
		if(currentTime == _lastTimeChecked)
		{
			return;
		}

		// Example: data arrives with NextRolloverTime 1000 while the cache is 0, so the first pass
		// only captures 1000. When ServerTime.Now reaches 1000, the rolled-over event is queued,
		// the cache resets to 0 and data is refetched. A later pass then captures whatever
		// NextRolloverTime holds at that point.
		if(currentTime >= _cachedRolloverTime)
		{
			// on initial run, there's no need to queue an event
			if (_cachedRolloverTime <= 0)
      {
        _cachedRolloverTime = NextRolloverTime;
		    // Takes the current completion state as the baseline, so no opened/closed event fires
		    // on first load.
		    _cachedCompletionState = SurvivalModeComplete;
			}
			else
			{
				evMgr.QueueEvent(new ObjectEvent(SurvivalModeRolledOverMessage));
				_cachedRolloverTime = 0;

				RefetchData();
			}			
		}

		// Fires on any change since the last recorded state: becoming complete gives the closed
		// event, and becoming incomplete gives the opened event.
		if (SurvivalModeComplete != _cachedCompletionState)
		{
			string messageName =
				SurvivalModeComplete
				? SurvivalModeClosedMessage
				: SurvivalModeOpenedMessage;

			evMgr.QueueEvent(
				new ObjectEvent(messageName));
			_cachedCompletionState = SurvivalModeComplete;
		}

		_lastTimeChecked = currentTime;
	}

	/// <summary>
	/// Returns null instead of throwing for an out-of-range index or before nodes are loaded.
	/// </summary>
	public ThreatNode GetNodeByIndex(int index)
	{
		return ((_nodes == null) || (index < 0) || (index >= _nodes.Count))
			? null
			: _nodes[index];
	}

	#endregion

	// ------------------------------------------------------------------------------
	#region Server communication

	private static readonly string ServerController						= "SurvivalModeController";
	private static readonly string ServerStartBattleEndpoint	= "StartBattle";
	private static readonly string ServerUpdateTeamEndpoint		= "UpdateTeam";
	private static readonly string ServerConsumeAbandonedBattlesEndpoint = "ConsumeAbandonedBattles";

	/// <summary>
	/// Refetch data from the survival mode controller.
	/// </summary>
	/// <unique_id>52FC7130-9423-43D9-BC4A-923244FB9A8E</unique_id>
	/// <param name="blocking">If set to <c>true</c> will show the spinner dlog while this fetch is in progress.</param>
	/// <param name="onComplete">To be called once a fetch has completed or failed</param>
	public void RefetchData(System.Action<bool> onComplete = null, bool blocking = false)
	{
    // A call made while a fetch is pending returns without ever calling its onComplete.
    if (_isFetchingData)
      return;

    _isFetchingData = true;

			_app.GetProfile().GetSurvivalModeInfo(
				(result) =>
				{
					// Data is applied and marked loaded only when userData reads as true;
					// onComplete receives that same flag.
					bool userDataJson = result["userData"].AsBoolean;
					if (userDataJson)
					{
						_dataLoaded = true;
						UpdateSurvivalModeData(result["userData"]);
					}

          // Cleared before onComplete runs, so the callback itself can start another fetch.
          _isFetchingData = false;
					if (onComplete != null)
						onComplete(userDataJson);
				},
				(result) =>
				{
					LoggingManager.LogError(result);
          _isFetchingData = false;
					if (onComplete != null)
						onComplete(false);
				});
	}

	public void StartBattle(
		int nodeIndex,
		System.Action<StartBattleResultCode> onComplete = null)
	{
		// Sends only the node index; the server decides whether the battle can start and answers
		// with a StartBattleResultCode.
		Json.Builder jsonContext = new Json.Builder();

    jsonContext["nodeIndex"] = (Json.Builder) nodeIndex;
    
    _app.GetProfile().SendProfileTransaction(
      ServerController, ServerStartBattleEndpoint, jsonContext,
			(result) =>
			{
				// On Success the battle is loaded and the game switches state before the success
				// event fires. Any other code logs the server's error text and fires the fail
				// event. onComplete runs after the event in both cases.
				StartBattleResultCode resultCode = Json.Converter.AsEnum<StartBattleResultCode>(
					result["startBattleResultCode"]);
				if (resultCode == StartBattleResultCode.Success)
				{
					OnStartBattleSuccess(result);
					RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(SurvivalModeVersusUIHub.StartBattleSuccessEventName));
				}
				else
				{
          LoggingManager.LogWarning(
						"Start survival mode battle for node " + nodeIndex + " returned " + resultCode +
						": \"" + result["error"].AsString + "\"");

					RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(SurvivalModeVersusUIHub.StartBattleFailEventName));
				}

				if (onComplete != null)
				{
					onComplete(resultCode);
				}
			},
			(result) => {
				// A failed transaction fires the same fail event and is reported to the caller as
				// TransactionFailure.
				LoggingManager.LogWarning("Start survival battle transaction failed.");
				RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(SurvivalModeVersusUIHub.StartBattleFailEventName));
				if (onComplete != null)
				{
					onComplete(StartBattleResultCode.TransactionFailure);
				}
			},
			blocking: true);
	}

	public bool LockLocalTeam
	{
		get { return PlayerData.LockLocalTeam; }
		set { PlayerData.LockLocalTeam = value; }
	}

	/// <summary>
	/// Changes only the local team; nothing reaches the server until FlushTeam.
	/// </summary>
	public bool AddCharacterToTeam(string characterId, int teamPosition = -1)
	{
		return PlayerData.AddCharacterToTeamLocally(characterId, teamPosition);
	}

	public bool RemoveCharacterFromTeam(string characterId)
	{
		return PlayerData.RemoveCharacterFromTeamLocally(characterId);
	}

	public void FlushTeam(System.Action<bool> onComplete = null, bool blocking = true)
	{
		// With no app or profile to send through, the caller gets false at once and no request is
		// made.
		if(_app == null || _app.GetProfile() == null)
		{
			if(onComplete != null)
			{
				onComplete(false);
			}

			return;
		}

    Json.Builder jsonContext = new Json.Builder();
    // Sends the whole slot list with its empty strings, so slot positions reach the server
    // unchanged.
    jsonContext["team"] = Json.Builder.Build<string>(PlayerData.LocallyModifiedTeam, Json.Factory.CreateString);

    _app.GetProfile().SendProfileTransaction(
      ServerController, ServerUpdateTeamEndpoint, jsonContext,
			(result) => {
				if(onComplete != null)
				{
          // Success means the reply's error field is null, and only then does the local team
          // become the server team.
          bool success = result["error"].IsNull;
          if (success)
            PlayerData.OnFlushedLocallyModifiedTeam();
					onComplete(success);
				}
			},
			(result) => {
				if(onComplete != null)
				{
					onComplete(false);
				}
			},
			blocking);
	}

	public BattleResultData PopNextAbandonedBattleResults()
	{
		if (NumAbandonedBattles == 0)
			return null; // shouldn't happen anyways

		string id = null;
		BattleResultData result = null;

		// ignore stale ids for now
		while (_abandonedBattleResultsIds.Count > 0 && result == null)
		{
			id = _abandonedBattleResultsIds.Dequeue();
			_abandonedBattleResults.TryGetValue(id, out result);
		}

		// The returned result is removed locally and its id is reported to the server as consumed,
		// without waiting on or checking the reply.
		if (id != null && result != null)
		{
			_abandonedBattleResults.Remove(id);
			ConsumeAbandonedBattles(null, id);
		}

		return result;
	}

	/// <summary>
	/// The params array lets one request carry one id or many. The request is non-blocking, and its
	/// success is the reply's success flag.
	/// </summary>
	private void ConsumeAbandonedBattles(System.Action<bool> onComplete, params string[] abandonedBattleIds)
	{
		if (_app == null || _app.GetProfile() == null)
		{
			if (onComplete != null)
			{
				onComplete(false);
			}

			return;
		}

    Json.Builder jsonContext = new Json.Builder();
		jsonContext["ids"] = Json.Builder.Build<string>(abandonedBattleIds, Json.Factory.CreateString);

    _app.GetProfile().SendProfileTransaction(
      ServerController, ServerConsumeAbandonedBattlesEndpoint, jsonContext,
			(result) =>
			{
        if (onComplete != null)
				{ 
          bool success = result["success"].AsBoolean;
          onComplete(success); 
        }
			},
			(result) =>
			{
				if (onComplete != null)
				{ 
          onComplete(false); 
        }
			},
			false);
	}

	#endregion

	// ------------------------------------------------------------------------------
	// Helpers/Actions:
	private void OnStartBattleSuccess(Json.Value result)
	{
		// Gathers the managers that BattleInstance.Load needs, then builds the battle from the
		// reply's battleInstance, with the player controller on one side and the AI controller on
		// the other.
		TurnBasedCombatReadyState pvpCombatReadyState = _app.GetGameStateManager().GetState(TurnBasedCombatReadyState.StateKey) as TurnBasedCombatReadyState;
		ProgressionDataManager progressionMgr = _app.GetProgressionDataManager();
		AssetManager assetMgr = _app.GetAssetManager();
		ProtoDBManager protoMgr = _app.GetProtoDB();
		GlobalConfigManager gblConfig = _app.GetGlobalConfig();
		CharacterAttributeIndex attrDb = _app.GetCharacterAttributeIndex();

		pvpCombatReadyState.OnStartBattleServerCallResponse();
		
		BattleInstance battleInstance = new BattleInstance();
		battleInstance.Load(result["battleInstance"], progressionMgr, assetMgr, protoMgr, gblConfig, attrDb,
			CharacterControllerType.PlayerCharacterController, CharacterControllerType.AICharacterControllerV2);
		// The new battle is stored as the outpost manager's current battle and used to initialize
		// the combat-ready state before the switch to that state.
		RalveRen.Instance.GetProfile().OutpostManager.CurrentBattleInstance = battleInstance;

		TurnBasedCombatReadyState turnbasedCombatReadyState = RalveRen.Instance.GetGameStateManager().GetState<TurnBasedCombatReadyState>(TurnBasedCombatReadyState.StateKey);
		turnbasedCombatReadyState.InitializeState(battleInstance);
		
		RalveRen.Instance.SwitchToState(TurnBasedCombatReadyState.StateKey, battleInstance, true);
	}

	public void UpdateSurvivalModeData(Json.Value data)
	{
		// Parse and set all data except player data.
		NextRolloverTime = data["nextRolloverTime"].AsLong;
		NumNodesCleared = data["numNodesCleared"].AsInt;
		SurvivalModeComplete = data["survivalModeComplete"].AsBoolean;
		EngagedNode = data["engagedNode"].AsInt;
		ActiveBattleExists = !data["activeBattle"].IsNull;
		ActiveBattleRewardsTier = data["activeBattleRewardsTier"].AsInt;
		// True when the threats were last regenerated at or after the active battle's StartedAt
		// time, and false when there is no active battle. Example: regeneration at 500 with a
		// battle started at 400 gives true.
		ActiveBattleStartedPreRollover = 
			ActiveBattleExists
			? data["lastRegeneratedThreats"].AsLong >= data["activeBattle"]["StartedAt"].AsLong
			: false;
		// Nodes and abandoned results are replaced wholesale on every update, not merged.
		_nodes = data["nodes"].AsObjectList(ThreatNode.FromJson);
		_abandonedBattleResults = data["abandonedBattleResults"].AsObjectDictionary(BattleResultsFromJson);

		// initialize the sorted abandoned battles queue
		_abandonedBattleResultsIds = new Queue<string>(_abandonedBattleResults.Count);
		// The id queue is rebuilt from the dictionary keys on each update, so every held result
		// gets exactly one queued id.
		foreach(string key in _abandonedBattleResults.Keys)
		{
			_abandonedBattleResultsIds.Enqueue(key);
		}

		// Parse and set player data.
		PlayerData.UpdateFromJson(data["playerData"]);

		// Notify that new data has arrived...
		_app.GetEventManager().QueueEvent(new ObjectEvent(SurvivalModeUserDataUpdatedMessage));
  }

	/// <summary>
	/// Maps one abandoned battle entry. Keys are PascalCase except the two character status maps,
	/// which come from attackCharacterStatus and defendCharacterStatus.
	/// </summary>
	BattleResultData BattleResultsFromJson(Json.Value v)
	{
		return new BattleResultData()
		{
			Conquered = v["Conquered"].AsBoolean,
			ScriptedBattleID = v["ScriptedBattleID"].AsString,
			IsPVP = v["IsPVP"].AsBoolean,
			IsSurvivalMode = v["IsSurvivalMode"].AsBoolean,
			MatchmakingBand = v["MatchmakingBand"].AsString,
			CampaignId = v["CampaignId"].AsString,
			NodeId = v["NodeId"].AsString,
			MapId = v["MapId"].AsString,
			BattleID = v["BattleID"].AsString,
			Rewards = v["Rewards"].AsObjectList(RewardFactory.CreateFromJson),
			AttackerCharacterStatus = v["attackCharacterStatus"].AsObjectDictionary(CharacterStatusData.FromJson),
      DefenderCharacterStatus = v["defendCharacterStatus"].AsObjectDictionary(CharacterStatusData.FromJson),
		};
	}
}
