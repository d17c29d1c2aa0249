/*
 * Holds the daily login reward calendar and the player's collection state for it. ReloadData
 * requests the reward JSON asynchronously, and its callback parses it through Load into year,
 * month and day lists, queues LoginRewardDataLoadedEvent, then releases the handle in
 * RemoveLoadingAsset, which clears the loading flag once no asset names remain. Replies from
 * CollectReward and UpdateUser both pass through UpdateProfileData, which is skipped while
 * LockLoginRewardData is in effect and recomputes whether a reward can be collected. Setup must
 * run first, since it creates the reward dictionary and fetches the asset manager that later calls
 * use.
 */
using Json;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Deals with data and actions associated with the daily login rewards.
/// Part of the Data layer.
/// </summary>
public class LoginRewardManager {
    public enum Month {
        January,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }

    public class LoginRewardModel {
        private Json.Value _jsonData;
        private Reward _reward;

        public Json.Value AsJson { get { return _jsonData; } }
        public Reward Reward { get { return _reward; } }
        public bool Highlight { get { return _jsonData["Highlight"].AsBoolean; } }
        public bool Sash { get { return _jsonData["Sash"].AsBoolean; } }
        public string SashText { get { return _jsonData["SashText"].AsString; } }

        /// <summary>
        /// Writes an "ID" entry equal to "Reward" into the data before storing it, so AsJson
        /// exposes that ID alongside the original fields.
        /// </summary>
        public static LoginRewardModel ConvertFromJSON(Json.Value data) {
            data["ID"] = data["Reward"];
            LoginRewardModel result = new LoginRewardModel {
                _jsonData = data,
                _reward = new Reward {
                    ID = data["Reward"].AsString,
                    Type = data["Type"].AsString,
                    Amount = data["Amount"].AsInt,
                    Rank = data["Rank"].AsInt
                }
            };

            return result;
        }
    }

    public const string LoginRewardDataLoadedEvent = "LoginRewardDataLoadedEvent";
    public const string LoginRewardProfileDataUpdatedEvent = "LoginRewardProfileDataUpdatedEvent";

    public static readonly string ServerLoginRewardController = "LoginRewardController";

    private static readonly string ServerCollectLoginReward = "CollectDailyLoginBonus";
    private static readonly string ServerUpdateUser = "UpdateUser";

    private AssetManager _assetManager;
    private Profile _profile;

    private float _startTime;
    private bool _loading;
    private List<string> _loadingAssets = new List<string>();

    /// <summary>
    /// Keyed by year string; each value holds month lists in JSON array order, so index 0 is
    /// January per the Month enum, and each month list is indexed by day minus one.
    /// </summary>
    Dictionary<string, List<List<LoginRewardModel>>> _loginRewardData;
    private long _lastTimeCollected;
    private int _timesCollectedThisMonth;
    private long _lastTimeUpdated;
    private bool _canCollectDailyLoginReward;
    private RalveRen _app;
    /// <summary>
    /// While false, UpdateProfileData ignores server replies entirely: counters stay unchanged and
    /// no update event is queued.
    /// </summary>
    bool _canUpdateLoginRewardData = true;

    /// <summary>
    /// Also true before ReloadData has ever run, because _loading starts false.
    /// </summary>
    public bool IsLoaded { get { return !_loading; } }
    public bool IsLoading { get { return _loading; } }
    public int TimesCollectedThisMonth { get { return _timesCollectedThisMonth; } }
    public long LastTimeUpdated { get { return _lastTimeUpdated; } }
    public bool CanCollectDailyLoginReward { get { return _canCollectDailyLoginReward; } }

    public void Setup(RalveRen app, Profile profile) {
        _app = app;
        _profile = profile;
        _assetManager = app.GetDataManager();
        _loginRewardData = new Dictionary<string, List<List<LoginRewardModel>>>();
    }

    public void Teardown() {
        _assetManager = null;
        _loginRewardData = null;
    }

