/*
 * Client side of PvP matchmaking and the rolling leaderboard. It sends profile transactions for a
 * new match list, the top-100 ranks, league rewards and battle starts, and parses the replies into
 * matchData, top100Data, pvpRewards and completion rewards. Setup caches the app services that the
 * other methods use, so it must run first, and Teardown drops them. Battle starts check outpost
 * conditions and the fight cost locally. On success they build a BattleInstance and switch to the
 * combat-ready state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PvPMatchManager
{
	/// <summary>
	/// One opponent in the match list; the name and level are read from the defender side of its
	/// battle instance.
	/// </summary>
	public class PvPMatchEntry : IPvpMatchEntry
	{
		public bool cleared;
		public List<Reward> rewards;
		public BattleInstance battleInstance;
		public int opponentTrophies;
		public int rank;

		public string GetOpponentName()
		{
			return battleInstance.DefenderUserName;
		}
		public int GetOpponentLevel()
		{
			return battleInstance.DefenderLevel;
		}
		public List<Reward> GetRewards()
		{
			return rewards;
		}
		public BattleInstance GetBattleInstance()
		{
			return battleInstance;
		}
		public int GetOpponentTrophies() {
			return opponentTrophies;
		}
	}

	/// <summary>
	/// Parsed match-list reply; lastUpdated is set from ServerTime.Now each time Load runs.
	/// </summary>
	public class PvPMatchData
	{
		public List<PvPMatchEntry> matchList;
		public long expires;
		public int streak;
		public long lastUpdated;
		public int rank;

		public PvPMatchData()
		{
			matchList = new List<PvPMatchEntry>();
		}
	}

	public class Top100Data
	{
		public List<PvpUIController.LeaderboardRank> entries;

		public Top100Data()
		{
			entries = new List<PvpUIController.LeaderboardRank>();
		}
	}

	private ProgressionDataManager _progData;
	private AssetManager _assetMan;
	private ProtoDBManager _protoDB;
	private GlobalConfigManager _globalConfig;
	private CharacterAttributeIndex _charIndex;
	private LocalizationManager _loc;
	private RalveRen _app;
	private CostManager _costMan;
	private Profile _profile;
	/// <summary>
	/// Both are overwritten by each top-100 or rewards reply.
	/// </summary>
	private int _playerRank;
	private int _playerLeague;

	public PvPMatchManager.PvPMatchData matchData;
	public Top100Data top100Data;

	/// <summary>
	/// Controller and action names sent with each profile transaction.
	/// </summary>
	private readonly string _controller = "PvPMatchController";
	private readonly string _action = "GetNewMatchList";
	private readonly string _actionStartBattle = "StartBattle";
	private readonly string _actionTop100 = "GetTop100";
	private readonly string _actionGetRewards = "GetPvPRewardsAndUpdateUserPosition";

	public static readonly string PvPMatchDataUpdatedEvent = "PvPMatchDataUpdated";

	public void Setup(RalveRen app)
	{
		_progData = app.GetProgressionDataManager();
		_assetMan = app.GetAssetManager();
		_protoDB = app.GetProtoDB();
		_globalConfig = app.GetGlobalConfig();
		_charIndex = app.GetCharacterAttributeIndex();
		_loc = app.GetLocalizationManager();
		_app = app;
		_costMan = app.GetCostManager();
		_profile = app.GetProfile();
	}

	public int PlayerRank
	{
		get
		{
			return _playerRank;
		}
	}

	public int PlayerLeague
	{
		get
		{
			return _playerLeague;
		}
	}

	public void GetNewMatchData(bool checkCurrency)
	{
		var costStr = _globalConfig.pvpMatchListRefreshCost;

		var costList = new List<Currency>();
		_costMan.GetCost(costStr, costList);

		// Passing checkCurrency as false makes this true whatever the balance.
		bool bHasEnoughCurrency = _profile.HasEnoughCurrencies(costList) || !checkCurrency;

		if (!bHasEnoughCurrency)
		{
			// When funds are short, the popup and early return happen only once the profile has
			// seen the PvpFlagFirstTime flag; before that the request is still sent.
			if (_app.GetProfile().ProfileData.HasSeen(PvpFlagFirstTime))
			{
				Helpers.QueueBasicPopup(
					_loc.T("tf_insufficient_funds_title"),
					_loc.T("tf_insufficient_funds_body"),
					null,
					null,
					true,
					10,
					true,
					null,
					UILayerEnums.ConfirmationLayer,
					0);
				return;
			}
		}

		var jsonParams = new Json.Builder();
		jsonParams["Dummy"] = 0;
		// Each currency of the cost is sent under Cost, keyed by its type, with its value.
		foreach(var currency in costList)
		{
			jsonParams["Cost"][currency.Type] = currency.Value;
		}

		_app.GetTrackingManager().TrackRefreshPvp(costList);

		// The reply is not parsed here; it is queued as a PvpHub.UpdateListMatchesName event for
		// listeners.
		_profile.SendProfileTransaction(_controller, _action, jsonParams, (data) =>
            {
                _app.GetEventManager().QueueEvent(new ObjectEvent(PvpHub.UpdateListMatchesName, data));
            }, null, true);
	}

	public void GetTop100()
	{
		var jsonParams = new Json.Builder();
		jsonParams["Dummy"] = 0;
		// The reply is parsed before the event is queued, so listeners already see the new
		// top100Data.
		Action<Json.Value> action = (v) => {
			OnReceivedTop100(v);
			_app.GetEventManager().QueueEvent(new ObjectEvent(PvpHub.UpdateListMatchesName, v));
		};

		_profile.SendProfileTransaction(_rollingController, _actionTop100, jsonParams, action, null, true);
	}

	private readonly string _rollingController = "RollingLeaderboardController";

	private void OnReceivedTop100(Json.Value json)
	{
		// A fresh Top100Data replaces the old one, so entries from an earlier reply never carry
		// over.
		top100Data = new Top100Data();
		top100Data.entries.Clear();
		_playerRank = json["playerRank"].AsInt;
		_playerLeague = json["playerLeague"].AsInt;
		// Each entry's leader is the first character in its data, loaded as a
		// SimpleCharacterInstance; the score becomes a VictoryPoints currency.
		json["top100"].ForeachArray((int i, Json.Value v) => {
			var characterInstance = new CharacterInstance.SimpleCharacterInstance();

			characterInstance.Setup(_app.GetAssetManager(), _app.GetProtoDB(), _app.GetGlobalConfig());
			characterInstance.Load(_app.GetCharacterAttributeIndex(), v["data"]["Characters"][0], _app.GetProgressionDataManager());

			var entry = new PvpUIController.LeaderboardRank
			{
				CharacterLeader = characterInstance,
				CharacterLeaderProtoId = v["data"]["Characters"][0]["ProtoID"].AsString,
				CharacterRank = v["data"]["Characters"][0]["Rank"].AsInt,
				LeagueIcon = v["data"]["leagueIcon"].AsString,
				LeagueName = v["data"]["leagueName"].AsString,
				CharacterName = v["data"]["userName"].AsString,
				CharacterLevel = v["data"]["Level"].AsInt,
				LeaderboardPlayerRank = v["rank"].AsInt,
				UserId = v["data"]["userID"].AsString,
				PlayerVp = new Currency(Currency.VictoryPoints, v["score"].AsInt)
			};
			top100Data.entries.Add(entry);
		});
	}

	public void GetRewards()
	{
		ArenaLadderData ladderData = _progData.ArenaLadderData;

		var lootTables = new List<string>();

		// Loot tables are sent in ladder order, which OnReceivedRewards relies on when it pairs
		// reply items with ladder entries by index.
		foreach (var ladderEntry in ladderData.LadderEntries)
		{
			lootTables.Add(ladderEntry.RewardLootTable);
		}

		var jsonParams = new Json.Builder();
		jsonParams["lootTables"] = Json.Builder.Build(lootTables.ToArray(), Json.Factory.CreateString);

		Action<Json.Value> action = (v) => {
			OnReceivedRewards(v);
			_app.GetEventManager().QueueEvent(new ObjectEvent(PvpHub.UpdateListMatchesName, v));
		};

		_profile.SendProfileTransaction(_rollingController, _actionGetRewards, jsonParams, action, null, true);
	}

	public List<PvpUIController.PvpRewards> pvpRewards;
	public static readonly string PvpFlagFirstTime = "FirstPvp";

	private void OnReceivedRewards(Json.Value json)
	{
		pvpRewards = new List<PvpUIController.PvpRewards>();

		ArenaLadderData ladderData = _progData.ArenaLadderData;

		_playerRank = json["playerRank"].AsInt;
		_playerLeague = json["playerLeague"].AsInt;
		json["rewardList"].ForeachArray((int i, Json.Value v) =>
			{
				// Reply position i selects ladder entry i, so rewardList has to match the ladder
				// in length and order.
				ArenaLadderData.ArenaLadderEntry ladderEntry = ladderData.LadderEntries[i];

				var reward = new PvpUIController.PvpRewards
				{
					Index = i,
					LeaderboardPlayerRank = ladderEntry.PlayerLimit,
					LeagueIcon = ladderEntry.Icon,
					LeagueName = ladderEntry.Title,
					PlayerVp = new Currency(Currency.VictoryPoints, ladderEntry.TrophyRequirement),
					Rewards = new List<Reward>()
				};
				v.ForeachArray((int j, Json.Value rewardJson) => {
					reward.Rewards.Add(RewardFactory.CreateFromJson(rewardJson));
				});

				// Inserting at the front reverses the order: with three ladder entries, pvpRewards
				// ends up holding entries 2, 1, 0, and each keeps its original Index.
				pvpRewards.Insert(0, reward);
			});

		// Completion rewards replace the previous list; CompletionRewards hands out copies of it.
		_completionRewards = Json.Converter.AsObjectList(json["completionReward"], RewardFactory.CreateFromJson);
	}

	public bool StartMatchBattle(int superteamIndex, string battleInstanceId)
	{
		// Outpost battle conditions are checked only when the id matches an entry in matchData; an
		// unknown id goes straight to the cost check.
		PvPMatchEntry pvpMatch = GetPvPMatchByBattleId(battleInstanceId);
		if(pvpMatch != null)
		{
			string scriptedBattle = pvpMatch.battleInstance.ScriptedBattle;

			OutpostManager outpostManager = _profile.OutpostManager;
			bool canStartBattle = outpostManager.CanStartBattle(scriptedBattle, superteamIndex);

			if(!canStartBattle)
			{
			    Helpers.QueueBasicPopup(
			        _loc.T("tf_dont_met_battle_conditions_title"),
			        _loc.T("tf_dont_met_battle_conditions_body"),
			        null,
					null,
			        true,
			        10,
			        true,
			        null,
			        UILayerEnums.ConfirmationLayer,
			        0);

				return false;
			}
		}

		string costStr = _globalConfig.pvpMatchFightCost;

		var costList = new List<Currency>();
		_costMan.GetCost(costStr, costList);

		// Unlike GetNewMatchData, this method always enforces the fight cost.
		bool bHasEnoughCurrency = _profile.HasEnoughCurrencies(costList);

		if (!bHasEnoughCurrency)
		{
		    Helpers.QueueBasicPopup(
		        _loc.T("tf_insufficient_funds_title"),
		        _loc.T("tf_insufficient_funds_body"),
		        null,
				null,
		        true,
		        10,
		        true,
		        null,
		        UILayerEnums.ConfirmationLayer,
		        0);
			return false;
		}

		var jsonParams = new Json.Builder();
		jsonParams["battleInstanceId"] = battleInstanceId;
		jsonParams["superteamIndex"] = superteamIndex;
		foreach(var currency in costList)
		{
			jsonParams["Cost"][currency.Type] = currency.Value;
		}

		Action<Json.Value> action = (json) => {
			OnStartBattleSuccess(json);
		};

		_profile.SendProfileTransaction(_controller, _actionStartBattle, jsonParams, action, null, true);
		// True means only that the request was sent; the outcome arrives in OnStartBattleSuccess.
		return true;
	}

	public void OnStartBattleSuccess(Json.Value jsonValue)
	{
		// A null error field marks success.
		bool noError = jsonValue["error"].IsNull;
		if (noError)
		{
			// The combat-ready state is told about the server response before the battle instance
			// is loaded from the reply.
			var turnBasedCombatState = RalveRen.Instance.GetGameStateManager().GetState(TurnBasedCombatReadyState.StateKey) as TurnBasedCombatReadyState;
			turnBasedCombatState.OnStartBattleServerCallResponse();

			BattleInstance instance = new BattleInstance();

			ProgressionDataManager p = RalveRen.Instance.GetProgressionDataManager();
			AssetManager a = RalveRen.Instance.GetAssetManager();
			ProtoDBManager d = RalveRen.Instance.GetProtoDB();
			GlobalConfigManager c = RalveRen.Instance.GetGlobalConfig();
			CharacterAttributeIndex i = RalveRen.Instance.GetCharacterAttributeIndex();
			instance.Load(jsonValue["battleInstance"],
				p, a, d, c, i,
				CharacterControllerType.PlayerCharacterController,
				CharacterControllerType.AICharacterControllerV2);

			if(instance != null)
			{
				var profile = RalveRen.Instance.GetProfile();
				// The instance is stored on the outpost manager and used to initialize the
				// combat-ready state before switching to it.
				profile.OutpostManager.CurrentBattleInstance = instance;

				var battleState = RalveRen.Instance.GetGameStateManager().GetState<TurnBasedCombatReadyState>(TurnBasedCombatReadyState.StateKey);
				battleState.InitializeState(instance);
				RalveRen.Instance.SwitchToState(TurnBasedCombatReadyState.StateKey, instance, true);
			}
			RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(VersusUIHub.StartBattleSuccessEventName, null));
		}
		else
		{
			RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(VersusUIHub.StartBattleFailEventName, null));
			if(!jsonValue["requirements"].IsEmpty)
			{
				string title = "Unable to Battle";
				string description = string.Empty;
				// Each requirement becomes one line of the form string: value, so an item with
				// string Level and value 10 adds "Level: 10" followed by a newline.
				jsonValue["requirements"].ForeachArray((int arrayIndex, Json.Value value) => {
					description += value["string"].AsString + ": " + value["value"].AsString + "\n";
				});

				Helpers.QueueBasicPopup(
					title,
					description,
					null,
					null,
					true,
					10,
					true,
					null,
					UILayerEnums.ConfirmationLayer,
					0);
				RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent(OutpostManager.StartBattleFailed, null));
			}
			else
			{
				// Without requirements, only the generic no-battle popup is shown, and
				// OutpostManager.StartBattleFailed is not queued.
				LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();
				Helpers.QueueBasicPopup(
					loc.T("tf_no_battle_title"),
					loc.T("tf_no_battle_body"),
					null,
					null,
					true,
					10,
					true,
					null,
					UILayerEnums.ConfirmationLayer,
					0);
			}
		}
	}

	public PvPMatchEntry GetPvPMatchByBattleId(string battleInstanceId)
	{
		PvPMatchEntry pvpMatch = null;
		// A linear scan that returns the first entry whose battle instance ID matches, or null
		// when none does.
		for(int i = 0; i < matchData.matchList.Count; ++i)
		{
			PvPMatchEntry pvpEntry = matchData.matchList[i];
			if(battleInstanceId == pvpEntry.battleInstance.ID)
			{
				pvpMatch = pvpEntry;
				break;
			}
		}

		return pvpMatch;
	}

	List<Reward> _completionRewards = new List<Reward>();
	public List<Reward> CompletionRewards
	{
		get
		{
			// Each call returns a new list, so callers can change it without touching the stored
			// rewards.
			return new List<Reward>(_completionRewards);
		}
	}

	public void Load(Json.Value json) {
		// Replaces matchData wholesale; each match gets its own BattleInstance, loaded with the
		// player and AI controller types, plus its rewards.
		matchData = new PvPMatchData();
		matchData.matchList.Clear();
		matchData.streak = json["streak"].AsInt;
		matchData.expires = json["expires"].AsLong;
		matchData.rank = json["rank"].AsInt;
		json["matches"].ForeachArray((int i, Json.Value v) => {
			PvPMatchEntry matchEntry = new PvPMatchEntry();
			matchEntry.cleared = v["cleared"].AsBoolean;
			var instance = new BattleInstance();
			instance.Load(v["battleInstance"],
				_progData, _assetMan, _protoDB, _globalConfig, _charIndex,
				CharacterControllerType.PlayerCharacterController, 
				CharacterControllerType.AICharacterControllerV2);
			matchEntry.battleInstance = instance;
			matchEntry.rewards = new List<Reward>();
			matchEntry.opponentTrophies = v["opponentTrophies"].AsInt;
			matchEntry.rank = v["Rank"].AsInt;
			v["rewards"].ForeachArray((int x, Json.Value data) => {
                Reward reward = RewardFactory.CreateFromJson(data);
				matchEntry.rewards.Add(reward);
			});

			matchData.matchList.Add(matchEntry);
		});

		matchData.lastUpdated = ServerTime.Now;

		_app.GetEventManager().QueueEvent(new ObjectEvent(PvPMatchDataUpdatedEvent, null));
	}

	public void Teardown()
	{
		// Clears the match data and cached services, so Setup has to run again before further use.
		matchData = null;
		_progData = null;
		_assetMan = null;
		_protoDB = null;
		_globalConfig = null;
		_charIndex = null;
		_loc = null;
		_costMan = null;
		_profile = null;
	}
}
