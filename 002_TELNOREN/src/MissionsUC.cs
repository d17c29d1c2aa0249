/*
 * Connects mission events with the mission data held in the profile. Setup subscribes this object
 * to four event names and schedules a repeating task that queues the time left until end of day.
 * Teardown must undo both before the references are dropped. HandleEvent sends show, hide and
 * more-info events to the UI, and collect events to the profile. A collect request keeps the
 * mission ID in _lastMissionID so that the result handler OnMissionsUpdated can look up the
 * mission, show its rewards and queue update events. The query methods filter the profile's
 * mission list by the category of each mission's prototype.
 */
using System.Collections.Generic;

public class MissionsUC : IEventListener
{
	public static readonly string HasSeenDailyExplanationFlag = "HasSeenDailiesExplained";
	/// <summary>
	/// Setup subscribes to the show, hide, collect and more-info names; this class only queues the
	/// update, timer and collected names.
	/// </summary>
	public static readonly string ShowMissionsEventName = "ShowMissions";
	public static readonly string HideMissionsEventName = "CloseMissions";
	public static readonly string UpdateMissionsEventName = "UpdateMissions";
	public static readonly string MissionCollectEventName = "CollectMission";
	public static readonly string MissionGetMoreInfoEventName = "MissionGetMoreInfo";
	public static readonly string DailyMissionTimerEventName = "DailyMissionsTimerUpdate";
	public static readonly string DailyMissionCollectedName = "DailyMissionCollected";

	RalveRen _app;
	Profile _profile;
	ProtoDBManager _protoDB;
	EventManager _eventManager;
	/// <summary>
	/// Handle returned by AddTask; -1 means no task is scheduled, which Teardown checks before
	/// cancelling and restores afterwards.
	/// </summary>
	private int _dailyMissionTimerUpdateTask = -1;
	/// <summary>
	/// Holds the ID of the most recent collect request, so the result callback can find the mission
	/// prototype when it arrives later.
	/// </summary>
	string _lastMissionID;

	public void Setup(RalveRen app, Profile profile, ProtoDBManager protoDB, EventManager eventManager)
	{
		_app = app;
		_profile = profile;
		_protoDB = protoDB;
		_eventManager = eventManager;

		_eventManager.AddListener(this, ShowMissionsEventName);
		_eventManager.AddListener(this, HideMissionsEventName);
		_eventManager.AddListener(this, MissionCollectEventName);
		_eventManager.AddListener(this, MissionGetMoreInfoEventName);

		// Each time the task runs, it queues a timer event carrying the current end-of-day time
		// left. The returned id is stored so Teardown can cancel the task.
		_dailyMissionTimerUpdateTask = _app.AddTask(() => {
			_eventManager.QueueEvent(new ObjectEvent(DailyMissionTimerEventName, GetDailyMissionTimeLeft()));
		}, 1L, true);
	}

	public void Teardown()
	{
		// Guards against Teardown running before Setup or running a second time, since the fields
		// are nulled at the end.
		if (null != _eventManager)
		{
			_eventManager.DetachListener(this, ShowMissionsEventName);
			_eventManager.DetachListener(this, HideMissionsEventName);
			_eventManager.DetachListener(this, MissionCollectEventName);
			_eventManager.DetachListener(this, MissionGetMoreInfoEventName);
		}

		if ( -1 < _dailyMissionTimerUpdateTask)
		{
			_app.CancelTask(_dailyMissionTimerUpdateTask);
			_dailyMissionTimerUpdateTask = -1;
		}

		_profile = null;
		_protoDB = null;
		_eventManager = null;
		_app = null;
	}

	public long GetDailyMissionTimeLeft()
	{
		// Reads through _app, so it needs Setup to have run and Teardown not yet to have run.
		return Helpers.GetEndOfDayTimeLeft(_app);
	}

	/// <summary>
	/// Appends rather than clears: a caller-supplied outList keeps its existing items and gains, in
	/// profile order, each mission whose prototype category equals category. Passing null allocates
	/// a new list.
	/// </summary>
	public List<MissionInstance> GetMissions(string category, List<MissionInstance> outList = null)
	{
		if (outList == null)
		{
			outList = new List<MissionInstance>();
		}

		List<MissionInstance> missions = _profile.MissionManager.Missions;
		for (int i = 0; i < missions.Count; i++)
		{
			MissionInstance mi = missions[i];
			MissionPrototype p = _protoDB.GetPrototype<MissionPrototype>(mi.ProtoID);
			if (p.Category.Equals(category))
			{
				long current = 0, target = 0;
				mi.GetGoalProgress(_protoDB, out current, out target);
				outList.Add(mi);
			}
		}

		return outList;
	}

	/// <summary>
	/// Stops at the first mission in the category whose current progress has reached its target,
	/// such as 5 of 5 or 6 of 5. Returns false when no mission matches or the list is empty.
	/// </summary>
	public bool HasACompletedMissionInCategory(string category)
	{
		bool hasCompletedMission = false;

		List<MissionInstance> missions = _profile.MissionManager.Missions;
		for (int i = 0; i < missions.Count; i++)
		{
			MissionInstance mi = missions[i];
			MissionPrototype p = _protoDB.GetPrototype<MissionPrototype>(mi.ProtoID);
			if (p.Category.Equals(category))
			{
				long current = 0, target = 0;
				mi.GetGoalProgress(_protoDB, out current, out target);
				if (current >= target)
				{
					hasCompletedMission = true;
					break;
				}
			}
		}

		return hasCompletedMission;
	}