    /// <summary>
    /// Always returns true; success is signalled only by the queued event. On a parse error the
    /// message is logged and no event is queued, but the handle is still released and loading still
    /// ends.
    /// </summary>
    public bool ReloadData() {
        _loading = true;
        _startTime = Time.realtimeSinceStartup;
        _loadingAssets.Clear();

        Action<AssetHandle<TextAsset>, object> ProgressionDataLoadedCallback = (AssetHandle<TextAsset> assetHandle, object param) => {
            try {
                Json.Value v = Json.Parser.Parse(assetHandle.asset.text);
                Load(v);
                _app.GetEventManager().QueueEvent(new ObjectEvent(LoginRewardDataLoadedEvent, null));
            } catch (Exception e) {
                Debug.LogError("Unable to load data from source file " + Files.loginRewardDataFile + ": " + e.Message);
            }

            RemoveLoadingAsset(assetHandle);
        };

        AssetHandle<TextAsset> progressionDataHandle = _assetManager.LoadAssetAsync<TextAsset>(Files.loginRewardDataFile, ProgressionDataLoadedCallback, null, false, false);
        _loadingAssets.Add(progressionDataHandle.assetName);

        return true;
    }

    public void UpdateProfileData(Json.Value v) {
        if (_canUpdateLoginRewardData) {
            _timesCollectedThisMonth = v["TimesCollectedThisMonth"].AsInt;
            _lastTimeCollected = v["LastTimeCollected"].AsLong;
            _lastTimeUpdated = v["LastTimeUpdated"].AsLong;

            DateTime lastTimeCollectedDateTime = TimeHelpers.FromUnixTime(_lastTimeCollected);
            DateTime lastTimeUpdatedDateTime = TimeHelpers.FromUnixTime(_lastTimeUpdated);

            // Collection is allowed only when the last collection and the last server update fall
            // on different calendar days and fewer rewards were taken than the month offers; with
            // 5 collected and 30 rewards on different days, this yields true.
            _canCollectDailyLoginReward = lastTimeCollectedDateTime.Date != lastTimeUpdatedDateTime.Date && _timesCollectedThisMonth < NumberOfRewardsInCurrentMonth();
            _app.GetEventManager().QueueEvent(new ObjectEvent(LoginRewardProfileDataUpdatedEvent, null));
        }
    }

    /// <summary>
    /// Returns null for a year not loaded; a loaded year with fewer month lists than the requested
    /// index throws.
    /// </summary>
    public List<LoginRewardModel> GetRewardsForMonth(string year, Month month) {
        List<LoginRewardModel> result = null;
        if (_loginRewardData.ContainsKey(year)) {
            result = _loginRewardData[year][(int)month];
        }
        return result;
    }

	public int NumberOfRewardsInCurrentMonth() {
		// Uses the server's last update time rather than the device clock, and shifts the 1-based
		// DateTime month to the zero-based enum, so month 3 becomes index 2, March.
		DateTime date = TimeHelpers.FromUnixTime(LastTimeUpdated);
		return NumberOfRewardsForMonth(date.Year.ToString(), (Month)(date.Month-1));
	}

    public int NumberOfRewardsForMonth(string year, Month month) {
        var rewards = GetRewardsForMonth(year, month);
        return rewards == null ? 0 : rewards.Count;
    }

    /// <summary>
    /// Days are 1-based: day 1 returns rewards[0], while day 0 or a day past the month's count
    /// returns null.
    /// </summary>
    public LoginRewardModel GetRewardForDay(string year, Month month, int day) {
        LoginRewardModel result = null;
        if (_loginRewardData.ContainsKey(year)) {
            List<LoginRewardModel> rewards = _loginRewardData[year][(int)month];
            if (day > 0 && day <= rewards.Count) {
                result = rewards[day - 1];
            }
        }

        return result;
    }

