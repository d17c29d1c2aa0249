/*
 * PvP match entry: opponent name, level and trophies, plus rewards and a battle instance.
 */
using System.Collections.Generic;

public interface IPvpMatchEntry
{
	string GetOpponentName();

	int GetOpponentLevel();

	List<Reward> GetRewards();

	BattleInstance GetBattleInstance();

	int GetOpponentTrophies();
}
