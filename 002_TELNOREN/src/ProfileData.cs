using System;
using System.Collections.Generic;
using Json;

/// <summary>
/// The player's own account data from the "ProfileData" section of the user JSON: name, level and
/// XP, the stored currency amounts with the server time each was last updated, running upgrade
/// timers, seen flags, unlocked watchtower rooms, offers bought, account link and rate-me state.
/// Changes the player makes here (seen flags, name, rate-me) are applied locally at once and sent
/// to the server through the profile's UserController.
/// </summary>
public class ProfileData
{
	#region Server actions

	public static readonly string ServerMarkAsSeen = "MarkAsSeen";
	public static readonly string ServerSetName = "SetName";
	public static readonly string ServerSetRateMe = "SetRateMe";

	#endregion Server actions

	private RalveRen _app;
	private Profile _profile;

	private string _name = string.Empty;
	private int _level;
	private long _xp;
	private Dictionary<string, long> _currencies = new Dictionary<string, long>();
	private Dictionary<string, long> _currenciesLastUpdate = new Dictionary<string, long>();
	private Dictionary<string, long> _upgradeTimers = new Dictionary<string, long>();
	private HashSet<string> _seenFlags = new HashSet<string>();
	/// <summary>
	/// Flags marked for this session only; they count as seen but are never sent to the server.
	/// </summary>
	private HashSet<string> _tempSeenFlags = new HashSet<string>();
	private HashSet<string> _unlockedRooms = new HashSet<string>();
	private Dictionary<string, int> _offersPurchased = new Dictionary<string, int>();
	private bool _isWBIDLoggedIn;
	private string _wbidEmail = string.Empty;
	private int _majorUpdate;
	private bool _noMoreRateMe;
	private int _rateMeSeen;
	private string _pveBattleID = string.Empty;

	public ProfileData(RalveRen app, Profile profile)
	{
		_app = app;
		_profile = profile;
	}

	#region Properties

	public string Name { get { return _name; } }

	public int Level { get { return _level; } }

	/// <summary>
	/// XP gained inside the current level.
	/// </summary>
	public long XP { get { return _xp; } }

	/// <summary>
	/// Stored amounts by currency name, before any recharge accrued since the last update.
	/// </summary>
	public Dictionary<string, long> Currencies { get { return _currencies; } }

	/// <summary>
	/// Server time (seconds) at which each stored amount was last set.
	/// </summary>
	public Dictionary<string, long> CurrenciesLastUpdate { get { return _currenciesLastUpdate; } }

	/// <summary>
	/// End times (server seconds) of the running upgrades, by upgrade id.
	/// </summary>
	public Dictionary<string, long> UpgradeTimers { get { return _upgradeTimers; } }

	public bool IsWBIDLoggedIn { get { return _isWBIDLoggedIn; } }

	public string WBIDEmail { get { return _wbidEmail; } }

	public int MajorUpdate { get { return _majorUpdate; } }

	public bool NoMoreRateMe { get { return _noMoreRateMe; } }

	/// <summary>
	/// When the rate-me popup was last shown, in Unix seconds; 0 if never.
	/// </summary>
	public int RateMeSeen { get { return _rateMeSeen; } }

	/// <summary>
	/// The PvE battle the player is in, empty when none.
	/// </summary>
	public string PvEBattleID { get { return _pveBattleID; } }

	#endregion Properties

	#region Load

	/// <summary>
	/// A null section changes nothing. Otherwise each collection is replaced by the one sent, and a
	/// missing collection empties it; temp seen flags are kept for the session.
	/// </summary>
	public void Load(Json.Value json, ExperimentManager experimentManager)
	{
		if (json == null || json.IsNull)
		{
			return;
		}

		_name = json["Name"].AsString ?? string.Empty;
		_level = json["Level"].AsInt;
		_xp = json["XP"].AsLong;

		_currencies.Clear();
		json["Currencies"].ForeachObject((string key, Json.Value value) => _currencies[key] = value.AsLong);
		_currenciesLastUpdate.Clear();
		json["CurrenciesLastUpdate"].ForeachObject((string key, Json.Value value) => _currenciesLastUpdate[key] = value.AsLong);
		_upgradeTimers.Clear();
		json["UpgradeTimers"].ForeachObject((string key, Json.Value value) => _upgradeTimers[key] = value.AsLong);

		_seenFlags.Clear();
		json["SeenFlags"].ForeachArray((int index, Json.Value value) => _seenFlags.Add(value.AsString));
		_unlockedRooms.Clear();
		json["UnlockedRooms"].ForeachArray((int index, Json.Value value) => _unlockedRooms.Add(value.AsString));
		_offersPurchased.Clear();
		json["OffersPurchased"].ForeachObject((string key, Json.Value value) => _offersPurchased[key] = value.AsInt);

		_isWBIDLoggedIn = json["IsWBIDLoggedIn"].AsBoolean;
		_wbidEmail = json["WBIDEmail"].AsString ?? string.Empty;
		_majorUpdate = json["MajorUpdate"].AsInt;
		_noMoreRateMe = json["NoMoreRateMe"].AsBoolean;
		_rateMeSeen = json["RateMeSeen"].AsInt;
		_pveBattleID = json["PvEBattleID"].AsString ?? string.Empty;

		// Variants the server rolled for this player override the experiment defaults.
		if (experimentManager != null && !json["Experiments"].IsNull && _app != null && _app.GetGlobalConfig() != null)
		{
			experimentManager.Load(_app.GetGlobalConfig().experimentData, json["Experiments"]);
		}
	}

