/*
 * Social platform operations built on the UnityEngine.SocialPlatforms types: authentication,
 * achievements, leaderboards, scores, users and friends. Results go to callbacks, and two calls
 * show the achievement and leaderboard UIs.
 */
using System;
using UnityEngine.SocialPlatforms;

public interface ISocialPlatformManager
{
	bool GetLoading(ILeaderboard board);

	void Authenticate(ILocalUser user, Action<bool> callback);

	IAchievement CreateAchievement();

	ILeaderboard CreateLeaderboard();

	void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback);

	void LoadAchievements(Action<IAchievement[]> callback);

	/// <summary>
	/// This overload returns scores by leaderboard ID, while the ILeaderboard overload reports only
	/// a bool.
	/// </summary>
	void LoadScores(string leaderboardID, Action<IScore[]> callback);

	void LoadScores(ILeaderboard board, Action<bool> callback);

	void LoadUsers(string[] userIds, Action<IUserProfile[]> callback);

	void LoadFriends(ILocalUser user, Action<bool> callback);

	void ReportProgress(string itemID, double progress, Action<bool> callback);

	void ReportScore(long score, string board, Action<bool> callback);

	void ShowAchievementsUI();

	void ShowLeaderboardUI();
}
