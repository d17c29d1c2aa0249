using System;
using System.Collections.Generic;
using Json;

/// <summary>
/// The player's missions (dailies, story missions, achievements): the active ones from the
/// profile's "MissionData" ({protoID: mission state}), the ids of those already finished from
/// "MissionDataFinished", and the alerts the server attaches to transaction replies
/// ("missionAlerts": [{"missionProtoID", "alertCode"}]), which are shown on return to the
/// watchtower.
/// </summary>
public class MissionManager
{
	public static readonly string ServerAchievementController = "AchievementController";

	public enum MissionAlertStatus
	{
		Activated,
		Collectable,
		FailureWarning
	}

	public class MissionAlert
	{
		public string missionProtoID;
		public MissionAlertStatus alertCode;
	}

	private RalveRen _app;
	private List<MissionInstance> _missions = new List<MissionInstance>();
	private HashSet<string> _completedMissions = new HashSet<string>();
	private List<MissionAlert> _pendingAlerts = new List<MissionAlert>();

	public MissionManager(RalveRen app)
	{
		_app = app;
	}

	#region Properties

	public List<MissionInstance> Missions { get { return _missions; } }

	/// <summary>
	/// Proto ids of missions already collected.
	/// </summary>
	public HashSet<string> CompletedMissions { get { return _completedMissions; } }

	#endregion Properties

	/// <summary>
	/// Replaces the mission list. The finished list may be an array of ids or an object keyed by
	/// id; a null section leaves that part as it was.
	/// </summary>
	public void Load(Json.Value missionData, Json.Value missionDataFinished)
	{
		if (!missionData.IsNull)
		{
			List<MissionInstance> missions = new List<MissionInstance>();
			ProtoDBManager protoDB = _app.GetProtoDB();
			Profile profile = _app.GetProfile();
			missionData.ForeachObject((string protoID, Json.Value data) =>
			{
				MissionInstance mission = new MissionInstance();
				mission.Load(protoDB, profile, protoID, data);
				missions.Add(mission);
			});
			_missions = missions;
		}

		if (!missionDataFinished.IsNull)
		{
			_completedMissions.Clear();
			if (missionDataFinished.IsArray)
			{
				missionDataFinished.ForeachArray((int index, Json.Value id) => _completedMissions.Add(id.AsString));
			}
			else
			{
				missionDataFinished.ForeachObject((string id, Json.Value value) => _completedMissions.Add(id));
			}
		}
	}

	public void Teardown()
	{
		_missions.Clear();
		_completedMissions.Clear();
		_pendingAlerts.Clear();
		_app = null;
	}

	public MissionInstance GetMissionByProtoID(string protoID)
	{
		for (int i = 0; i < _missions.Count; ++i)
		{
			if (_missions[i].ProtoID == protoID)
			{
				return _missions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// True once the mission was collected (it is in the finished list or its instance is
	/// Finished).
	/// </summary>
	public bool IsMissionCompleted(string protoID)
	{
		if (_completedMissions.Contains(protoID))
		{
			return true;
		}
		MissionInstance mission = GetMissionByProtoID(protoID);
		return mission != null && mission.State == MissionInstance.MissionState.Finished;
	}

	/// <summary>
	/// True when the player has missions of that tier and every one of them is done (collectable or
	/// collected).
	/// </summary>
	public bool IsMissionTierCompleted(int tier)
	{
		ProtoDBManager protoDB = _app.GetProtoDB();
		bool any = false;
		for (int i = 0; i < _missions.Count; ++i)
		{
			MissionInstance mission = _missions[i];
			MissionPrototype proto = mission.GetPrototype(protoDB);
			if (proto == null || proto.Tier != tier)
			{
				continue;
			}
			any = true;
			if (mission.State != MissionInstance.MissionState.Collectable && mission.State != MissionInstance.MissionState.Finished)
			{
				return false;
			}
		}
		return any;
	}

	#region Alerts

	/// <summary>
	/// Keeps the alerts of a transaction reply until GetAndClearAlerts. Alerts with an unknown code
	/// are dropped.
	/// </summary>
	public void HandleAlertJson(Json.Value alerts)
	{
		alerts.ForeachArray((int index, Json.Value value) =>
		{
			MissionAlertStatus status;
			if (Enum.TryParse<MissionAlertStatus>(value["alertCode"].AsString, out status))
			{
				_pendingAlerts.Add(new MissionAlert { missionProtoID = value["missionProtoID"].AsString, alertCode = status });
			}
		});
	}

	/// <summary>
	/// Shows the alerts kept so far in one alert popup and forgets them; returns them (empty when
	/// there were none).
	/// </summary>
	public MissionAlert[] GetAndClearAlerts()
	{
		MissionAlert[] alerts = _pendingAlerts.ToArray();
		_pendingAlerts.Clear();
		if (alerts.Length > 0)
		{
			MissionAlertUIController.Show(alerts, null);
		}
		return alerts;
	}

	#endregion Alerts
}
