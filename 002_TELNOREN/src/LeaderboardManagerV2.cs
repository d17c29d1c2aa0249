/*
 * Holds leaderboard data types and LeaderboardManagerV2, which keeps three pieces of state
 * refilled from server JSON: an accumulated score delta, the current leaderboard ids and the
 * expired leaderboards awaiting collection. Setup must run before the update and claim methods,
 * and Teardown nulls both lists, so Setup is needed again after it. GetRankPercentile turns a rank
 * and player count into a localized top or bottom percentage.
 */
using System.Collections.Generic;

using UnityEngine;

public class LeaderboardCollectible
{
	public string id;
	public string name;

	public long userRank;
	public long count;
	public bool eligible;
}

public class LeaderboardEvent : IEvent
{
	private string _name = null;
	private object _object = null;
	private LeaderboardType _type;

	public LeaderboardEvent(string n, object o, LeaderboardType type)
	{
		_name = n;
		_object = o;
		_type = type;
	}

	// IEvent implementation
	public string GetName() { return _name; }
	public object GetData() { return _object; }

	public LeaderboardType GetLeaderboardType() { return _type; }
	/// <summary>
	/// Returns null when the payload is not a List&lt;LeaderboardEntry&gt;.
	/// </summary>
	public List<LeaderboardEntry> GetLeaderboardData() { return _object as List<LeaderboardEntry>; }
}

public class Leaderboard
{
	public List<LeaderboardReward> rewards = new List<LeaderboardReward>();
	public List<LeaderboardCell> entries = new List<LeaderboardCell>();
	public long currentRank = 0;
	public long count = 0;

	public long startTime;
	public long endTime;

	public string title;
	public string description;

	public int GetLeaderboardTimeRemaining()
	{ 
		// The difference from ServerTime.Now is cast to int and clamped at 0, so an ended board
		// reports 0.
		return Mathf.Max((int) (endTime - ServerTime.Now), 0);
	}

	/// <summary>
	/// Resets only rewards, entries, rank and count; times, title and description are kept.
	/// </summary>
	public void Clear()
	{
		rewards.Clear();
		entries.Clear();
		currentRank = 0;
		count = 0;
	}
}

public class LeaderboardReward
{
	public float percentile;
	public string type;
	public string itemName;
	public string category;
	public long amount;
	public long rank;
}


public class LeaderboardCell
{
	public long rank;
	public long score;
	public string username;
	public long level;

	public LeaderboardCell()
	{
		rank = 0;
		score = 0;
		username = string.Empty;
		level = 0;
	}
}

public class CurrentLeaderboard
{
	public string Id;
}

public class LeaderboardManagerV2
{
	public static readonly string LeaderboardController = "LeaderboardController";
	public static readonly string ClaimRewardAction = "ClaimReward";

	public static string ReceivedLeaderboardData = "ReceivedLeaderboardData";

	/// <summary>
	/// Summed across UpdateLeaderboardDelta calls until Setup or Teardown resets it to 0.
	/// </summary>
	public long scoreDelta;

	private List<LeaderboardCollectible> _collectibles = null;
	private List<CurrentLeaderboard> _currentLeaderboard = null;

	public void Setup()
	{
		scoreDelta = 0;
		_collectibles = new List<LeaderboardCollectible>();
		_currentLeaderboard = new List<CurrentLeaderboard>();
	}

	public bool CanCollect()
	{
		bool can_collect = false;

		if (_collectibles.Count > 0)
		{
			can_collect = true;
		}

		return can_collect;
	}
	
	public void UpdateLeaderboardDelta(Json.Value json)
	{
		// Each property's value is read as a long and added. For example, {"a":5,"b":10} adds 15
		// and makes two tracking calls. Tracking is skipped when RalveRen.Instance is null, and it
		// casts the amount to int and the level to byte.
		json.ForeachObject(
			(k, data) => {
				long amount = data.AsLong;
				scoreDelta += amount;
				RalveRen app = RalveRen.Instance;
				if (app != null)
				{
					app.GetTrackingManager().GlobalTrack(
						"leaderboard_points_earned",
						(int) amount,
						"economy",
						"leaderboard",
						string.Empty, 
						null, 
						(byte) app.GetProfile().ProfileData.Level); 
				}
			}
		);
	}

	public void UpdateCurrentLeaderboard(Json.Value json)
	{
		// Each call replaces the whole list rather than appending to it.
		_currentLeaderboard.Clear();
		json.ForeachArray(
			(i, v) => {
				CurrentLeaderboard cli = new CurrentLeaderboard();
				cli.Id = v["id"].AsString;
				
				_currentLeaderboard.Add(cli);
			}
		);
	}

	public List<CurrentLeaderboard> GetCurrentLeaderboard()
	{ return _currentLeaderboard; }


	public void ClaimExpiredLeaderboards(Json.Value json)
	{
		// Replaces the collectibles list; CanCollect and GetCollectible read from it.
		_collectibles.Clear();
		json.ForeachArray(
			(i, v) => {
				LeaderboardCollectible cli = new LeaderboardCollectible();
				cli.id = v["id"].AsString;
				cli.name = v["name"].AsString;
				cli.userRank = v["userRank"].AsLong;
				cli.count = v["count"].AsLong;
				cli.eligible = v["eligible"].AsBoolean;

				_collectibles.Add(cli);
			}
		);
	}

	public LeaderboardCollectible GetCollectible()
	{
		LeaderboardCollectible cli = null;
		// Returns the first collectible without removing it, so the same entry comes back until
		// the list is refilled.
		if (_collectibles.Count > 0)
		{
			cli = _collectibles[0];
		}
		
		return cli;
	}

	public void Teardown()
	{
		scoreDelta = 0;
		_collectibles.Clear();
		_collectibles = null;
		_currentLeaderboard.Clear();
		_currentLeaderboard = null;
	}

	public static string GetRankPercentile(long rank, long count)
	{
		LocalizationManager lm = RalveRen.Instance.GetLocalizationManager();

		string str = string.Empty;
		// Ranks at or below the midpoint read as "top", the rest as "bottom", and each is clamped
		// to at least 1%. With count 10 the midpoint is 5.5: rank 3 gives 30, so top 30%, and rank
		// 8 gives 80, so bottom 100-80=20%. Rank 1 of 1000 rounds to 0 and is clamped to top 1%.
		float middle = count * 0.5f + 0.5f;
		float rankDecimal = ((float)rank / (float)count * 100);
		int rankPercentileInt = Mathf.RoundToInt(rankDecimal);
		rankPercentileInt = Mathf.Max(rankPercentileInt, 1);
		if (rank <= middle)
		{
			str = lm.T("tf_top") + " " + rankPercentileInt.ToString() + "%";
		}
		else if (rank > middle)
		{
			int bottomPercent = Mathf.RoundToInt(100 - rankDecimal);
			bottomPercent = Mathf.Max(bottomPercent, 1);
			str = lm.T("tf_bottom") + " " + bottomPercent.ToString() + "%";
		}
		return str;
	}
}
