using System.Collections.Generic;

/// <summary>
/// One attack another player made on this player in PvP, from the profile's "BattleLog": who
/// attacked and when, whether the player was defeated, what was at stake, and the battle the
/// player can fight to take revenge, with whether revenge was tried and won.
/// </summary>
public class BattleLogEntry : IPvpMatchEntry
{
	public string opponentName;
	public int opponentTrophies;
	/// <summary>
	/// Server time (seconds) of the attack.
	/// </summary>
	public long time;
	public bool defeated;
	public bool revengeAttempted;
	public bool revengeWon;
	public List<Reward> rewards = new List<Reward>();
	public BattleInstance revengeBattleInstance;

	public string GetOpponentName()
	{
		return opponentName;
	}

	public int GetOpponentLevel()
	{
		return revengeBattleInstance.DefenderLevel;
	}

	public List<Reward> GetRewards()
	{
		return rewards;
	}

	public BattleInstance GetBattleInstance()
	{
		return revengeBattleInstance;
	}

	public int GetOpponentTrophies()
	{
		return opponentTrophies;
	}
}
