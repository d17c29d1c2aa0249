/*
 * Player profile exposing its data, data controller and per-feature managers. It is set up with
 * the app, loaded from JSON, checked through IsLoaded, and torn down.
 */
using Json;
using System.Collections.Generic;

public interface IProfile
{
	ProfileData ProfileData
	{
		get;
	}

	ProfileDataController ProfileDataController
	{
		get;
	}

	InventoryManager InventoryManager
	{
		get;
	}

	OutpostManager OutpostManager
	{
		get;
	}

	CharacterManager CharacterManager
	{
		get;
	}

	PvPNodeManager PvPNodeManager
	{
		get;
	}

	SuperteamManager SuperteamManager
	{
		get;
	}

	MessageManager MessageManager
	{
		get;
	}

	MissionManager MissionManager
	{
		get;
	}

	HarvestManager HarvestManager
	{
		get;
	}

	MapStateManager MapStateManager
	{
		get;
	}

	LeaderboardManagerV2 LeaderboardManager
	{
		get;
	}

	DailyDripManager DailyDripManager
	{
		get;
	}

	PvPMatchManager PvPMatchManager
	{
		get;
	}

	BattleLogManager BattleLogManager
	{
		get;
	}

	BattlePreviewManager BattlePreviewManager
	{
		get;
	}

	bool IsLoaded
	{
		get;
	}

	void Setup(RalveRen app);

	void Load(Value json);

	/// <summary>
	/// Returns a bool for the given list of currency costs.
	/// </summary>
	bool CanAfford(List<Currency> costs);

	void Teardown();

	string GetID();
}
