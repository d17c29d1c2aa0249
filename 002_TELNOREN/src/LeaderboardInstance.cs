/*
 * Caches the rows of one leaderboard type and limits how often they are requested from the server.
 * GetLeaderboardData sends a profile transaction only when the configured refresh interval has
 * passed since the last successful fetch and no request is already running. Otherwise it queues an
 * event with the cached rows straight away. On success the list is rebuilt, the fetch time is
 * recorded and the event is queued. On failure the busy flag is cleared and a retry popup calls
 * GetLeaderboardData again. Callers get the rows only through the queued LeaderboardEvent.
 */
using System;
using System.Collections.Generic;

public class LeaderboardInstance {
	public LeaderboardInstance(LeaderboardType type) {
		// With a LastFetchTime of 0, the first refresh time equals the configured interval, so the
		// first call normally fetches.
		this.LastFetchTime = 0;
		this.Type = type;
		this.LeaderboardData = new List<LeaderboardEntry>();
		this.FetchingData = false;
	}

	public bool FetchingData { get; private set; }

	public long LastFetchTime { get; private set; }

	public LeaderboardType Type { get; private set; }

	public List<LeaderboardEntry> LeaderboardData { get; private set; }

	public void SendDataMessage() {
		LeaderboardEvent e = new LeaderboardEvent(LeaderboardManagerV2.ReceivedLeaderboardData, this.LeaderboardData, this.Type);
		RalveRen.Instance.GetEventManager().QueueEvent(e);
	}

	private static String LeaderboardController = "LeaderboardController";
	private static String GetDefaultLeaderboard = "GetDefaultLeaderboard";
	public void GetLeaderboardData() {
		long now = ServerTime.Now;
		long refreshTime = this.LastFetchTime + RalveRen.Instance.GetGlobalConfig().leaderboardRefreshTime;
		// While a request is running, the else branch still queues an event, carrying the current
		// and possibly empty list.
		if (now >= refreshTime && !this.FetchingData) {
			this.FetchingData = true;
			Profile p = RalveRen.Instance.GetProfile();
			Json.Builder jsonBuilder = new Json.Builder();
			jsonBuilder["type"] = this.Type.ToString();

			p.SendProfileTransaction(LeaderboardController, GetDefaultLeaderboard, jsonBuilder, OnGetLeaderboardData, OnGetLeaderboardDataFailed, true);
		}
		else {
			this.SendDataMessage();
		}
	}

	private void OnGetLeaderboardDataFailed(Json.Value jsonValue) {
		// LastFetchTime is left unchanged, so a retry passes the refresh-time check straight away.
		this.FetchingData = false;

		Helpers.ShowRetryErrorPopup("tf_cant_get_leaderboards", () => this.GetLeaderboardData(), true);
	}

	private void OnGetLeaderboardData(Json.Value jsonValue) {
		this.LeaderboardData.Clear();
		jsonValue.ForeachArray((key, value) => {
			string userKey = value["userKey"].AsString;
			string name = value["name"].AsString;
			long score = value["score"].AsLong;
			// Rank comes from position in the server array, not from score. Index 0 becomes rank
			// 1.
			int rank = key + 1;
			LeaderboardEntry entry = new LeaderboardEntry(userKey, name, score, rank);
			this.LeaderboardData.Add(entry);
		});

		this.LastFetchTime = ServerTime.Now;
		this.FetchingData = false;
		this.SendDataMessage();
	}
}
