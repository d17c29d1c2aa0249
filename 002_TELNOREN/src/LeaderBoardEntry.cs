/*
 * A leaderboard row holding user key, name, score and rank, all set only by the constructor.
 */
using UnityEngine;

public class LeaderboardEntry {
	public LeaderboardEntry(string userKey, string name, long score, int rank) {
		this.UserKey = userKey;
		this.Name = name;
		this.Score = score;
		this.Rank = rank;
	}

	public string UserKey {
		get; private set;
	}

	public string Name {
		get; private set;
	}

	public long Score {
		get; private set;
	}

	public int Rank {
		get; private set;
	}
}