    /// <summary>
    /// Counts to 23:59:59 on the month's last day; at 10:00:00 on that day the result is 50399
    /// seconds, and within the final second it clamps to 0 instead of going negative.
    /// </summary>
    public long GetTimeRemainingUntilReset(long nowTimestamp) {
        DateTime now = TimeHelpers.FromUnixTime(nowTimestamp);

        DateTime endOfMonth = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month), 23, 59, 59, DateTimeKind.Utc);
        long remainingSeconds = (long)(endOfMonth - now).TotalSeconds;

        if (remainingSeconds < 0) {
            remainingSeconds = 0;
        }

        return remainingSeconds;
    }

    public void LockLoginRewardData() {
        _canUpdateLoginRewardData = false;
    }

    public void UnlockLoginRewardData() {
        _canUpdateLoginRewardData = true;
    }

    /// <summary>
    /// Sends the last update time and the collection count with the request; a reply without an
    /// error refreshes profile data, subject to the lock, and is tracked, while any other outcome
    /// reports false.
    /// </summary>
    public void CollectReward(Action<bool> callback, bool blocking = false) {
        Json.Value arg = Json.Factory.CreateObject();
        arg["TimeToCollect"] = Json.Factory.CreateLong(_lastTimeUpdated);
        arg["TimesCollectedThisMonth"] = Json.Factory.CreateInt(_timesCollectedThisMonth);

        _profile.SendProfileTransaction(LoginRewardManager.ServerLoginRewardController, ServerCollectLoginReward, arg, (Json.Value v) => {
            var success = v["error"].IsEmpty;
            if (success) {
                UpdateProfileData(v);

                _app.GetTrackingManager().TrackLoginBonus(v);
            }
            if (callback != null) {
                callback(success);
            }
        }, (Json.Value v) => {
            if (callback != null) {
                callback(false);
            }
        }, blocking);
        // The flag is reset right after sending, not when the reply arrives, so a lock taken
        // before calling is already released when the response reaches UpdateProfileData.
        this._canUpdateLoginRewardData = true;
    }

    public void UpdateUser(Action<bool> callback) {
        // Sends an empty object as a blocking transaction; a successful reply refreshes the
        // counters and the collect flag.
        _profile.SendProfileTransaction(ServerLoginRewardController, ServerUpdateUser, Json.Factory.CreateObject(), (Json.Value v) => {
            var success = v["error"].IsEmpty;
            if (success) {
                UpdateProfileData(v);
            }

            if (callback != null) {
                callback(success);
            }
        }, (Json.Value v) => {
            if (callback != null) {
                callback(false);
            }
        }, true);
    }

    private void Load(Json.Value jsonValue) {
        // A null document leaves the previously loaded calendar intact; otherwise everything is
        // cleared and rebuilt.
        if (jsonValue.IsNull) { return; }

        _loginRewardData.Clear();
        
        jsonValue.ForeachObject((string year, Json.Value months) => {
            _loginRewardData[year] = new List<List<LoginRewardModel>>();
            // Months are appended in array order, so the array position becomes the Month index
            // used by the lookups.
            months.ForeachArray((int i, Json.Value days) => {
                // Set the month
                List<LoginRewardModel> dayList = new List<LoginRewardModel>();
                days.ForeachArray((int j, Json.Value day) => {
                    LoginRewardModel reward = LoginRewardModel.ConvertFromJSON(day);
                    dayList.Add(reward);
                });
                _loginRewardData[year].Add(dayList);
            });
        });
    }

    public void LoadEditor() {
    }

    /// <summary>
    /// Returns the loaded year keys.
    /// </summary>
    public List<string> MemberNames() {
        List<string> names = new List<string>();
        foreach (var kp in _loginRewardData) {
            names.Add(kp.Key);
        }
        return names;
    }

    void RemoveLoadingAsset(AssetHandle<TextAsset> handle) {
                _loadingAssets.Remove(handle.assetName);
        // Time is measured from the start of ReloadData; with the single asset requested there,
        // this first completion ends loading.
        float loadingTime = Time.realtimeSinceStartup - _startTime;
                LoggingManager.Log("ProgressionDataLoader: " + handle.assetName + " loaded in " + loadingTime);

                if (_loadingAssets.Count == 0) {
                    _loading = false;
                    LoggingManager.Log("ProgressionDataLoader Load in " + loadingTime);
                }

        // Released only after the bookkeeping above, which still reads the handle's asset name.
        handle.Release();
    }
}
