// Stand-ins for the Google Play Games plug-in's achievement, score and leaderboard objects
// (namespace GooglePlayGames): plain records that report through the local PlayGamesPlatform.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesAchievement : IAchievement
	{
		private readonly PlayGamesPlatform _platform;

		public string id { get; set; }
		public double percentCompleted { get; set; }
		public bool completed { get { return percentCompleted >= 100.0; } }
		/// <summary>
		/// Always false in this stub; the plug-in's achievements carry the hidden flag the service
		/// returned.
		/// </summary>
		public bool hidden { get { return false; } }
		public DateTime lastReportedDate { get; private set; }

		public PlayGamesAchievement(PlayGamesPlatform platform)
		{
			_platform = platform;
		}

		public void ReportProgress(Action<bool> callback)
		{
			_platform.ReportProgress(id, percentCompleted, callback);
		}

		internal void Record(double progress)
		{
			percentCompleted = Math.Max(percentCompleted, progress);
			lastReportedDate = DateTime.UtcNow;
		}
	}

	public class PlayGamesScore : IScore
	{
		private readonly PlayGamesPlatform _platform;

		public string leaderboardID { get; set; }
		public long value { get; set; }
		public DateTime date { get; private set; }
		public string formattedValue { get { return value.ToString(); } }
		public string userID { get; private set; }
		/// <summary>
		/// Fixed at 1 in this stub; the plug-in's scores carry the rank the leaderboard service
		/// returned.
		/// </summary>
		public int rank { get { return 1; } }

		public PlayGamesScore(PlayGamesPlatform platform, string board, long score, string userId)
		{
			_platform = platform;
			leaderboardID = board;
			value = score;
			userID = userId;
			date = DateTime.UtcNow;
		}

		public void ReportScore(Action<bool> callback)
		{
			_platform.ReportScore(value, leaderboardID, callback);
		}
	}

	public class PlayGamesLeaderboard : ILeaderboard
	{
		private readonly PlayGamesPlatform _platform;
		private IScore[] _scores = new IScore[0];

		public bool loading { get { return false; } }
		public string id { get; set; }
		public UserScope userScope { get; set; }
		public UnityEngine.SocialPlatforms.Range range { get; set; }
		public TimeScope timeScope { get; set; }
		public IScore localUserScore { get { return _scores.Length > 0 ? _scores[0] : null; } }
		public uint maxRange { get { return (uint)_scores.Length; } }
		public IScore[] scores { get { return _scores; } }
		public string title { get { return id; } }

		public PlayGamesLeaderboard(PlayGamesPlatform platform)
		{
			_platform = platform;
		}

		public void SetUserFilter(string[] userIds)
		{
		}

		public void LoadScores(Action<bool> callback)
		{
			_platform.LoadScores(this, callback);
		}

		internal void SetScores(IScore[] scores)
		{
			_scores = scores ?? new IScore[0];
		}
	}
}
