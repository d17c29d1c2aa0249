/*
 * Fetches alliance mission, mission contributor and alliance leaderboard data through profile
 * transactions, parses each reply into cached objects, and announces them with events. Setup adds
 * an app task that queues the current GetMissionTimeLeft value as a timer event. After each
 * mission reply, a one-shot task is scheduled for when the current mission ends or the next one
 * starts, and that task requests missions and contributors again. Mission parsing reduces the
 * server's goal arrays to one collective and one individual goal for display, with progress and
 * targets made cumulative over earlier goals. Replies are judged only by the absence of an "error"
 * member, and failures are logged rather than shown.
 */
using System.Collections.Generic;
using System.Linq;
using Json;
using UnityEngine;

/// <summary>
/// Registered as an event listener, but HandleEvent consumes nothing.
/// </summary>
public class AllianceMissionController : IEventListener
{
    public const string AllianceMissionControllerName = "AllianceMissionController";
    public const string AllianceLeaderboardControllerName = "AllianceLeaderboardController";
    public const string RequestAllianceMissionsAction = "GetMissionInfo";
    public const string RequestAllianceMissionsBadgingAction = "GetMissionBadging";
    public const string RequestAllianceLeaderboardAction = "GetLeaderboardInfo";
    /// <summary>
    /// Has the same action name as the leaderboard request but is sent to
    /// AllianceMissionControllerName instead of AllianceLeaderboardControllerName.
    /// </summary>
    public const string RequestAllianceContributorsAction = "GetLeaderboardInfo";
    public const string RequestCollectRewardAction = "CollectMissionGoalReward";
    public const string RequestMarkSeenNewMissionAction = "MarkSeenNewMission";
    public const string AllianceMissionsRefreshName = "AllianceMissionsRefresh";
    public const string AllianceContributorsRefreshName = "AllianceContributorsRefresh";
    public const string AllianceTopRefreshName = "AllianceTopRefresh";
    public const string AllianceTopRewardsRefreshName = "AllianceTopRewardsRefresh";
    public const string AllianceTopRankRefreshName = "AllianceTopRankRefresh";
    public const string AllianceMissionTimerEventName = "AllianceMissionsTimerUpdate";
    public const string AllianceMissionShowInfoEventName = "AllianceMissionShowInfo";
    public const string DailyMissionCollectedName = "DailyMissionCollected";
    public const string AllianceMissionCollectedName = "AllianceMissionCollected";

    private EventManager _eventManager;
    private LocalizationManager _localizationManager;
    private Profile _profile;
    private RalveRen _app;
    private AllianceMissionInfo _allianceMissionInfo;
    /// <summary>
    /// Task id from _app.AddTask; -1 means no task is registered, which Teardown checks before
    /// cancelling.
    /// </summary>
    private int _allianceMissionUpdateTimersTask = -1;
    /// <summary>
    /// Id of the pending one-shot refresh task. The task resets it to -1 itself so the next mission
    /// reply can schedule another.
    /// </summary>
    private int _allianceMissionRefreshTask = -1;
    private AllianceContributorsInfo _allianceContributorInfo;
    private AllianceScoreRank _allianceScoreRank;
    /// <summary>
    /// End time from the last leaderboard reply, compared against ServerTime.Now in
    /// GetCurrentAllianceLeaderboardTimeLeft.
    /// </summary>
    private long _topLeaderboardEndTime;

    /// <summary>
    /// This list and the top-leaderboard list are reused: cleared and refilled on each leaderboard
    /// reply, so listeners hold the same instances across refreshes.
    /// </summary>
    private List<AllianceLeaderboardRewardsData> _allianceLeaderboardRewards =
        new List<AllianceLeaderboardRewardsData>();

    private List<AllianceLeaderboardData> _allianceTopLeaderboard = new List<AllianceLeaderboardData>();

