using System;
using Json;

/// <summary>
/// The daily drip: a store of currency (HeroPoints by default) that fills over time for the player
/// to collect in the watchtower. After a collection it rests for a cooldown, then fills at the fill
/// rate (per hour) up to the maximum. The player's side comes from the profile's "DailyDrip"
/// section ({"LastCollected": server seconds}); the tuning from DailyDripStaticDataManager.
/// </summary>
public class DailyDripManager
{
	public static readonly string ServerDailyDripController = "DailyDripController";
	public static readonly string ServerCollectDailyDrip = "CollectDailyDrip";

	/// <summary>
	/// Local notification trigger fired when the drip will be full.
	/// </summary>
	public static readonly string NotificationDailyDripFull = "DailyDripFull";

	private Profile _profile;
	private DailyDripStaticDataManager _staticData;
	private DCULocalNotificationQueue _localNotifQueue;
	private long _lastCollected;

	public DailyDripManager(Profile profile, DailyDripStaticDataManager staticData, DCULocalNotificationQueue localNotifQueue)
	{
		_profile = profile;
		_staticData = staticData;
		_localNotifQueue = localNotifQueue;
	}

	/// <summary>
	/// A null section keeps the last collection time. When the drip is not yet full, a local
	/// notification is queued for the moment it will be.
	/// </summary>
	public void Load(Json.Value json)
	{
		if (json.IsNull)
		{
			return;
		}

		_lastCollected = json["LastCollected"].AsLong;

		long secondsToFull = GetSecondsUntilFull();
		if (secondsToFull > 0 && _localNotifQueue != null)
		{
			_localNotifQueue.AddLocalNotifsForEventTrigger(NotificationDailyDripFull, secondsToFull);
		}
	}

	public void Teardown()
	{
		_profile = null;
		_staticData = null;
		_localNotifQueue = null;
	}

	#region State

	/// <summary>
	/// Amount accrued per hour.
	/// </summary>
	public long GetFillRate()
	{
		return _staticData.FillRate;
	}

	public long GetMaxCurrencyAmount()
	{
		return _staticData.MaxAmount;
	}

	/// <summary>
	/// Seconds left in the cooldown after the last collection, or -1 when the drip is not resting.
	/// </summary>
	public long GetTimeLeftInCooldown()
	{
		long left = CooldownEnd() - ServerTime.Now;
		return left > 0 ? left : -1;
	}

	/// <summary>
	/// What a collection would give now: the fill rate times the whole hours' worth of seconds
	/// since the cooldown ended (floored), capped at the maximum; 0 during the cooldown.
	/// </summary>
	public long GetCollectableCurrencyAmount()
	{
		long filling = ServerTime.Now - CooldownEnd();
		if (filling <= 0)
		{
			return 0;
		}

		long amount = _staticData.FillRate * filling / DateTimeSpanUtils.SecondsInHour;
		long max = _staticData.MaxAmount;
		return amount > max ? max : amount;
	}

	/// <summary>
	/// InCooldown while resting, Full once the collectable amount reached the maximum, Active while
	/// filling.
	/// </summary>
	public DailyDripState GetDisplayState()
	{
		if (GetTimeLeftInCooldown() > -1)
		{
			return DailyDripState.InCooldown;
		}
		if (GetCollectableCurrencyAmount() >= _staticData.MaxAmount)
		{
			return DailyDripState.Full;
		}
		return DailyDripState.Active;
	}

	#endregion State

	/// <summary>
	/// Asks the server to pay out the drip. Its reply carries the amount paid ("HeroPoints") and the
	/// updated profile, which brings the new collection time.
	/// </summary>
	public void PerformCollectDailyDrip(Action<Json.Value> successCallback, Action<Json.Value> failureCallback)
	{
		Json.Builder data = new Json.Builder();
		data["Currency"] = _staticData.CurrencyType;
		_profile.SendProfileTransaction(ServerDailyDripController, ServerCollectDailyDrip, data, successCallback, failureCallback, true);
	}

	private long CooldownEnd()
	{
		return _lastCollected + _staticData.CooldownSeconds;
	}

	/// <summary>
	/// Seconds until the collectable amount reaches the maximum; 0 when it already has or the drip
	/// does not fill.
	/// </summary>
	private long GetSecondsUntilFull()
	{
		if (_staticData.FillRate <= 0)
		{
			return 0;
		}
		// Whole seconds needed to accrue the maximum, rounded up.
		long fillSeconds = (_staticData.MaxAmount * DateTimeSpanUtils.SecondsInHour + _staticData.FillRate - 1) / _staticData.FillRate;
		long full = CooldownEnd() + fillSeconds;
		long left = full - ServerTime.Now;
		return left > 0 ? left : 0;
	}
}