	public void Teardown()
	{
		_currencies.Clear();
		_currenciesLastUpdate.Clear();
		_upgradeTimers.Clear();
		_seenFlags.Clear();
		_tempSeenFlags.Clear();
		_unlockedRooms.Clear();
		_offersPurchased.Clear();
		_app = null;
		_profile = null;
	}

	#endregion Load

	#region Currencies

	/// <summary>
	/// The stored amount, 0 for a currency the profile does not have.
	/// </summary>
	public long GetCurrencyRaw(string type)
	{
		long value;
		return (type != null && _currencies.TryGetValue(type, out value)) ? value : 0;
	}

	/// <summary>
	/// Fills the list (cleared first) with the names of the currencies the profile holds.
	/// </summary>
	public void GetCurrencyNames(List<string> outNames)
	{
		outNames.Clear();
		outNames.AddRange(_currencies.Keys);
	}

	public void ForeachCurrency(Action<string, long> action)
	{
		foreach (KeyValuePair<string, long> entry in _currencies)
		{
			action(entry.Key, entry.Value);
		}
	}

	#endregion Currencies

	#region Seen flags

	/// <summary>
	/// True when the flag was marked, for good or for this session.
	/// </summary>
	public bool HasSeen(string flag)
	{
		return !string.IsNullOrEmpty(flag) && (_seenFlags.Contains(flag) || _tempSeenFlags.Contains(flag));
	}

	public bool HasSeenAll(string[] flags)
	{
		for (int i = 0; i < flags.Length; ++i)
		{
			if (!HasSeen(flags[i]))
			{
				return false;
			}
		}
		return true;
	}

	public bool HasSeenAny(string[] flags)
	{
		for (int i = 0; i < flags.Length; ++i)
		{
			if (HasSeen(flags[i]))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Marks the flag as seen for good: it is set locally, tracked and sent to the server. Returns
	/// false, and sends nothing, when it was already seen (for good or for this session).
	/// </summary>
	public bool TryMarkAsSeen(string flag, TrackingManager trackingManager, Action<Json.Value> successCallback = null, Action<Json.Value> failureCallback = null)
	{
		if (string.IsNullOrEmpty(flag) || HasSeen(flag))
		{
			return false;
		}

		_seenFlags.Add(flag);
		if (trackingManager != null)
		{
			trackingManager.TrackSeenFlag(flag);
		}

		if (_profile != null)
		{
			Json.Builder data = new Json.Builder();
			data["Flag"] = flag;
			_profile.SendProfileTransaction(Profile.ServerProfileController, ServerMarkAsSeen, data, successCallback, failureCallback);
		}
		return true;
	}

	/// <summary>
	/// Marks the flag as seen for this session only. Returns false when it was already seen.
	/// </summary>
	public bool TryMarkAsTempSeen(string flag, TrackingManager trackingManager)
	{
		if (string.IsNullOrEmpty(flag) || HasSeen(flag))
		{
			return false;
		}

		_tempSeenFlags.Add(flag);
		return true;
	}

	#endregion Seen flags

	#region Rooms and offers

	public bool IsRoomUnlocked(string roomName)
	{
		return roomName != null && _unlockedRooms.Contains(roomName);
	}

	/// <summary>
	/// How many times the player bought the offer; 0 if never.
	/// </summary>
	public int NumOffersPurchased(string offerId)
	{
		int count;
		return (offerId != null && _offersPurchased.TryGetValue(offerId, out count)) ? count : 0;
	}

	#endregion Rooms and offers

	#region Name and rate-me

	public void SetName(string newName)
	{
		_name = newName;
		if (_profile != null)
		{
			Json.Builder data = new Json.Builder();
			data["Name"] = newName;
			_profile.SendProfileTransaction(Profile.ServerProfileController, ServerSetName, data, null);
		}
	}

	/// <summary>
	/// Records now (Unix seconds) as the time the rate-me popup was shown.
	/// </summary>
	public void SetRateMeSeen()
	{
		_rateMeSeen = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		SendRateMe();
	}

	public void SetNoMoreRateMe()
	{
		_noMoreRateMe = true;
		SendRateMe();
	}

	private void SendRateMe()
	{
		if (_profile != null)
		{
			Json.Builder data = new Json.Builder();
			data["RateMeSeen"] = _rateMeSeen;
			data["NoMoreRateMe"] = _noMoreRateMe;
			_profile.SendProfileTransaction(Profile.ServerProfileController, ServerSetRateMe, data, null);
		}
	}

	#endregion Name and rate-me
}
