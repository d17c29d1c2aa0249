/*
 * Holds the saved state of one mission for a player, and looks up its static MissionPrototype
 * lazily the first time it is needed. A limited-time mission ends Duration (scaled by
 * SecondsInHour) after its last state change, and a Duration of -1 means there is no limit. Goal
 * progress pairs each stored count with the Count of the prototype goal at the same index. Load
 * must run first, because it sets the prototype id and creates the progress list that the other
 * methods read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionInstance {
	public enum MissionState {
		Locked,
		Active,
		Collectable,
		Finished
	}

	private string _protoID;
	private MissionState _state;
	private long _stateChangeTimestamp;
	private List<int> _storedGoalProgress;

	public MissionInstance() {
	}

	public string ProtoID {
		get {
			return _protoID;
		}
	}

	public MissionState State {
		get {
			return _state;
		}
	}

	public long StateChangeTimestamp {
		get {
			return _stateChangeTimestamp;
		}
	}

	/// <summary>
	/// A storedGoalProgress value that is missing or not an array leaves an empty list, so no goal
	/// progress is reported.
	/// </summary>
	public void Load(ProtoDBManager protoDB, Profile profile, string protoID, Json.Value data) {
		this._protoID = protoID;
		this._state = Prototype.AsEnum<MissionState>(data["state"]);
		this._stateChangeTimestamp = data["stateChangeTimestamp"].AsLong;
		this._storedGoalProgress = new List<int>();

		Json.Value storedGoalProgressArray = data["storedGoalProgress"];
		if (!storedGoalProgressArray.IsNull && storedGoalProgressArray.IsArray) {
			storedGoalProgressArray.ForeachArray((i, v) => {
				this._storedGoalProgress.Add(v.AsInt);
			});
		}
	}

	private MissionPrototype _prototype;
	/// <summary>
	/// The prototype is fetched once and cached, so later calls ignore the protoDB argument.
	/// </summary>
	public MissionPrototype GetPrototype(ProtoDBManager protoDB) {
		if (this._prototype == null) {
			this._prototype = protoDB.GetPrototype<MissionPrototype>(this._protoID);
			DebugUtils.Assert(this._prototype != null, "Could not get mission prototype for id ", this._protoID);
		}
		return this._prototype;
	}

	public bool IsLimitedTime(ProtoDBManager protoDB) {
		MissionPrototype prototype = this.GetPrototype(protoDB);
		return prototype.Duration != -1;
	}

	public bool HasExpired(ProtoDBManager protoDB) {
		return this.IsLimitedTime(protoDB) && this.GetSecondsRemaining(protoDB) <= 0;
	}

	public long GetSecondsRemaining(ProtoDBManager protoDB) {
		MissionPrototype prototype = this.GetPrototype(protoDB);
		if (!this.IsLimitedTime(protoDB)) {
			return 0;
		}
		long now = ServerTime.Now;
		// The result is not clamped and turns negative after the end time. HasExpired treats zero
		// or less as expired.
		long endTime = this._stateChangeTimestamp + prototype.Duration * DateTimeSpanUtils.SecondsInHour;
		return endTime - now;
	}

	public struct GoalProgress {
		public int current;
		public long target;
	};

	/// <summary>
	/// Passing a list lets callers reuse it, because it is cleared and refilled. Only indices
	/// present in both the stored progress and the prototype goals are paired. For example, 3
	/// stored values and 2 goals give 2 entries.
	/// </summary>
	public List<GoalProgress> GetGoalProgress(ProtoDBManager protoDB, List<GoalProgress> result = null) {
		MissionPrototype prototype = this.GetPrototype(protoDB);
		if (result == null) {
			result = new List<GoalProgress>();
		}
		else {
			result.Clear();
		}
		for (int i = 0; i < this._storedGoalProgress.Count; i++) {
			if (i < prototype.Goals.Count) {
				GoalProgress g = new GoalProgress();
				g.current = this._storedGoalProgress[i];
				g.target = prototype.Goals[i].Count;
				result.Add(g);
			}
		}
		return result;
	}

	/// <summary>
	/// This sums across all goals. Progress of 2/5 and 1/3 gives a current of 3 and a total of 8. A
	/// new list is allocated on each call.
	/// </summary>
	public void GetGoalProgress(ProtoDBManager protoDB, out long current, out long total) {
		current = 0;
		total = 0;
		List<GoalProgress> prog = this.GetGoalProgress(protoDB);
		for (int i = 0; i < prog.Count; i++) {
			GoalProgress g = prog[i];
			current += g.current;
			total += g.target;
		}
	}
}
