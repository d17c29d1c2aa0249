/*
 * Drives the live-event version of the map frame. It shows the event countdown, the plays left
 * today with a progress bar, a "play again in" timer and a paid refresh button. RefreshMapFrame
 * reads the map's daily maximum, resolves the map set id and asks OutpostManager for cooldown
 * data. HandleEvent stores the reply in the count, cooldown and reset fields, and Update,
 * UpdateRefreshButton and RefreshMap all read those fields. In each of these, reaching the daily
 * limit takes priority over an active cooldown. OnEnter subscribes to three events and OnExit
 * detaches the same three.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapLiveEventFrameUIController : MapFrameUIController
{
	/// <summary>
	/// Update rewrites this only when the remaining event time changes, and clears it once no time
	/// remains.
	/// </summary>
	public UILabel eventTimeLabel;

	public UILabel mapCountLabel;
	public UILabel mapTimerLabel;

	public CurrencyButton mapRefreshButton;

	public UIGrid mapRestrictionsGrid;

	/// <summary>
	/// Last countdown value written to eventTimeLabel, so the text is formatted only when the value
	/// changes rather than every frame.
	/// </summary>
	private long _prevTimeRemaining;
	/// <summary>
	/// A value of 0 or less means the map has no daily limit, and the count label and progress bar
	/// are then hidden. It is a float, so comparisons with the int battle counts are done in float.
	/// </summary>
	private float _mapDailyMaximum;
	/// <summary>
	/// Stays null until FindMapSetId finds a map whose id matches, and no cooldown data is
	/// requested while it is null.
	/// </summary>
	private string _currentMapSetId;
	/// <summary>
	/// This field and the next two are written only by HandleEvent from cooldown data, so they read
	/// as zero until the first reply arrives.
	/// </summary>
	private int _mapDailyBattlesPlayed;
	private long _mapCoolDownEndTime;
	private int _mapResetCount;
	public UIProgressBar mapCountProgressBar;


	public new static readonly string UIKey = "map.frame.liveevent";
	/// <summary>
	/// Returns without doing anything when the watchtower room is already active. Otherwise it
	/// packs the arguments into frame parameters and shows that room with them.
	/// </summary>
	public new static void Show(bool zoom, CampaignPrototype campaign, string mapId, string nodeId = null, MapPanelPvEUIController.DifficultyLevel difficultyLevel = MapPanelPvEUIController.DifficultyLevel.Easy)
	{
		WatchtowerState wtState = GetWatchtowerState();
		if ( wtState.GetActiveRoomName() == MapTerminalWatchtowerRoom.RoomName)
		{
			return;
		}

		MapFrameUIControllerParams param = new MapFrameUIControllerParams();
		param.campaign = campaign;
		param.mapId = mapId;
		param.nodeId = nodeId;
		param.difficulty = difficultyLevel;
		RoomUIController.Show( MapTerminalWatchtowerRoom.RoomName, param, false);
	}

	/// <summary>
	/// Adds three listeners that OnExit must detach, since each enter would otherwise register the
	/// frame again.
	/// </summary>
	protected override void OnEnter(int direction, object param)
	{
		base.OnEnter(direction, param);

		if( _app != null)
		{
			_app.GetEventManager().AddListener(this, MapManager.UnlockNextChapter);
			_app.GetEventManager().AddListener(this, OutpostManager.AutoResolveEventName);
			_app.GetEventManager().AddListener(this, OutpostManager.MapCoolDownDataEventName);
		}
	}

	/// <summary>
	/// Creates a fresh top bar every time the object is enabled. OnDisable removes it, so the two
	/// calls stay paired.
	/// </summary>
	void OnEnable()
	{
		RalveRen app = RalveRen.Instance;

		if (app != null)
		{
			UITopBarHub.UITopBarParams topbarParams = new UITopBarHub.UITopBarParams
			{
				// just show campaign name for liveeventmaps
				name = app.GetLocalizationManager().T("tf_campaign_header_liveevent"),
				includeNativeShare = true
			};

			// Currencies shown in the top bar, including the ones the refresh button can charge.
			topbarParams.currencies = new List<string> { Currency.AutoResolveTicket, Currency.Tempus, Currency.HeroPoints, Currency.Energy }; 
			_topBar = UITopBarHub.Show(topbarParams);
			_topBar.name += " (Live Event Map)";
		}
	}

	void OnDisable()
	{
		if (_topBar != null)
		{
			_topBar.Remove();
			_topBar = null;
		}
	}

	/// <summary>
	/// The base call may leave _param null, and everything after it depends on _param.
	/// </summary>
	public override void RefreshMapFrame(MapFrameUIControllerParams param)
	{
		base.RefreshMapFrame(param);

		if (_param == null)
			return;

		// The map lookup is dereferenced directly, so the current map id must exist in the
		// campaign.
		_mapDailyMaximum = _param.campaign.GetCampaignMapForMapID(_param.mapId).DailyMaximum;

		FindMapSetId();

		if(_currentMapSetId != null)
		{
			UpdateRefreshButton(_currentMapSetId);
			// The answer comes back asynchronously as a MapCoolDownDataEventName event, which
			// HandleEvent handles.
			_app.GetProfile().OutpostManager.GetMapCoolDownData(_currentMapSetId);
		}
	}

    /// <summary>
    /// Scans every campaign map and compares the id in slot 0 for Easy, or slot 1 for any other
    /// difficulty, against the current map id. The last match wins. When nothing matches, the
    /// previous set id is kept.
    /// </summary>
    public void FindMapSetId()
    {
        for (int i = 0; i < _param.campaign.Maps.Length; ++i)
        {
            CampaignMap campaignMap = _param.campaign.Maps[i];

            if (campaignMap.GetMapID((int)_param.difficulty == (int)MapPanelPvEUIController.DifficultyLevel.Easy ? 0 : 1) == _param.mapId)
            {
                _currentMapSetId = campaignMap.MapSetID;
            }
        }
    }

	protected override void OnExit(int direction)
	{
		if( _app != null)
		{
			_app.GetEventManager().DetachListener(this, MapManager.UnlockNextChapter);
			_app.GetEventManager().DetachListener(this, OutpostManager.AutoResolveEventName);
			_app.GetEventManager().DetachListener(this, OutpostManager.MapCoolDownDataEventName);
		}

		base.OnExit(direction);
	}

	/// <summary>
	/// Runs every frame and uses _app and _param without checks, so it assumes the frame has been
	/// entered and refreshed.
	/// </summary>
	void Update()
	{
		LocalizationManager loc = _app.GetLocalizationManager();
		long timeRemaining = _app.GetCampaignManager().ScheduleManager.GetLeastLogicalTimeRemaining(_param.campaign, _param.mapId, ServerTime.Now);

		// A remaining time of zero or less means the event has ended, and the label is blanked.
		if( loc != null && timeRemaining > 0)
		{
			if( _prevTimeRemaining != timeRemaining )
			{
				_prevTimeRemaining = timeRemaining;

				string timeString = TimeHelpers.FormatTimeRemaining(loc, timeRemaining);
				eventTimeLabel.text = loc.T("tf_map_frame_liveevent_time", "time", timeString);
			}
		}
		else
		{
			eventTimeLabel.text = string.Empty;
		}

		long timerEndTime = 0L;

		// Picks the timer target. When the daily limit is reached the target is the end of the
		// day, otherwise an unexpired cooldown end. When neither applies but the timer is still
		// showing, the cooldown has just run out, so fresh data is requested once and the label is
		// hidden so this branch does not repeat.
		if (_mapDailyMaximum > 0 && _mapDailyBattlesPlayed >= _mapDailyMaximum)
		{
			timerEndTime = Helpers.GetEndOfDayTime(_app);
		}

		else if (_mapCoolDownEndTime - ServerTime.Now > 0)
		{
			timerEndTime = _mapCoolDownEndTime;
		}

		else if (mapTimerLabel.gameObject.activeSelf)//in case cool-down is refreshed
		{
			_app.GetProfile().OutpostManager.GetMapCoolDownData(_currentMapSetId);
			mapTimerLabel.gameObject.SetActive(false);
		}


		// Zero means there is nothing to count down, and the label keeps whatever visibility it
		// already has.
		if( timerEndTime != 0L)
		{
			// For example, a cooldown ending 90 units after ServerTime.Now formats a 90-unit
			// countdown behind the "play again in" prefix.
			long timeUntilPlayAgain = timerEndTime - ServerTime.Now;
			string timerText = TimeHelpers.FormatTimeRemaining(_app.GetLocalizationManager(), timeUntilPlayAgain);
			mapTimerLabel.gameObject.SetActive(true);
			string playAgainLabel = _app.GetLocalizationManager().T("tf_play_again_in") + " ";
			mapTimerLabel.text = playAgainLabel + timerText;
		}

	}

	public override bool HandleEvent(IEvent e)
	{
		if(e.GetName() == OutpostManager.MapCoolDownDataEventName)
		{
			// Uses an as-cast and then reads it at once, so the event data must be a
			// MapCoolDownData.
			OutpostManager.MapCoolDownData data = e.GetData() as OutpostManager.MapCoolDownData;
			_mapDailyBattlesPlayed = data.DailyBattlesFought;
			_mapCoolDownEndTime = data.CooldownEndTime;
			_mapResetCount = data.ResetCount;


			if (_mapDailyMaximum > 0)
			{
				mapCountLabel.gameObject.SetActive(true);
				// Shows plays left, not plays used. With a maximum of 5 and 2 fought, the label
				// reads "3/5" and the bar is 3/5 = 0.6.
				mapCountLabel.text = (_mapDailyMaximum - data.DailyBattlesFought) + "/" + _mapDailyMaximum;
				mapCountProgressBar.gameObject.SetActive(true);
				mapCountProgressBar.value = (_mapDailyMaximum - data.DailyBattlesFought) / (float)_mapDailyMaximum;
			}
			else
			{
				mapCountLabel.gameObject.SetActive(false);
				mapCountProgressBar.gameObject.SetActive(false);
			}

			// This shows only a pending cooldown. When the limit is reached the label is hidden
			// here, and the next Update shows it again counting to the end of the day.
			if (data.CooldownEndTime > ServerTime.Now && !(_mapDailyMaximum > 0 && data.DailyBattlesFought >= _mapDailyMaximum))
			{
				mapTimerLabel.gameObject.SetActive(true);
			}
			else
			{
				mapTimerLabel.gameObject.SetActive(false);
			}

			UpdateRefreshButton(_currentMapSetId);
			mapRestrictionsGrid.Reposition();
		}

		// An auto-resolve changes the play counts, so cooldown data is fetched again and comes
		// back through the branch above.
		if (e.GetName() == OutpostManager.AutoResolveEventName)
		{
			_app.GetProfile().OutpostManager.GetMapCoolDownData(_currentMapSetId);
		}

		// Also forwards the event to the base frame so its own events are still handled.
		return base.HandleEvent(e);
	}

	/// <summary>
	/// Chooses the button with the same priority as Update. When the limit is reached, the button
	/// resets the count. During a cooldown it skips the cooldown, but only while resets remain or
	/// MaximumResets is -1 (unlimited). For example, MaximumResets 3 with a reset count of 3 hides
	/// the button. In every other case it is hidden.
	/// </summary>
	void UpdateRefreshButton(string mapSetId)
	{
		CampaignMap campaignMap = _param.campaign.GetCampaignMapForMapID(_param.mapId);
		_currentMapSetId = mapSetId;

		if (campaignMap != null)
		{
			if (_mapDailyMaximum > 0 && _mapDailyBattlesPlayed >= _mapDailyMaximum)
			{
				ActivateRefreshButton(campaignMap.ResetCountCurrencyId, campaignMap.ResetCountCurrencyValue, RefreshType.Count);
			}

			else if (_mapCoolDownEndTime - ServerTime.Now > 0)
			{
				if( (_mapResetCount < campaignMap.MaximumResets)|| campaignMap.MaximumResets == -1)
					ActivateRefreshButton(campaignMap.RefreshCurrencyId, campaignMap.RefreshCurrencyValue, RefreshType.Cooldown);
				else
					mapRefreshButton.gameObject.SetActive(false);
			}

			else
			{
				mapRefreshButton.gameObject.SetActive(false);
			}
		}
		else
		{
			mapRefreshButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Looks up the currency prototype for the cost. If it is missing, the method logs, asserts and
	/// returns, leaving the button as it was.
	/// </summary>
	public void ActivateRefreshButton(string currencyId, int currencyValue, RefreshType type)
	{
		CurrencyPrototype currencyProto = _app.GetProtoDB().
			GetPrototype<CurrencyPrototype>(currencyId);
		if (currencyProto == null)
		{
			LoggingManager.LogError("CAMPAIGN MAP HAD MISSING CURRENCY INFORMATION FOR REFRESH COSTS. MAP: " + _currentMapSetId);
			DebugUtils.Assert(false,"CAMPAIGN MAP MISSING CURRENCY INFORMATION FOR REFRESH COSTS");
			return;
		}

		// The button takes a list of costs, so the single currency is wrapped in a one-item list.
		Currency currency = new Currency(currencyProto.TypeName, currencyValue);

		List<Currency> currencyCollection = new List<Currency> { currency };

		if (type == RefreshType.Count)
		{
			mapRefreshButton.gameObject.SetActive(true);
			mapRefreshButton.UpdateCurrency(currencyCollection, _app.GetLocalizationManager().T("tf_refresh_plays"));
		}
		else if (type == RefreshType.Cooldown)
		{
			mapRefreshButton.gameObject.SetActive(true);
			mapRefreshButton.UpdateCurrency(currencyCollection, _app.GetLocalizationManager().T("tf_play_now"));
		}
		else
		{
			mapRefreshButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Spends currency along the same branches the button was built from, so the action matches its
	/// label. Afterwards the button is rebuilt from the current fields, which change only when the
	/// next cooldown-data event arrives.
	/// </summary>
	public void RefreshMap()
	{
		CampaignMap campaignMap = _param.campaign.GetCampaignMapForMapID(_param.mapId);
		if (campaignMap != null && _currentMapSetId != null)
		{
			if (_mapDailyMaximum > 0 && _mapDailyBattlesPlayed >= _mapDailyMaximum)
			{
				CurrencyPrototype currencyProto = _app.GetProtoDB().
				GetPrototype<CurrencyPrototype>(campaignMap.ResetCountCurrencyId);

				Currency currency = new Currency(currencyProto.TypeName, campaignMap.ResetCountCurrencyValue);

				_app.GetProfile().OutpostManager.ResetMapBattleCount(_currentMapSetId, currency);
			}

			else if (_mapCoolDownEndTime - ServerTime.Now > 0)
			{
                CurrencyPrototype currencyProto = _app.GetProtoDB().
				GetPrototype<CurrencyPrototype>(campaignMap.RefreshCurrencyId);

				Currency currency = new Currency(currencyProto.TypeName, campaignMap.RefreshCurrencyValue);

				_app.GetProfile().OutpostManager.RefreshMap(_currentMapSetId, currency);
			}
			UpdateRefreshButton(_currentMapSetId);
		}

	}

	/// <summary>
	/// Picks the button's label: Count resets today's plays, while Cooldown lets the player play
	/// before the cooldown ends.
	/// </summary>
	public enum RefreshType
	{
		Count = 0,
		Cooldown = 1
	}
}