    /// <summary>
    /// Must run before any request, since every request uses _profile and the reply handlers use
    /// _app and the managers fetched here.
    /// </summary>
    public void Setup(RalveRen app)
    {
        _app = app;
        _eventManager = _app.GetEventManager();
        _localizationManager = _app.GetLocalizationManager();
        _profile = _app.GetProfile();
        _allianceMissionUpdateTimersTask = _app.AddTask(() =>
        {
            _eventManager.QueueEvent(new ObjectEvent(AllianceMissionTimerEventName, GetMissionTimeLeft()));
        }, 1, true);
    }

    /// <summary>
    /// The tasks are cancelled before the references they use are nulled, so neither fires into a
    /// torn-down controller.
    /// </summary>
    public void Teardown()
    {
        if (_allianceMissionUpdateTimersTask > -1)
        {
            _app.CancelTask(_allianceMissionUpdateTimersTask);
            _allianceMissionUpdateTimersTask = -1;
        }

        if (_allianceMissionRefreshTask > -1)
        {
            _app.CancelTask(_allianceMissionRefreshTask);
            _allianceMissionRefreshTask = -1;
        }

        if (_eventManager != null)
        {
            _eventManager = null;
        }

        if (_allianceMissionInfo != null)
        {
            _allianceMissionInfo.Teardown();
            _allianceMissionInfo = null;
        }

        if (_allianceContributorInfo != null)
        {
            _allianceContributorInfo.Teardown();
            _allianceContributorInfo = null;
        }

        _localizationManager = null;
        _profile = null;
        _app = null;
    }

    /// <summary>
    /// On an error-free reply, tracks the collected rewards with the current mission info and
    /// triggers the collected event with the goal index. The final false takes the slot where the
    /// other requests pass their blocking flag.
    /// </summary>
    public void RequestCollectMissionRewards(int missionGoalIndex)
    {
        var jsonData = Json.Factory.CreateObject();
        jsonData["GoalIndexToCollect"] = Json.Factory.CreateInt(missionGoalIndex);
        _profile.SendProfileTransaction(AllianceMissionControllerName, RequestCollectRewardAction, jsonData,
            delegate(Json.Value val)
            {
                if (IsJsonErrorFree(val))
                {
                    // These checks let a reply that arrives after Teardown skip tracking and the
                    // event instead of using nulled fields.
                    if (_app != null)
                    {
                        _app.GetTrackingManager().TrackAllianceMissionGoalCompletedRewardsCollected(GetCurrentAllianceMissionInfo());
                    }

                    if (_eventManager != null)
                    {
                        _eventManager.TriggerEvent(new ObjectEvent(AllianceMissionCollectedName, missionGoalIndex));
                    }
                }
                else
                {
                    HandleJsonError("RequestCollectionMissionRewards, malformed json!");
                }
            },
            delegate
            {
                HandleJsonError("RequestCollectionMissionRewards, profile transaction failed!");
            }, false);
    }

    /// <summary>
    /// blocking is passed straight through to SendProfileTransaction; the scheduled refresh calls
    /// this with the default of true.
    /// </summary>
    public void RequestAllianceMissionInfo(bool blocking = true)
    {
        var jsonData = Json.Factory.CreateObject();
        _profile.SendProfileTransaction(AllianceMissionControllerName, RequestAllianceMissionsAction, jsonData,
            delegate(Json.Value val)
            {
                if (IsJsonErrorFree(val))
                {
                    OnRequestAllianceMissionInfo(val);
                }
                else
                {
                    HandleJsonError("RequestAllianceMissionInfo, malformed json!");
                }
            },
            delegate
            {
                HandleJsonError("RequestAllianceMissionInfo, profile transaction failed!");
            }, blocking);
    }

