/*
 * Declares a contract for items that display one leaderboard reward.
 */
using UnityEngine;

public interface ILeaderboardRulesItem {
	void Setup(LeaderboardReward reward);
}
