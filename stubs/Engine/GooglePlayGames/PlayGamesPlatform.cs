// Stand-in for the Google Play Games plug-in's platform (namespace GooglePlayGames: PlayGamesPlatform).
// Activate makes it the engine's social platform (Social.Active). Sign-in signs in one local player on
// this machine and reports success; achievements and scores the game reports are kept here and read
// back by the load calls. There is no Play Games screen: the Show*UI calls are only recorded.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform _instance;

		private readonly PlayGamesLocalUser _localUser = new PlayGamesLocalUser();
		private readonly Dictionary<string, PlayGamesAchievement> _achievements = new Dictionary<string, PlayGamesAchievement>();
		private readonly Dictionary<string, PlayGamesScore> _scores = new Dictionary<string, PlayGamesScore>();

		/// <summary>Whether the game asked for the plug-in's debug log.</summary>
		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new PlayGamesPlatform();
				}
				return _instance;
			}
		}

		/// <summary>How often the game asked for each Play Games screen ("achievements", "leaderboards").</summary>
		public readonly List<string> ScreensShown = new List<string>();

		/// <summary>Makes this platform the one behind Social.</summary>
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser
		{
			get { return _localUser; }
		}

		public bool IsAuthenticated()
		{
			return _localUser.authenticated;
		}

		public void SignOut()
		{
			_localUser.SignOut();
		}

		public void Authenticate(ILocalUser user, Action<bool> callback)
		{
			(user ?? _localUser).Authenticate(callback);
		}

		public void Authenticate(ILocalUser user, Action<bool, string> callback)
		{
			(user ?? _localUser).Authenticate(callback);
		}

		public void LoadFriends(ILocalUser user, Action<bool> callback)
		{
			(user ?? _localUser).LoadFriends(callback);
		}

		public void LoadUsers(string[] userIds, Action<IUserProfile[]> callback)
		{
			List<IUserProfile> found = new List<IUserProfile>();
			if (userIds != null && Array.IndexOf(userIds, _localUser.id) >= 0)
			{
				found.Add(_localUser);
			}
			if (callback != null)
			{
				callback(found.ToArray());
			}
		}

		public IAchievement CreateAchievement()
		{
			return new PlayGamesAchievement(this);
		}

		/// <summary>Keeps the highest progress reported for the achievement; fails while signed out.</summary>
		public void ReportProgress(string achievementId, double progress, Action<bool> callback)
		{
			bool ok = IsAuthenticated() && !string.IsNullOrEmpty(achievementId);
			if (ok)
			{
				PlayGamesAchievement achievement;
				if (!_achievements.TryGetValue(achievementId, out achievement))
				{
					achievement = new PlayGamesAchievement(this);
					achievement.id = achievementId;
					_achievements[achievementId] = achievement;
				}
				achievement.Record(progress);
			}
			if (callback != null)
			{
				callback(ok);
			}
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null)
			{
				callback(new List<PlayGamesAchievement>(_achievements.Values).ToArray());
			}
		}

		/// <summary>No achievement catalogue ships with the game, so there are no descriptions.</summary>
		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
			if (callback != null)
			{
				callback(new IAchievementDescription[0]);
			}
		}

		public ILeaderboard CreateLeaderboard()
		{
			return new PlayGamesLeaderboard(this);
		}

		/// <summary>Keeps the local player's best score on the board; fails while signed out.</summary>
		public void ReportScore(long score, string board, Action<bool> callback)
		{
			bool ok = IsAuthenticated() && !string.IsNullOrEmpty(board);
			if (ok)
			{
				PlayGamesScore best;
				if (!_scores.TryGetValue(board, out best) || score > best.value)
				{
					_scores[board] = new PlayGamesScore(this, board, score, _localUser.id);
				}
			}
			if (callback != null)
			{
				callback(ok);
			}
		}

		public void LoadScores(string leaderboardId, Action<IScore[]> callback)
		{
			if (callback != null)
			{
				callback(ScoresOf(leaderboardId));
			}
		}

		public void LoadScores(ILeaderboard board, Action<bool> callback)
		{
			bool ok = board != null && IsAuthenticated();
			if (ok)
			{
				PlayGamesLeaderboard own = board as PlayGamesLeaderboard;
				if (own != null)
				{
					own.SetScores(ScoresOf(board.id));
				}
			}
			if (callback != null)
			{
				callback(ok);
			}
		}

		public bool GetLoading(ILeaderboard board)
		{
			return board != null && board.loading;
		}

		public void ShowAchievementsUI()
		{
			ScreensShown.Add("achievements");
		}

		public void ShowLeaderboardUI()
		{
			ScreensShown.Add("leaderboards");
		}

		internal IScore[] ScoresOf(string board)
		{
			PlayGamesScore score;
			if (board != null && _scores.TryGetValue(board, out score))
			{
				return new IScore[] { score };
			}
			return new IScore[0];
		}
	}
}