    /// <summary>
    /// Parses first so the refresh event carries the new info, then forwards the raw memberList
    /// under a chat controller event name.
    /// </summary>
    public void OnRequestAllianceMissionInfo(Json.Value val)
    {
        ParseAllianceMissionInfo(val);
        if (_eventManager != null)
        {
            _eventManager.TriggerEvent(new ObjectEvent(AllianceMissionsRefreshName, _allianceMissionInfo));
            _eventManager.TriggerEvent(new ObjectEvent(ChatController.AllianceMissionReceivedRanksEvent, val["memberList"]));
        }

        // A refresh is scheduled only when none is pending and time is left. For example, with
        // EndTime 60000 ms after now, the task is added with 60000 and later requests both
        // missions and contributors.
        if (_allianceMissionRefreshTask == -1)
        {
            var missionRemaining = GetMissionTimeLeft();
            if (missionRemaining > 0)
            {
                _allianceMissionRefreshTask = _app.AddTask(() =>
                {
                    RequestAllianceMissionInfo();
                    RequestAllianceMissionContributorInfo();
                    _allianceMissionRefreshTask = -1;
                }, missionRemaining, false);
            }
        }
    }

    /// <summary>
    /// On success queues three events in a fixed order: score and rank, rewards, then the top list.
    /// The rewards and top-list events carry the reused list instances.
    /// </summary>
    public void RequestAllianceLeaderboardInfo(bool blocking = true)
    {
        var jsonData = Json.Factory.CreateObject();
        _profile.SendProfileTransaction(AllianceLeaderboardControllerName, RequestAllianceLeaderboardAction, jsonData,
            delegate(Json.Value val)
            {
                if (IsJsonErrorFree(val))
                {
                    ParseAllianceLeaderboardInfo(val);
                    _eventManager.QueueEvent(new ObjectEvent(AllianceMissionController.AllianceTopRankRefreshName,
                        _allianceScoreRank));
                    _eventManager.QueueEvent(new ObjectEvent(AllianceMissionController.AllianceTopRewardsRefreshName,
                        _allianceLeaderboardRewards));
                    _eventManager.QueueEvent(new ObjectEvent(AllianceMissionController.AllianceTopRefreshName,
                        _allianceTopLeaderboard));
                }
                else
                {
                    HandleJsonError("RequestAllianceLeaderboardInfo, malformed json!");
                }
            },
            delegate
            {
                HandleJsonError("RequestAllianceLeaderboardInfo, profile transaction failure!");
            }, blocking);
    }

    public void RequestAllianceMissionContributorInfo(bool blocking = true)
    {
        var jsonData = Json.Factory.CreateObject();
        _profile.SendProfileTransaction(AllianceMissionControllerName, RequestAllianceContributorsAction, jsonData,
            delegate(Json.Value val)
            {
                if (IsJsonErrorFree(val))
                {
                    OnRequestAllianceContributorInfo(val);
                }
                else
                {
                    HandleJsonError("RequestAllianceMissionContributorInfo, malformed json!");
                }
            },
            delegate
            {
                HandleJsonError("RequestAllianceMissionContributorInfo, profile transaction failure!");
            }, blocking);
    }

    /// <summary>
    /// Replaces the cached contributor info and triggers the refresh event with the new object.
    /// </summary>
    public void OnRequestAllianceContributorInfo(Json.Value val)
    {
        ParseAllianceMissionContributorInfo(val);
        _eventManager.TriggerEvent(new ObjectEvent(AllianceContributorsRefreshName, _allianceContributorInfo));
    }

    /// <summary>
    /// The success callback logs an error when the reply itself is not boolean true; the failure
    /// callback logs the reply's "error" member.
    /// </summary>
    public void RequestMarkSeenAllianceMission()
    {
        var jsonData = Json.Factory.CreateObject();
        _profile.SendProfileTransaction(AllianceMissionControllerName, RequestMarkSeenNewMissionAction, jsonData,
            delegate(Json.Value successCallback)
            {
                if (!successCallback.AsBoolean)
                    LoggingManager.LogError("Error processing alliance missions");
            },
            delegate(Json.Value failureCallback)
            {
                LoggingManager.LogError(failureCallback["error"].ToString());
            }, false);
    }

    public AllianceMissionInfo GetCurrentAllianceMissionInfo()
    {
        return _allianceMissionInfo;
    }

    public AllianceContributorsInfo GetAllianceContributorsInfo()
    {
        return _allianceContributorInfo;
    }

