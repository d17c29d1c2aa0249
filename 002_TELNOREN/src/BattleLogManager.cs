using System;
using System.Collections.Generic;
using Json;

/// <summary>
/// The player's PvP defence log, loaded from the profile's "BattleLog" (a list of
/// {"opponentName", "opponentTrophies", "time", "defeated", "revengeAttempted", "revengeWon",
/// "rewards", "revengeBattleInstance"}), and the revenge battles started from it.
/// </summary>
public class BattleLogManager
{
	public static readonly string ServerPvPMatchController = "PvPMatchController";
	public static readonly string ServerStartRevenge = "StartRevenge";

	private RalveRen _app;
	private List<BattleLogEntry> _entries;

	public BattleLogManager()
	{
	}

	public void Setup(RalveRen app)
	{
		_app = app;
	}

	public void Teardown()
	{
		_entries = null;
		_app = null;
	}

	/// <summary>
	/// Null until a log was loaded.
	/// </summary>
	public List<BattleLogEntry> GetEntries()
	{
		return _entries;
	}

	/// <summary>
	/// Replaces the log with the one sent, newest attack first.
	/// </summary>
	public void Load(Json.Value json)
	{
		List<BattleLogEntry> entries = new List<BattleLogEntry>();
		json.ForeachArray((int index, Json.Value v) =>
		{
			BattleLogEntry entry = new BattleLogEntry();
			entry.opponentName = v["opponentName"].AsString;
			entry.opponentTrophies = v["opponentTrophies"].AsInt;
			entry.time = v["time"].AsLong;
			entry.defeated = v["defeated"].AsBoolean;
			entry.revengeAttempted = v["revengeAttempted"].AsBoolean;
			entry.revengeWon = v["revengeWon"].AsBoolean;
			v["rewards"].ForeachArray((int x, Json.Value data) => entry.rewards.Add(RewardFactory.CreateFromJson(data)));

			BattleInstance instance = new BattleInstance();
			instance.Load(v["revengeBattleInstance"],
				_app.GetProgressionDataManager(), _app.GetAssetManager(), _app.GetProtoDB(), _app.GetGlobalConfig(), _app.GetCharacterAttributeIndex(),
				CharacterControllerType.PlayerCharacterController,
				CharacterControllerType.AICharacterControllerV2);
			entry.revengeBattleInstance = instance;

			entries.Add(entry);
		});
		entries.Sort((BattleLogEntry a, BattleLogEntry b) => b.time.CompareTo(a.time));
		_entries = entries;
	}

	/// <summary>
	/// Starts the revenge battle of a log entry with the given superteam, if the player can pay the
	/// PvP fight cost; the server's reply starts the battle as a PvP match start does. False when
	/// the entry is unknown, revenge was already tried, or the player cannot pay.
	/// </summary>
	public bool StartRevenge(int superteamIndex, string battleInstanceId)
	{
		BattleLogEntry entry = _entries == null ? null : _entries.Find(e => e.revengeBattleInstance.ID == battleInstanceId);
		if (entry == null || entry.revengeAttempted)
		{
			return false;
		}

		Profile profile = _app.GetProfile();
		List<Currency> costList = new List<Currency>();
		_app.GetCostManager().GetCost(_app.GetGlobalConfig().pvpMatchFightCost, costList);
		if (!profile.HasEnoughCurrencies(costList))
		{
			LocalizationManager loc = _app.GetLocalizationManager();
			Helpers.QueueBasicPopup(
				loc.T("tf_insufficient_funds_title"),
				loc.T("tf_insufficient_funds_body"),
				null,
				null,
				true,
				10,
				true,
				null,
				UILayerEnums.ConfirmationLayer,
				0);
			return false;
		}

		Json.Builder data = new Json.Builder();
		data["battleInstanceId"] = battleInstanceId;
		data["superteamIndex"] = superteamIndex;
		foreach (Currency currency in costList)
		{
			data["Cost"][currency.Type] = currency.Value;
		}

		Action<Json.Value> onReply = (Json.Value reply) => profile.PvPMatchManager.OnStartBattleSuccess(reply);
		profile.SendProfileTransaction(ServerPvPMatchController, ServerStartRevenge, data, onReply, null, true);
		return true;
	}
}
