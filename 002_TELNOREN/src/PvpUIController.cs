/*
 * Turns the PvP state held in the player's profile into display models and actions for the PvP
 * screens. After Setup stores the app, profile and network manager, the getters project match-list
 * entries into Matches and battle-log entries into Logs, and they expose the leaderboard and
 * league reward lists. The time helpers turn leaderboard cycles and battle times into localized
 * strings. Battle IDs are resolved by searching the current match list first and then the battle
 * log's revenge battles, and the lookup, start and inspect methods all follow that order. The
 * formatting helpers give the element hubs their "+n" and "xn" labels.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

public class PvpUIController {

	private Profile _profile;
	private RalveRen _app;
    private NetworkManager _networkMgr;
	
	public void Setup(RalveRen app, Profile profile, NetworkManager networkMgr) {
		_app = app;
		_profile = profile;
        _networkMgr = networkMgr;
	}
	
	public void Teardown() {}

    /// <summary>
    /// The cost manager resolves the config cost string into a new list on each call, so callers
    /// may keep or change the result.
    /// </summary>
    public List<Currency> GetRefreshCost() {
        string costProtoString = _app.GetGlobalConfig().pvpMatchListRefreshCost;
        List<Currency> currencies = new List<Currency>();
        _app.GetCostManager().GetCost(costProtoString, currencies);

        return currencies;
    }

	public int GetCurrentWinStreak() {
		return _profile.PvPMatchManager.matchData.streak;
	}

	/// <summary>
	/// This is static and reads its services from the given app, so it works without Setup. Only
	/// the first rolling leaderboard entry is used, and an empty list throws. The time elapsed
	/// since StartDate, modulo CycleLength, gives the position in the current cycle, and the
	/// remainder of the cycle is the time left. For example, CycleLength 604800, StartDate 1000 and
	/// server time 605000 give a diff of 604000 and 800 seconds left. Exactly on a cycle boundary,
	/// the result is the full CycleLength rather than 0.
	/// </summary>
	public static long GetLeaderboardTimeLeftInSeconds(RalveRen app) {

		List<RollingLeaderboardData.RollingLeaderboardDataEntry> rollingLeaderboardEntries =  app.GetProgressionDataManager().RollingLeaderboardData.GetEntries();

		RollingLeaderboardData.RollingLeaderboardDataEntry rollingLeaderboards = rollingLeaderboardEntries[0];

		long currentTime = app.GetNetworkManager().CurrentServerTimeUtc;

		long diffTime = currentTime - rollingLeaderboards.StartDate;

		long time = rollingLeaderboards.CycleLength - diffTime % rollingLeaderboards.CycleLength;

		return time;
	}

	public static string GetLeaderboardTimeLeft(RalveRen app) {

		LocalizationManager loc = app.GetLocalizationManager();

		long time = GetLeaderboardTimeLeftInSeconds(app);
		// With a startTime of 0, the leaderboard's remaining seconds are used unchanged as the
		// duration.
		return GetDiffTime(loc, 0, time);
	}

	/// <summary>
	/// Builds a localized duration and appends a trailing space after the day and hour parts. From
	/// one day up, it shows days and the hour component and drops minutes, so 90061 seconds gives
	/// days 1 and hours 1. Under a day, it shows hours when there is at least one and then minutes.
	/// Any duration below a minute, zero or negative included, is shown as 1 minute.
	/// </summary>
	private static string GetDiffTime(LocalizationManager loc, long startTime, long endTime) {
		System.TimeSpan diffTimeSpan = TimeSpan.FromSeconds(endTime - startTime);
		
		StringBuilder buffer = new StringBuilder();
		
		if(diffTimeSpan.TotalDays >= 1) {
			buffer.Append(loc.T("tf_time_d", "d" , diffTimeSpan.Days.ToString()));
			buffer.Append(" ");
		}
		
		if(diffTimeSpan.TotalHours >= 1) {
			buffer.Append(loc.T("tf_time_hh", "hh" , diffTimeSpan.Hours.ToString()));
			buffer.Append(" ");
		}
		
		if(diffTimeSpan.TotalDays < 1) {
			if(diffTimeSpan.TotalMinutes >= 1) {
				buffer.Append(loc.T("tf_time_mm", "mm" , diffTimeSpan.Minutes.ToString()));
			} else {
				buffer.Append(loc.T("tf_time_mm", "mm" , "1"));
			}
		}
		
		return buffer.ToString();
	}

	/// <summary>
	/// Gives the duration from BattleFoughtTime up to the current server time, meaning how long ago
	/// the battle was, in the same units that GetDiffTime treats as seconds.
	/// </summary>
	public string GetTimeLeft(LocalizationManager loc, long BattleFoughtTime) {
        long currentTime = _networkMgr.CurrentServerTimeUtc;
		return GetDiffTime(loc, BattleFoughtTime, currentTime);
	}

	public int GetCurrentLeaderboardRank(){
		return _profile.PvPMatchManager.PlayerRank;
	}

	public int GetCurrentLeaderboardLeague() {
		return _profile.PvPMatchManager.PlayerLeague;
	}

	/// <summary>
	/// For example, rank 3 gives "rank_3_pvp".
	/// </summary>
	public string GetRankIcon(int rank) {
		return "rank_" + rank + "_pvp";
	}

	/// <summary>
	/// A copy of the first reward with its Amount set to zero; the profile's reward keeps its amount.
	/// </summary>
	public Reward GetFirstCompletionReward() {
		List<Reward> rewards = _profile.PvPMatchManager.CompletionRewards;
		if(rewards.Count > 0) {
			return new Reward { ID = rewards[0].ID, Type = rewards[0].Type, Rank = rewards[0].Rank, Amount = 0 };
		}
		// No completion rewards means null, so callers must check for it.
		return null;
	}

	/// <summary>
	/// Builds one Matches per match-list entry, in list order. The leader is the first defender
	/// character, and an assert guards an empty defender list. The cost comes from the scripted
	/// battle prototype, which is looked up through the static RalveRen.Instance rather than _app.
	/// The VP shown is the opponent's trophies.
	/// </summary>
	public List<Matches> GetMatchesList() {

		List<PvPMatchManager.PvPMatchEntry> matches =  _profile.PvPMatchManager.matchData.matchList;

		List<Matches> matchList = new List<Matches>();

		for(int i=0; i < matches.Count; i++) { 
			BattleInstance battleInstance = matches[i].battleInstance;

			List<CharacterInstance> charsInstance = battleInstance.DefenderCharacterData;

            DebugUtils.Assert(charsInstance.Count > 0, "There is no defenderSuperTeam");

			CharacterInstance characterInst = charsInstance[0];

            var pvpPrototype = RalveRen.Instance.GetProtoDB().GetPrototype<ScriptedBattlePrototype>( battleInstance.ScriptedBattle);
            var cost = Helpers.GetBattleCost(pvpPrototype, matches[i].battleInstance);

			Matches match = new Matches { 
				UserId = battleInstance.DefenderUserID,
				CharacterName = battleInstance.DefenderUserName,
				CharacterLeader = characterInst,
				CharacterLevel = battleInstance.DefenderLevel,
				CharacterRank = characterInst.Rank,
				PlayerVp = new Currency(Currency.VictoryPoints, matches[i].GetOpponentTrophies()),
				Rewards = matches[i].rewards,
				Cost = cost,
				BattleId = battleInstance.ID,
                ScriptedBattle = battleInstance.ScriptedBattle,
                BattleWon = matches[i].cleared 
			};

			matchList.Add(match);
		}

		return matchList;
	}

	/// <summary>
	/// Applies the same projection to battle-log entries, built from each entry's revenge battle
	/// instance but using the log's own opponent name and time.
	/// </summary>
	public List<Logs> GetLogsList() {
		List<BattleLogEntry> logs =  _profile.BattleLogManager.GetEntries();

		List<Logs> logsList = new List<Logs>();

		for(int i=0; i < logs.Count; i++) { 
			BattleInstance battleInstance = logs[i].revengeBattleInstance;

			List<CharacterInstance> charsInstance = battleInstance.DefenderCharacterData;

            DebugUtils.Assert(charsInstance.Count > 0, "There is no defenderSuperTeam");

			CharacterInstance characterInst = charsInstance[0];

            var pvpPrototype = RalveRen.Instance.GetProtoDB().GetPrototype<ScriptedBattlePrototype>( battleInstance.ScriptedBattle);
            var cost = Helpers.GetBattleCost(pvpPrototype, logs[i].revengeBattleInstance);

			Logs log = new Logs { 
				UserId = battleInstance.DefenderUserID,
				CharacterName = logs[i].opponentName,
				CharacterLeader = characterInst,
				CharacterLevel = battleInstance.DefenderLevel,
				CharacterRank = characterInst.Rank,
				Rewards = logs[i].rewards,
				Cost = cost,
				BattleFoughtTime = logs[i].time,
				BattleId = battleInstance.ID,
                BattleWon = !logs[i].defeated,
                BattleAvenged = logs[i].revengeAttempted && logs[i].revengeWon,
                BattleRevengeFailed = logs[i].revengeAttempted && !logs[i].revengeWon
			};

			logsList.Add(log);
		}
		
		return logsList;
	}
	
	/// <summary>
	/// Without top-100 data, a new empty list is returned; otherwise the profile's own list is
	/// returned, so any change the caller makes reaches the profile.
	/// </summary>
	public List<LeaderboardRank> GetTopList() {     
        if(_profile.PvPMatchManager.top100Data == null) {
           return new List<LeaderboardRank>();
        }
		return _profile.PvPMatchManager.top100Data.entries;
	}

	/// <summary>
	/// Returned as the profile holds it, null included.
	/// </summary>
	public List<PvpRewards> GetRewardList() {     
		return _profile.PvPMatchManager.pvpRewards;
	}
	
	/// <summary>
	/// Only opens the versus screen for the battle; the battle itself is not started here.
	/// </summary>
	public void Play(string battleId) {
        VersusUIHub.VersusScreenParams versusParams = new VersusUIHub.VersusScreenParams
        {
            isBattle = true,
            pvpBattleInstanceID = battleId,
            app = _app
        };
        VersusUIHub.Show(versusParams);
	}
	
	public BattleInstance GetBattleInstanceById(string battleId) {
        IPvpMatchEntry entry = null;
        
		if (GetMatchEntry(battleId, out entry)){
            return entry.GetBattleInstance();
		}
		return null;
	}

	/// <summary>
	/// The match list wins when the same ID is in both lists, and the battle log is searched only
	/// after it; the method returns false when neither holds the ID.
	/// </summary>
	public bool StartPvpBattle(int superTeamIndex, string battleInstanceId) {
		
		if (_profile.PvPMatchManager.matchData != null) {
			PvPMatchManager.PvPMatchEntry entry = _profile.PvPMatchManager.matchData.matchList.Find(m => m.battleInstance.ID == battleInstanceId);
			if(entry != null) {
				return _profile.PvPMatchManager.StartMatchBattle(superTeamIndex, battleInstanceId);
			}
		}

		if(_profile.BattleLogManager.GetEntries() != null) {
			BattleLogEntry logEntry = _profile.BattleLogManager.GetEntries().Find(m => m.revengeBattleInstance.ID == battleInstanceId);
			if(logEntry != null) {
				return _profile.BattleLogManager.StartRevenge(superTeamIndex, battleInstanceId);
			}
		}

		return false;
	}
	
	/// <summary>
	/// Returns true for any ID in the battle log, even one the match list also contains, which
	/// StartPvpBattle would start as a normal match.
	/// </summary>
	public bool IsRevengeBattle(string battleInstanceId) {
		if(_profile.BattleLogManager.GetEntries() != null) {
			BattleLogEntry logEntry = _profile.BattleLogManager.GetEntries().Find(m => m.revengeBattleInstance.ID == battleInstanceId);
			if(logEntry != null) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns an empty list rather than null when the ID is unknown.
	/// </summary>
	public List<CharacterInstance> GetEnemyList(string battleInstanceId) {
		IPvpMatchEntry entry = null;
		
		if (GetMatchEntry(battleInstanceId, out entry)) {
			return entry.GetBattleInstance().DefenderCharacterData;
		}
		
		return new List<CharacterInstance>();
	}
	
	/// <summary>
	/// entry is set to null up front, so it is defined on every false return.
	/// </summary>
	public bool GetMatchEntry(string battleInstanceId, out IPvpMatchEntry entry) {
		entry = null;
		
		if (_profile.PvPMatchManager.matchData != null) {	
			PvPMatchManager.PvPMatchEntry matchEntry = _profile.PvPMatchManager.matchData.matchList.Find(m => m.battleInstance.ID == battleInstanceId);
			if(matchEntry != null) {
				entry = matchEntry;
				return true;
			}
		}
		
		if(_profile.BattleLogManager.GetEntries() != null) {
			BattleLogEntry logEntry = _profile.BattleLogManager.GetEntries().Find(m => m.revengeBattleInstance.ID == battleInstanceId);
			if(logEntry != null) {
				entry = logEntry;
				return true;
			}
		}
		
		return false;
	}
	
	public string ToStringPlusMinus (long value) {
		// The long is converted to float, so values above 16,777,216 may be rounded.
		return ToStringPlusMinus((float)value);
	}
	public string ToStringPlusMinus (float value) {
		// Zero counts as non-negative and gets "+", while negatives keep their own minus sign: 5
		// gives "+5" and -3 gives "-3".
		if(value >= 0) {
			return "+" + value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
		}
		return value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
	}
	public string ToStringMultiply (long value) {
		return "x" + value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
	}

    public void InspectPlayer(string userId){ 
         // The profile request receives OpenProfile as its callback, which shows the team inspect
         // for whatever profile it is handed.
         _app.GetProfile().PerformInspectProfile(userId, OpenProfile);
    }
    
    public void InspectPlayer(Matches match) {
        RemoteProfile profile = new RemoteProfile();
        profile.Setup( _app);
        IPvpMatchEntry entry = null;
        // Data loads only for match-list entries. An ID that resolves to a battle-log entry makes
        // the cast null, and an unknown ID skips Load, yet the inspect screen is shown in every
        // case.
        if (GetMatchEntry(match.BattleId, out entry)){
            profile.Load (entry as PvPMatchManager.PvPMatchEntry , match.UserId);
        }
        _app.GetHeroLibraryUIController().ShowSuperTeamInspect(profile);
    } 

    public void InspectPlayer(Logs logsData) {
        RemoteProfile profile = new RemoteProfile();
        profile.Setup( _app);
        IPvpMatchEntry entry = null;
        // Mirrors the match overload: data loads only when the ID resolves to a battle-log entry.
        if (GetMatchEntry(logsData.BattleId, out entry)){
            profile.Load (entry as BattleLogEntry , logsData.UserId);
        }
        _app.GetHeroLibraryUIController().ShowSuperTeamInspect(profile);
    } 
    
    private void OpenProfile(IProfile profile) { 
        _app.GetHeroLibraryUIController().ShowSuperTeamInspect(profile);
    }

	/// <summary>
	/// Display model for one opponent in the match list, built by GetMatchesList.
	/// </summary>
	public class Matches {
		public string CharacterName;
		public string UserId;
		public CharacterInstance CharacterLeader;
		public int CharacterLevel;
		public int CharacterRank;
		public Currency PlayerVp;
		public List<Reward> Rewards;
		public List<Currency> Cost;
		public string BattleId;
		public string ScriptedBattle;
		public bool BattleWon;
	}

	/// <summary>
	/// Display model for one battle-log row, built by GetLogsList; BattleFoughtTime is what
	/// GetTimeLeft takes.
	/// </summary>
	public class Logs {
		public string CharacterName;
		public string UserId;
		public CharacterInstance CharacterLeader;
		public int CharacterLevel;
		public int CharacterRank;
		public List<Reward> Rewards;
		public List<Currency> Cost;
		public long BattleFoughtTime;
		public string BattleId;

		public bool BattleWon;
		public bool BattleAvenged;
		public bool BattleRevengeFailed;
	}

	/// <summary>
	/// One leaderboard row; a null CharacterLeaderProtoId means PvpTopElementHub adds no portrait.
	/// </summary>
	public class LeaderboardRank {
		public CharacterInstance.SimpleCharacterInstance CharacterLeader;
		public string CharacterName;
		public string CharacterLeaderProtoId;
		public int CharacterLevel;
		public int CharacterRank;
		public Currency PlayerVp;
		public int LeaderboardPlayerRank;
		public string LeagueName;
		public string LeagueIcon;
		public string UserId;
	}
	
	/// <summary>
	/// One league in the rewards list; Index is compared with the player's current league to choose
	/// the highlighted row.
	/// </summary>
	public class PvpRewards {
		public int Index;
		public string LeagueName;
		public string LeagueIcon;
		public Currency PlayerVp;
		public int LeaderboardPlayerRank;
		public List<Reward> Rewards;
	}
}