    /// <summary>
    /// This is a general purpose getter that checks whether we are in a valid missions state.
    /// If we are not in a current mission, we retrieve the time remaining until the next mission start
    /// </summary>
    public long GetMissionTimeLeft()
    {
        if (_allianceMissionInfo != null)
        {
            // A positive EndTime wins even if NextStartTime is also set. Missing info or both
            // times at zero gives 0, which also stops OnRequestAllianceMissionInfo from scheduling
            // a refresh.
            if (_allianceMissionInfo.EndTime > 0)
            {
                return GetCurrentAllianceMissionTimeLeft();
            }
            else if (_allianceMissionInfo.NextStartTime > 0)
            {
                return GetNextAllianceMissionStartTimeRemaining();
            }
        }

        return 0;
    }

    /// <summary>
    /// Get mission time left in milliseconds for current mission
    /// </summary>
    public long GetCurrentAllianceMissionTimeLeft()
    {
        if (_allianceMissionInfo != null)
        {
            // Clamped at zero: an EndTime 5000 before now yields 0, not -5000.
            return Mathl.Max(0, _allianceMissionInfo.EndTime - ServerTime.Now);
        }

        return 0;
    }

    /// <summary>
    /// Get the time remaining until the alliance missions start
    /// in milliseconds.
    /// </summary>
    public long GetNextAllianceMissionStartTimeRemaining()
    {
        if (_allianceMissionInfo != null)
        {
            return Mathl.Max(0, _allianceMissionInfo.NextStartTime - ServerTime.Now);
        }

        return 0;
    }

    public long GetCurrentAllianceLeaderboardTimeLeft()
    {
        // Unlike the mission timers this is not clamped, so it goes negative once the end time has
        // passed.
        return _topLeaderboardEndTime - ServerTime.Now;
    }

