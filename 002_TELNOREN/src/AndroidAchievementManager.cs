/*
 * Keeps Google Play achievements in step with the server. Setup wires the social platform and
 * subscribes to the battle-finished event. GetAchievementsFromServer then reports every id the
 * server lists, while each battle-finished event looks its battle up in a map loaded once from the
 * data files. _earned is shared by both paths, so between Setups an id is reported at most once,
 * whether it came from the server or from a battle.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

/// <summary>
/// Google Play achievements. The server keeps which achievements the player has earned
/// (AchievementController/GetAchievements answers { "result": ["achievementId", ...] }); they are
/// reported to Google Play at boot. Finishing a scripted battle that the AndroidAchievements data
/// file maps to an achievement ({ "scriptedBattleId": "achievementId", ... }) earns it: it is
/// reported and recorded with AchievementController/UnlockAchievement.
/// </summary>
public class AndroidAchievementManager : IEventListener
{
	#region Public constants

	public static readonly string OnBattleFinishedEventName = "AndroidAchievementBattleFinished";

	#endregion

	#region Private fields

	private static readonly string ServerController = "AchievementController";
	private static readonly string ServerGetAchievements = "GetAchievements";
	private static readonly string ServerUnlockAchievement = "UnlockAchievement";

	private RalveRen _app;
	private ISocialPlatformManager _social;
	/// <summary>
	/// Ids already reported since the last Setup; Add returning false is what stops a second
	/// report.
	/// </summary>
	private HashSet<string> _earned = new HashSet<string>();
	/// <summary>
	/// Stays null until the data-file load finishes. While it is null, finished battles earn
	/// nothing and are not kept for later.
	/// </summary>
	private Dictionary<string, string> _achievementByBattle = null;
	private bool _mapRequested = false;

	#endregion

	public AndroidAchievementManager()
	{
	}

	#region Life cycle

	public void Setup(RalveRen app)
	{
		_app = app;
		_social = SocialPlatformManagerFactory.CreateSocialPlatformManager();
		_earned.Clear();
		_achievementByBattle = null;
		_mapRequested = false;
		_app.GetEventManager().AddListener(this, OnBattleFinishedEventName);
	}

	public void Teardown()
	{
		if (_app != null)
		{
			_app.GetEventManager().DetachListener(this, OnBattleFinishedEventName);
		}
		_app = null;
		_social = null;
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Reads the earned achievements from the server and reports them. The callback runs either
	/// way: achievements never hold up the boot.
	/// </summary>
	public void GetAchievementsFromServer(Action onDone)
	{
		// Started here too, so the battle map is already loading before the first battle ends. It
		// does nothing if the map was already requested or if the data manager is not set up yet.
		RequestBattleMap();

		bool sent = _app.GetNetworkManager().SendTransaction(ServerController, ServerGetAchievements, Json.Factory.CreateObject(),
			(AlvitiaHTTPCode code, string error, Json.Value response) =>
			{
				response["result"].ForeachArray((int i, Json.Value id) =>
				{
					if (!string.IsNullOrEmpty(id.AsString) && _earned.Add(id.AsString))
					{
						Report(id.AsString);
					}
				});
				if (onDone != null)
				{
					onDone();
				}
			},
			(AlvitiaHTTPCode code, string error) =>
			{
				LoggingManager.LogWarning("Achievements not loaded: " + code + " " + error);
				if (onDone != null)
				{
					onDone();
				}
			});

		// When SendTransaction reports that the request was not sent, onDone is called here so the
		// boot still goes on.
		if (!sent && onDone != null)
		{
			onDone();
		}
	}

	public void ShowAchievementUI()
	{
		if (_social != null)
		{
			_social.ShowAchievementsUI();
		}
	}

	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName() == OnBattleFinishedEventName)
		{
			OnBattleFinished(evt.GetData() as string);
		}
		return false;
	}

	#endregion

	#region Private methods

	private void OnBattleFinished(string scriptedBattleId)
	{
		RequestBattleMap();

		string achievementId;
		// _earned.Add is the last test, so an id is marked earned only when this battle maps to
		// it. An id that is already earned stops here, with no second report and no server call.
		if (string.IsNullOrEmpty(scriptedBattleId) || _achievementByBattle == null ||
			!_achievementByBattle.TryGetValue(scriptedBattleId, out achievementId) || !_earned.Add(achievementId))
		{
			return;
		}

		Report(achievementId);

		Json.Builder req = new Json.Builder();
		req["achievementId"] = achievementId;
		_app.GetNetworkManager().SendTransaction(ServerController, ServerUnlockAchievement, req,
			(AlvitiaHTTPCode code, string error, Json.Value response) => { },
			(AlvitiaHTTPCode code, string error) =>
			{
				// The failure is only logged. The id stays in _earned, so it is not sent again
				// before the next Setup.
				LoggingManager.LogWarning("Achievement " + achievementId + " not recorded: " + code + " " + error);
			});
	}

	private void Report(string achievementId)
	{
		if (_social != null)
		{
			_social.ReportProgress(achievementId, 100.0, (bool ok) => { });
		}
	}

	private void RequestBattleMap()
	{
		// A call made before the data manager is set up returns without setting _mapRequested, so
		// a later call still loads the map.
		if (_mapRequested || _app == null || !_app.GetDataManager().IsSetup)
		{
			return;
		}

		_mapRequested = true;
		_app.GetDataManager().LoadAssetAsync<TextAsset>(Files.achievementDataFile, (AssetHandle<TextAsset> handle, object param) =>
		{
			Dictionary<string, string> map = new Dictionary<string, string>();
			if (handle != null && handle.asset != null)
			{
				try
				{
					Json.Parser.Parse(handle.asset.text).ForeachObject((string battle, Json.Value id) =>
					{
						map[battle] = id.AsString;
					});
				}
				catch (Exception ex)
				{
					LoggingManager.LogError("Unable to load " + Files.achievementDataFile + ": " + ex.Message);
				}
				handle.Release();
			}
			// Set even when the asset is missing or the parse threw. The result is then an empty
			// map, or only the entries read before the error, and since no request follows, the
			// battles left out earn nothing.
			_achievementByBattle = map;
		});
	}

	#endregion
}
