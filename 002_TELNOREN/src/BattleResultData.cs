/*
 * Gathers the outcome of one battle on top of what RewardContainer holds: attacker and defender
 * character status keyed by string, replay data, power scores, names, levels, leader data, victory
 * points and mode flags. Callers fill it through its settable properties. Store then writes a
 * subset of them to a Json.Builder, while CombatRating and GetNumAliveCharacters derive figures
 * from the stored state.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleResultData : RewardContainer
{
	private Dictionary<string, CharacterStatusData> attackerCharacterStatus = new Dictionary<string, CharacterStatusData>();

	private Dictionary<string, CharacterStatusData> defenderCharacterStatus = new Dictionary<string, CharacterStatusData>();

	/// <summary>
	/// Starts as an empty string, so Store writes "" rather than null when no replay was set.
	/// </summary>
	private string battleReplayData = string.Empty;

	public int AttackerPowerScore;

	public int DefenderPowerScore;

	/// <summary>
	/// AddObserver does not check for duplicates, and RemoveObserver removes only the first
	/// matching entry.
	/// </summary>
	private List<BattleResultDataObserver> _listeners = new List<BattleResultDataObserver>();

	public bool Conquered
	{
		get;
		set;
	}

	public bool IsPVP
	{
		get;
		set;
	}

	public bool IsSurvivalMode
	{
		get;
		set;
	}

	public bool StayAndConquer
	{
		get;
		set;
	}

	public string MatchmakingBand
	{
		get;
		set;
	}

	public string CampaignId
	{
		get;
		set;
	}

	public string NodeId
	{
		get;
		set;
	}

	public string MapId
	{
		get;
		set;
	}

	public int AttackerSuperTeamID
	{
		get;
		set;
	}

	public Dictionary<string, CharacterStatusData> AttackerCharacterStatus
	{
		get
		{
			return attackerCharacterStatus;
		}
		set
		{
			// Replaces the dictionary reference; Store reads the field, so the replacement is what
			// gets written.
			attackerCharacterStatus = value;
		}
	}

	public Dictionary<string, CharacterStatusData> DefenderCharacterStatus
	{
		get
		{
			return defenderCharacterStatus;
		}
		set
		{
			defenderCharacterStatus = value;
		}
	}

	public string BattleReplayData
	{
		get
		{
			return battleReplayData;
		}
		set
		{
			battleReplayData = value;
		}
	}

	public string ScriptedBattleID
	{
		get;
		set;
	}

	public string BattleID
	{
		get;
		set;
	}

	public int NumberOfDeath
	{
		get;
		set;
	}

	public string AttackerName
	{
		get;
		set;
	}

	public string DefenderName
	{
		get;
		set;
	}

	public int AttackerLevel
	{
		get;
		set;
	}

	public int DefenderLevel
	{
		get;
		set;
	}

	public string AttackerLeaderProtoId
	{
		get;
		set;
	}

	public string DefenderLeaderProtoId
	{
		get;
		set;
	}

	public int AttackerLeaderRank
	{
		get;
		set;
	}

	public int DefenderLeaderRank
	{
		get;
		set;
	}

	public int AttackerVictoryPointCount
	{
		get;
		set;
	}

	public int DefenderVictoryPointCount
	{
		get;
		set;
	}

	public int AttackerVictoryPointGain
	{
		get;
		set;
	}

	public int DefenderVictoryPointGain
	{
		get;
		set;
	}

	public string NewLeagueName
	{
		get;
		set;
	}

	/// <summary>
	/// Counts entries with Health above zero in whatever status dictionary is passed, such as
	/// AttackerCharacterStatus; zero or negative health counts as dead, and an empty dictionary
	/// gives 0.
	/// </summary>
	public int GetNumAliveCharacters(Dictionary<string, CharacterStatusData> healthDictionary)
	{
		int aliveCount = 0;
		foreach (CharacterStatusData value in healthDictionary.Values)
		{
			if (value.Health > 0)
			{
				aliveCount++;
			}
		}
		return aliveCount;
	}

	public int CombatRating
	{
		get
		{
			// Subtracts deaths from MapStateManager.MaxBattleRating with a floor of 1; if that
			// maximum were 3, one death gives 2 and five deaths give max(-2, 1) = 1.
			return Mathf.Max(MapStateManager.MaxBattleRating - NumberOfDeath, 1);
		}
	}

	/// <summary>
	/// Some JSON keys differ from the property names, e.g. NumberOfDeath becomes deathNumber.
	/// IsPVP, IsSurvivalMode, MatchmakingBand, CampaignId, NodeId, MapId, AttackerSuperTeamID,
	/// ScriptedBattleID, BattleID and the leader proto ID and rank fields are not written.
	/// </summary>
	public Json.Builder Store(OutpostManager manager)
	{
		Json.Builder obj = new Json.Builder();
		obj["outpostId"] = "notused";
		obj["conquered"] = Conquered;
		// Each status value is converted by its own Save method.
		obj["attackCharacterStatus"] = Json.Builder.Build(attackerCharacterStatus, (CharacterStatusData status) => status.Save());
		obj["defendCharacterStatus"] = Json.Builder.Build(defenderCharacterStatus, (CharacterStatusData status) => status.Save());
		obj["stayAndConquer"] = StayAndConquer;
		obj["battleReplayData"] = battleReplayData;
		obj["deathNumber"] = NumberOfDeath;
		obj["AttackerName"] = AttackerName;
		obj["DefenderName"] = DefenderName;
		obj["AttackerLevel"] = AttackerLevel;
		obj["DefenderLevel"] = DefenderLevel;
		obj["AttackerVictoryPointCount"] = AttackerVictoryPointCount;
		obj["DefenderVictoryPointCount"] = DefenderVictoryPointCount;
		obj["AttackerVictoryPointGain"] = AttackerVictoryPointGain;
		obj["DefenderVictoryPointGain"] = DefenderVictoryPointGain;
		obj["AttackerPowerScore"] = AttackerPowerScore;
		obj["DefenderPowerScore"] = DefenderPowerScore;
		obj["NewLeagueName"] = NewLeagueName;
		return obj;
	}

	public void AddObserver(BattleResultDataObserver obj)
	{
		_listeners.Add(obj);
	}

	public void RemoveObserver(BattleResultDataObserver obj)
	{
		_listeners.Remove(obj);
	}

	public override string ToString()
	{
		// Text for diagnostics built from the identifying fields; status, reward and victory point
		// data are left out.
		return string.Format("[BattleResultData: IsPVP={0}, MatchmakingBand={1}, CampaignId={2}, NodeId={3}, MapId={4}, AttackerSuperTeamID={5}, ScriptedBattleID={6}, BattleID={7}, NumberOfDeath={8}, AttackerName={9}, DefenderName={10}, AttackerLevel={11}, DefenderLevel={12},]", IsPVP, MatchmakingBand, CampaignId, NodeId, MapId, AttackerSuperTeamID, ScriptedBattleID, BattleID, NumberOfDeath, AttackerName, DefenderName, AttackerLevel, DefenderLevel);
	}
}
