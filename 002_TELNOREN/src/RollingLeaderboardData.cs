/*
 * Keeps the list of rolling leaderboard definitions and rebuilds it from a JSON array on each
 * ReloadData. Each element supplies a key, start and end dates, a cycle length and initial points,
 * all read as longs.
 */
using System.Collections.Generic;
using UnityEngine;

public class RollingLeaderboardData : IStaticData
{
	public class RollingLeaderboardDataEntry
	{
		string _key;
		/// <summary>
		/// Filled from the startDate key and exposed as StartDate.
		/// </summary>
		long _startData;
		long _endDate;
		long _cycleLength;
		long _initialPoints;

		public string Key { get { return _key; } }
		public long StartDate { get { return _startData; } }
		public long EndDate { get { return _endDate; } }
		public long CycleLength { get { return _cycleLength; } }
		public long InitialPoints { get { return _initialPoints; } }

		public RollingLeaderboardDataEntry(Json.Value json)
		{
			Load (json);
		}

		public void Load(Json.Value json)
		{
			_key = json["key"].AsString;
			_startData = json["startDate"].AsLong;
			_endDate = json["endDate"].AsLong;
			_cycleLength = json["cycleLength"].AsLong;
			_initialPoints = json["initialPoints"].AsLong;
		}
	}

	private List<RollingLeaderboardDataEntry>	_entries = new List<RollingLeaderboardDataEntry>();

	/// <summary>
	/// Returns the live list, which the next reload clears and refills in place.
	/// </summary>
	public List<RollingLeaderboardDataEntry> GetEntries()
	{
		return _entries;
	}

	#region Data Manager

	public void Setup()
	{
	}

	public void Teardown()
	{
	}

	/// <summary>Reloads the data.</summary>
	/// <param name="jsonRoot">Json root.</param>
	public void ReloadData(Json.Value jsonRoot)
	{
		_entries.Clear();

		jsonRoot.ForeachArray((i, v)=> {
			_entries.Add(new RollingLeaderboardDataEntry(v));});
	}

	#endregion
}