	/// <summary>
	/// Reads the mission's rewards summary prototype. An unknown mission ID or summary ID yields an
	/// empty list, never null.
	/// </summary>
	public List<Reward> GetRewardsForMission(string missionProtoID)
	{
		List<Reward> rewards = new List<Reward>();

		MissionPrototype missionProto = _app.GetProtoDB().GetPrototype<MissionPrototype>(missionProtoID);
		if (missionProto == null)
			return rewards;

		ScriptedBattleRewardsPrototype rewardsProto =
			_app.GetProtoDB().GetPrototype<ScriptedBattleRewardsPrototype>(missionProto.RewardsSummaryProtoID);

		if (rewardsProto == null)
			return rewards;

		// RewardIDs, RewardAmounts and RewardTypes are parallel arrays read at the same index j,
		// so the last two must be at least as long as RewardIDs. Entries with a null or empty ID
		// are skipped.
		for (int j = 0; j < rewardsProto.RewardIDs.Length; j++)
		{
			string rewardId = rewardsProto.RewardIDs[j];
			if (!string.IsNullOrEmpty(rewardId))
			{
				Reward r = new Reward();
				r.ID = rewardId;
				r.Amount = rewardsProto.RewardAmounts[j];
				r.Type = rewardsProto.RewardTypes[j];
				rewards.Add(r);
			}
		}

		// XP is not rewarded from battles, since having it as a 'reward' meant that the Characters reward screen would
		// add it to the pending accumulator if a battle was abandoned. This was not appropriate for missions, since a
		// user can login to a fresh state of a completed mission and abandon it, and still get the credit for the mission
		if (missionProto.PlayerXP > 0)
		{
			// Player XP is appended last as a currency reward; a PlayerXP of zero or less adds
			// nothing.
			Reward r = new Reward();
			r.Type = "Currency";
			r.ID = "proto_currency_xp";
			r.Amount = missionProto.PlayerXP;
			rewards.Add(r);
		}

		return rewards;
	}

	public bool HandleEvent(IEvent evt)
	{
		// Every event returns false, whether or not it was handled.
		if (evt.GetName().Equals(ShowMissionsEventName))
		{
			_app.GetTrackingManager().TrackUINavigationEntered("game", "missions");

			// Requires the current game state to be a WatchtowerState; the as cast gives null for
			// any other state.
			WatchtowerState ws = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
			ws.GoToUI(MissionsHub.UIKey, evt.GetData());
		}
		else if (evt.GetName().Equals(HideMissionsEventName))
		{
			// Goes back through a URL command that names the hub's UI key and a fade-through-black
			// transition.
			_app.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}", MissionsHub.UIKey, UITransitionManager.Transition.FadeOutInViaBlack));
		}
		else if (evt.GetName().Equals(MissionCollectEventName))
		{
			// The event data must be the mission prototype ID string. The collect result arrives
			// through the callback, which reads the ID back from the field.
			_lastMissionID = evt.GetData() as string;
			_profile.PerformCollectMission(_lastMissionID, (result) => OnMissionsUpdated(result), null);
		}
		
		// This is a separate if, not an else if, but only one branch can match because the event
		// names differ.
		if (evt.GetName().Equals(MissionGetMoreInfoEventName))
		{
			_app.GetUIManager().Show(MissionInfoHub.UIKey, evt.GetData());
		}
		
		return false;
	}
	
	/// <summary>
	/// The collect response is a JSON array, and each element is parsed into a Reward. The rewards
	/// screen opens only when at least one reward came back, but the update and collected events
	/// are queued in either case, with the collected event carrying the mission prototype.
	/// </summary>
	void OnMissionsUpdated(Json.Value v)
	{
		List<Reward> rewards = new List<Reward>();
		v.ForeachArray((int i, Json.Value rv) => {
			rewards.Add(ParseMissionReward(rv));
		});

		MissionPrototype missionProto = _protoDB.GetPrototype<MissionPrototype>(_lastMissionID);

		if (rewards.Count > 0)
		{
			// When the rewards screen closes, it fires the FTUE event and then clears the
			// profile's LevelUp flag before opening the level-up popup, so the popup opens once
			// per level-up.
			RewardsV2UIController.ShowFromRewards(
				rewards, 
				RewardsV2UIController.RewardsFlowType.Mission,
				"tf_missions_completed",
				missionProto.Name,
				/*OnClose*/ () => {
					// complete any FTUE relating to the Hall becoming unlocked after collecting a mission
					RalveRen.Instance.GetFTUEManager().TriggerEvent("BaneGoUnlock", null);

					// check if we've leveled up and Show PlayerLevelUpPopup
					if (RalveRen.Instance.GetProfile().LevelUp)
					{
						RalveRen.Instance.GetProfile().LevelUp = false;
						PlayerLevelUpPopupHub.Show();
					}
				},
				null);
		}

		_eventManager.QueueEvent(new ObjectEvent(UpdateMissionsEventName, null));
		_eventManager.QueueEvent(new ObjectEvent(DailyMissionCollectedName, missionProto));
	}

	Reward ParseMissionReward(Json.Value data)
	{
		// Copies Type, ID, Amount and Rank from one element of the collect response.
		Reward r = new Reward()
		{
			Type = data["Type"].AsString,
			ID = data["ID"].AsString,
			Amount = data["Amount"].AsInt,
			Rank = data["Rank"].AsInt
		};
		return r;
	}

	public bool IsFTUEMissionCompleted(string categoryToCheck)
	{
		// Goes through the app's missions controller instead of this instance. Returns true when
		// the category holds a mission whose ProtoID equals the FTUE mission ID, whether or not
		// that mission is complete.
		List<MissionInstance> missions = _app.GetMissionsController().GetMissions(categoryToCheck);
		MissionInstance ftueMission = missions.Find(x => x.ProtoID == FTUEManager.FTUEMissionProtoID);
		return ftueMission != null;
	}
}