    /// <summary>
    /// Always returns false, so no event is marked as handled here.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        return false;
    }

    /// <summary>
    /// Always replaces _allianceMissionInfo with a new object. The current mission part is filled
    /// only when "currentMission" is non-empty, and the next mission part only when "nextMission"
    /// is non-empty.
    /// </summary>
    private void ParseAllianceMissionInfo(Json.Value info)
    {
        var currentJson = info["currentMission"];
        var nextJson = info["nextMission"];
        AllianceMissionGoalInfo individualMissionGoalInfo = null;
        AllianceMissionGoalInfo collectiveMissionGoalInfo = null;

        // build an object anyway even if it's empty so the UI can tell us that
        // the missions are not active.
        if (_allianceMissionInfo != null)
        {
            // The previous info is torn down before replacement, so a listener still holding it
            // from an earlier event holds a torn-down object.
            _allianceMissionInfo.Teardown();
            _allianceMissionInfo = null;
        }

        _allianceMissionInfo = new AllianceMissionInfo();

        // Sum of the targets of the goals before the one shown. It is used for the collective goal
        // and then reset to zero for the individual goals.
        var totalPrevTargetCount = 0;
        if (!currentJson.IsEmpty)
        {
            var claimedGoals = currentJson["ClaimedGoals"];
            var collectiveGoals = currentJson["CollectiveGoals"];
            var individualGoals = currentJson["IndividualGoals"];

            for (int i = 0, size = claimedGoals.Size; i < size; ++i)
                _allianceMissionInfo.ClaimedGoalIndices.Add(claimedGoals[i].AsInt);

            _allianceMissionInfo.HasSeenNewMission = currentJson["HasSeenMission"].AsBoolean;

            // collective goal progress is an accumulation over all individuals
            // we need to find progress / taret counts if this is the last goal we need
            // to check. After that we assume that the goal is the current target.
            if (!collectiveGoals.IsEmpty)
            {
                // Only the last collective goal is shown, offset by the earlier targets. For
                // targets 10, 20 and 30 with progress 5 on the last goal, the offset is 30 and the
                // goal shows 35 of 60.
                var lastCollectiveIndex = collectiveGoals.Size - 1;
                var lastCollectiveGoal = collectiveGoals[lastCollectiveIndex];

                for (var i = 0; i < lastCollectiveIndex; ++i)
                    totalPrevTargetCount += collectiveGoals[i]["target"].AsInt;

                // The last goal reaching its target means the whole collective chain is done, so a
                // completed goal with zero counts is built instead.
                if (lastCollectiveGoal["progress"].AsInt >= lastCollectiveGoal["target"].AsInt)
                {
                    // all goals complete so just show the empty state
                    collectiveMissionGoalInfo = CreateCompletedAlianceMissionGoal(currentJson["Name"].AsString,
                        lastCollectiveGoal["description"].AsString, lastCollectiveIndex, true);
                }
                else
                {
                    collectiveMissionGoalInfo = CreateAllianceMissionGoalFromJson(lastCollectiveGoal,
                        currentJson["Name"].AsString, lastCollectiveIndex, totalPrevTargetCount, true);
                }
            }

            //individual goal progress does not need to accumulate
            var individualSize = individualGoals.Size;
            var finished = true;
            totalPrevTargetCount = 0;
            // Shows the first individual goal that is either unfinished or unclaimed. For targets
            // 5 and 10, with goal 0 at 5/5 and claimed and goal 1 at 3, the offset becomes 5 and
            // goal 1 shows 8 of 15.
            for (var n = 0; n < individualSize; ++n)
            {
                var goal = individualGoals[n];
                var targetCount = goal["target"].AsInt;
                var progressCount = goal["progress"].AsInt;
                // The previous goal's target is added only when the loop moves past it, so goal 0
                // always has an offset of 0.
                if (n > 0)
                    totalPrevTargetCount += individualGoals[n - 1]["target"].AsInt;

                if (progressCount < targetCount || !_allianceMissionInfo.IsGoalClaimed(n))
                {
                    individualMissionGoalInfo = CreateAllianceMissionGoalFromJson(goal, currentJson["Name"].AsString, n,
                        totalPrevTargetCount);
                    finished = false;
                    break;
                }
            }

            // if we got here and finished is true, that means all
            // individual goals are completed so show the empty goal state
            if (finished && individualGoals.Size > 0)
                individualMissionGoalInfo = CreateCompletedAlianceMissionGoal(currentJson["Name"].AsString,
                    individualGoals[0]["description"].AsString, individualSize - 1);

            _allianceMissionInfo.InitCurrent(
                currentJson["ID"].AsString,
                _localizationManager.T(currentJson["Name"].AsString),
                _localizationManager.T(currentJson["Description"].AsString),
                currentJson["EndTime"].AsLong,
                collectiveMissionGoalInfo,
                individualMissionGoalInfo);
        }

        // Next-mission data is read independently of the current mission, so both can be set at
        // once.
        if (!nextJson.IsEmpty)
            _allianceMissionInfo.InitNext(
                _localizationManager.T(nextJson["Name"].AsString),
                _localizationManager.T(nextJson["Description"].AsString),
                nextJson["StartTime"].AsLong); 
    }

    /// <summary>
    /// True only when the displayed individual goal has reached its target and its index is
    /// unclaimed. A completed 0-of-0 goal passes the count test but always has a claimed index, so
    /// it returns false.
    /// </summary>
    public bool HasUnclaimedGoal()
    {
        if (_allianceMissionInfo != null && _allianceMissionInfo.IndividualGoal != null)
        {
            AllianceMissionGoalInfo goalInfo = _allianceMissionInfo.IndividualGoal;
            if (goalInfo.GoalType == AllianceMissionGoalType.Individual
                && !_allianceMissionInfo.IsGoalClaimed(goalInfo.Index)
                && (goalInfo.ProgressCount >= goalInfo.TargetCount))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Treats no info, or info with an empty Name, as already seen.
    /// </summary>
    public bool HasSeenNewMissions()
    {
        if (_allianceMissionInfo != null && _allianceMissionInfo.Name != string.Empty)
            return _allianceMissionInfo.HasSeenNewMission;
        return true;
    }

    /// <summary>
    /// Rebuilds the reward tiers, the own alliance's score and rank, the end time, and the
    /// top-rankings list from one reply.
    /// </summary>
    private void ParseAllianceLeaderboardInfo(Json.Value info)
    {
        var rewardsDataJson = info["leaderboardRewards"];
        _allianceLeaderboardRewards.Clear();

        rewardsDataJson.ForeachArray((i, entryJson) =>
        {
            AllianceLeaderboardRewardsData newData = new AllianceLeaderboardRewardsData();
            newData.Title = entryJson["Title"].AsString;
            var rewards = entryJson["Rewards"];

            newData.Rewards = new List<Reward>();
            rewards.ForeachArray((k, reward) => { newData.Rewards.Add(CreateContributorRewardFromJson(reward)); });

            _allianceLeaderboardRewards.Add(newData);
        });

        _allianceScoreRank.AllianceScore = info["allianceScore"].AsInt;
        _allianceScoreRank.AllianceRank = info["allianceRank"].AsInt;
        _topLeaderboardEndTime = info["endTime"].AsLong;

        var topRankingsJson = info["alliancesRanking"];
        _allianceTopLeaderboard.Clear();
        topRankingsJson.ForeachArray((i, entryJson) =>
        {
            AllianceLeaderboardData topRankingEntryData = new AllianceLeaderboardData();
            topRankingEntryData.AllianceName = entryJson["Name"].AsString;
            topRankingEntryData.AllianceRank = entryJson["Rank"].AsInt;
            topRankingEntryData.LeaderboardPoints = entryJson["Score"].AsInt;
            // Marks an entry as the player's alliance by rank equality, not by any alliance id.
            topRankingEntryData.IsYourAlliance = _allianceScoreRank.AllianceRank == topRankingEntryData.AllianceRank;

            var emblemData = entryJson["Emblem"];
            topRankingEntryData.AllianceEmblem = new AllianceEmblemData(emblemData);
            _allianceTopLeaderboard.Add(topRankingEntryData);
        });
    }

    /// <summary>
    /// Always creates new contributor info, but calls Init only when "leaderboard" is non-empty, so
    /// an empty reply leaves the new object uninitialized.
    /// </summary>
    private void ParseAllianceMissionContributorInfo(Json.Value info)
    {
        var contributorsJson = info["leaderboard"];
        if (_allianceContributorInfo != null)
        {
            _allianceContributorInfo.Teardown();
            _allianceContributorInfo = null;
        }

        _allianceContributorInfo = new AllianceContributorsInfo();
        if (!contributorsJson.IsEmpty)
        {
            var newContributors = new List<AllianceContributorEntry>();
            contributorsJson.ForeachArray((i, entryJson) =>
            {
                var data = entryJson["data"];
                var characterJson = data["Character"];
                // Each contributor gets a fresh CharacterInstance that is set up with the app's
                // assets and config and then loaded from the entry's Character JSON.
                var leader = new CharacterInstance();
                leader.Setup(_app.GetAssetManager(), _app.GetProtoDB(), _app.GetGlobalConfig());
                leader.Load(_app.GetCharacterAttributeIndex(), characterJson, _app.GetProgressionDataManager());
                var contributorEntry = new AllianceContributorEntry
                {
                    Username = data["Name"].AsString,
                    UserId = data["UserId"].AsString,
                    CompletedActions = entryJson["score"].AsLong,
                    Rank = entryJson["rank"].AsInt,
                    LeaderLevel = characterJson["Level"].AsInt,
                    Leader = leader
                };

                newContributors.Add(contributorEntry);
            });

            var rewardsJson = info["rewards"];
            var newRewards = new List<List<Reward>>();
            // "rewards" is an array of arrays, and each inner array becomes one reward list in
            // newRewards, in the same order.
            rewardsJson.ForeachArray((j, rewardJson) =>
            {
                var rewards = new List<Reward>();
                rewardJson.ForeachArray((k, reward) => { rewards.Add(RewardFactory.CreateFromJson(reward)); });
                newRewards.Add(rewards);
            });

            _allianceContributorInfo.Init(newContributors, newRewards);
        }
    }

    private Reward CreateContributorRewardFromJson(Json.Value json)
    {
        return Json.Converter.AsObject(json, RewardFactory.CreateFromJson);
    }

    /// <summary>
    /// Progress and target are both offset by prevTarget to make them cumulative. The description
    /// key is localized with "1" and the target text as extra arguments. An empty JSON only logs
    /// and returns a default goal with Index -1 and type None.
    /// </summary>
    private AllianceMissionGoalInfo CreateAllianceMissionGoalFromJson(Json.Value json, string name, int index,
        int prevTarget = 0, bool isCollective = false)
    {
        if (!json.IsEmpty)
        {
            AllianceMissionGoalInfo goalInfo = new AllianceMissionGoalInfo
            {
                Name = _localizationManager.T(name),
                Desc = _localizationManager.T(json["description"].AsString, "1", json["target"].AsString),
                IsComplete = false,
                GoalType =
                    isCollective ? AllianceMissionGoalType.Collective : AllianceMissionGoalType.Individual,
                ProgressCount = json["progress"].AsInt + prevTarget,
                TargetCount = json["target"].AsInt + prevTarget,
                Index = index,
                Rewards = Json.Converter.AsObjectList(json["rewards"], RewardFactory.CreateFromJson)
            };
            return goalInfo;
        }

        LoggingManager.Log("AllianceMissionController.CreateGoalFromJson: " +
                           "Attempting to create a goal from an empty json!");
        return new AllianceMissionGoalInfo();
    }

    /// <summary>
    /// A completed goal has zero progress and target and no rewards; IsComplete is what marks the
    /// finished state.
    /// </summary>
    private AllianceMissionGoalInfo CreateCompletedAlianceMissionGoal(string name, string desc, int index,
        bool isCollective = false)
    {
        AllianceMissionGoalInfo goalInfo = new AllianceMissionGoalInfo
        {
            Name = _localizationManager.T(name),
            Desc = _localizationManager.T(desc),
            IsComplete = true,
            GoalType = isCollective ? AllianceMissionGoalType.Collective : AllianceMissionGoalType.Individual,
            ProgressCount = 0,
            TargetCount = 0,
            Index = index,
            Rewards = null
        };

        return goalInfo;
    }

    /// <summary>
    /// Checks only that the reply exists and lacks an "error" member; no success flag is read.
    /// </summary>
    private bool IsJsonErrorFree(Json.Value val)
    {
        return val != null && !val.MemberNames.Contains("error");
    }

    private void HandleJsonError(string msg)
    {
        LoggingManager.LogError("AllianceMissionController: " + msg);
    }
}

/// <summary>
/// Data for one displayed mission goal. The parameterless constructor gives empty text, type None,
/// zero counts, index -1 and no rewards.
/// </summary>
public class AllianceMissionGoalInfo
{
    public AllianceMissionGoalInfo()
    {
        Name = string.Empty;
        Desc = string.Empty;
        GoalType = AllianceMissionGoalType.None;
        IsComplete = false;
        ProgressCount = 0;
        TargetCount = 0;
        // -1 marks a goal not built from mission JSON, such as the fallback for empty goal data.
        Index = -1;
        Rewards = null;
    }

    public string Name { get; set; }
    public string Desc { get; set; }
    public AllianceMissionGoalType GoalType { get; set; }
    public int ProgressCount { get; set; }
    public int TargetCount { get; set; }
    public int Index { get; set; }
    public bool IsComplete { get; set; }
    public List<Reward> Rewards { get; set; }

    /// <summary>
    /// Clears and drops the reward list; goals with null Rewards, such as completed ones, are left
    /// unchanged.
    /// </summary>
    public void Teardown()
    {
        if (Rewards != null)
        {
            Rewards.Clear();
            Rewards = null;
        }
    }
}
