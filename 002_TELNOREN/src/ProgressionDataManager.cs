/*
 * Owns the game's static data tables and refreshes them from asset files. Setup takes the asset
 * manager from the app, constructs each table and calls its Setup. MoveData is built around the
 * StatusEffectDetailsData instance, so the two share it. ReloadData starts one asynchronous load
 * per file; each completion parses the asset as JSON text or as compiled binary JSON and passes
 * the root to that table's ReloadData. Pending asset names are tracked in a list, and the loading
 * flag clears when the last load reports back.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProgressionDataManager
{
	/// <summary>
	/// Source of the asynchronous loads; null before Setup and after Teardown.
	/// </summary>
	AssetManager	_assetManager;
	/// <summary>
	/// Time at which ReloadData started, used for the elapsed times logged as files finish.
	/// </summary>
	float _startTime;
	/// <summary>
	/// True from the start of ReloadData until every queued file has been handled.
	/// </summary>
	bool	_loading;

	public HeroLevelCostData HeroLevelCostData { get { return _heroLevelCostData; } }
	public HeroStatsData HeroStatsData { get { return _heroStatsData; } }
	public AIProfileData AIProfileData { get { return _aiProfileData; } }
	public GearLevelData GearLevelData { get { return _gearLevelData; } }
	public CharacterGearData CharacterGearData { get { return _characterGearData; } }
	public CharacterViewData CharacterViewData { get { return _characterViewData; } }
	public FindDataTable FindDataTable { get { return _findTableData; } }
	public BattleShardData BattleShardData { get { return _battleShardData; } }
	public BattleRefreshCostData BattleRefreshCostData { get { return _battleRefreshCostData; } }
	public MoveData MoveData { get { return _moveData; } }
	public ArenaLadderData ArenaLadderData { get { return _arenaLadderData; } }
	public RollingLeaderboardData RollingLeaderboardData { get { return _rollingLeaderboardData; } }
	public BattleSpecialConditionsData BattleSpecialConditionsData { get { return _battleSpecialConditionsData; } }
	public UnlockableObjectsData UnlockableObjectsData { get { return _unlockableObjectsData; } }
	public StatusEffectDetailsData StatusEffectDetailsData { get { return _statusEffectDetailsData; } }
	public BondData BondData { get { return _bondData; } }

	HeroLevelCostData _heroLevelCostData;
	HeroStatsData _heroStatsData;
	AIProfileData _aiProfileData;
	GearLevelData	_gearLevelData = null;
	CharacterGearData _characterGearData = null;
	CharacterViewData	_characterViewData = null;
	FindDataTable _findTableData = null;
	BattleShardData _battleShardData = null;
	BattleRefreshCostData _battleRefreshCostData = null;
	MoveData _moveData = null;
	ArenaLadderData _arenaLadderData = null;
	RollingLeaderboardData _rollingLeaderboardData = null;
	BattleSpecialConditionsData _battleSpecialConditionsData = null;
	UnlockableObjectsData _unlockableObjectsData = null;
	StatusEffectDetailsData _statusEffectDetailsData = null;
	BondData _bondData = null;

	/// <summary>
	/// Names of assets that were requested but not yet handled; emptied at the start of each
	/// reload.
	/// </summary>
	List<string> _loadingAssets = new List<string>();

	#region Properties

	/// <summary>
	/// Before the first ReloadData, IsLoaded is already true because _loading starts false.
	/// </summary>
	public bool IsLoaded { get { return !_loading; } }
	public bool IsLoading { get { return _loading; } }

	#endregion

	public void Setup(RalveRen app)
	{
		_assetManager	= app.GetDataManager();

		SetupData ();
	}

	/// <summary>
	/// Every table is constructed before any Setup runs. MoveData receives the
	/// StatusEffectDetailsData reference at construction, and its Setup runs last, after the status
	/// effect table's.
	/// </summary>
	private void SetupData()
	{
		_heroLevelCostData = new HeroLevelCostData();
		_heroStatsData = new HeroStatsData();
		_aiProfileData = new AIProfileData();
		_gearLevelData = new GearLevelData();
		_characterGearData = new CharacterGearData ();
		_characterViewData = new CharacterViewData ();
		_findTableData = new FindDataTable();
		_battleShardData = new BattleShardData();
		_battleRefreshCostData = new BattleRefreshCostData();
		_arenaLadderData = new ArenaLadderData ();
		_rollingLeaderboardData = new RollingLeaderboardData ();
		_battleSpecialConditionsData = new BattleSpecialConditionsData();
		_unlockableObjectsData = new UnlockableObjectsData ();
		_statusEffectDetailsData = new StatusEffectDetailsData();
		_moveData = new MoveData (_statusEffectDetailsData);
		_bondData = new BondData();


		_heroLevelCostData.Setup();
		_heroStatsData.Setup();
		_aiProfileData.Setup ();
		_gearLevelData.Setup ();
		_characterGearData.Setup ();
		_characterViewData.Setup ();
		_findTableData.Setup();
		_battleShardData.Setup();
		_battleRefreshCostData.Setup();
		_arenaLadderData.Setup ();
		_rollingLeaderboardData.Setup ();
		_battleSpecialConditionsData.Setup();
		_unlockableObjectsData.Setup ();
		_statusEffectDetailsData.Setup ();
		_bondData.Setup();
		_moveData.Setup();
	}

	public void SetupEditor()
	{
	}

	/// <summary>
	/// Tears down the tables and then drops every reference, including the asset manager, so Setup
	/// must run again before another ReloadData.
	/// </summary>
	public void Teardown()
	{
		_heroLevelCostData.Teardown();
		_heroStatsData.Teardown();
		_aiProfileData.Teardown();
		_gearLevelData.Teardown();
		_characterGearData.Teardown();
		_characterViewData.Teardown();
		_findTableData.Teardown();
		_battleShardData.Teardown();
		_arenaLadderData.Teardown ();
		_rollingLeaderboardData.Teardown ();
		_battleSpecialConditionsData.Teardown ();
		_unlockableObjectsData.Teardown ();
		_moveData.Teardown ();
		_statusEffectDetailsData.Teardown();
		_bondData.Teardown();

		_gearLevelData = null;
		_aiProfileData = null;
		_heroStatsData = null;
		_heroLevelCostData = null;
		_characterGearData = null;
		_assetManager	= null;
		_characterViewData = null;
		_findTableData = null;
		_battleShardData = null;
		_moveData = null;
		_arenaLadderData = null;
		_rollingLeaderboardData = null;
		_battleSpecialConditionsData = null;
		_unlockableObjectsData = null;
		_statusEffectDetailsData = null;
		_bondData = null;
	}

	/// <summary>Reloads the data.</summary>
	/// <returns><c>true</c>, if data was reloaded, <c>false</c> otherwise.</returns>
	public bool ReloadData()
	{
		// The flag, timer and pending list are reset before any request goes out, so the
		// completions of this reload are timed and counted against this call.
		_loading = true;
		_startTime = Time.realtimeSinceStartup;
		_loadingAssets.Clear();

		ReloadManager(Files.heroLevelCost, _heroLevelCostData);
		ReloadManager(Files.heroStatsFile, _heroStatsData);
		ReloadManager(Files.aiProfileFile, _aiProfileData);
		ReloadManager(Files.gearLevelFile, _gearLevelData);
		ReloadManager(Files.characterGearFile, _characterGearData);
		ReloadManager(Files.characterViewfile, _characterViewData);

		// Tables passed false here are read from compiled binary JSON instead of text.
		ReloadManager(Files.findDataTableFile, _findTableData, false);
		ReloadManager(Files.battleShardDataFile, _battleShardData, false);
		ReloadManager(Files.battleRefreshCostDataFile, _battleRefreshCostData);
		ReloadManager(Files.pvpLadderDataFile, _arenaLadderData);
		ReloadManager(Files.rollingLeaderboardDataFile, _rollingLeaderboardData);
		ReloadManager(Files.battleSpecialConditionsDataFile, _battleSpecialConditionsData);
		ReloadManager(Files.unlockableObjectsDataFile, _unlockableObjectsData);
		ReloadManager(Files.statusEffectDetailsFile, _statusEffectDetailsData);
		ReloadManager(Files.moveDataFile, _moveData, false);
		ReloadManager(Files.bondFile, _bondData, false);
		// Returns true once the requests are queued; loading finishes later, so callers poll
		// IsLoading or IsLoaded.
		return true;
	}

	private void LoadEditor(string sourceTextFile, IStaticData dataManager, bool isTextFile = true)
	{
	}

	/// <summary>
	/// Queues one asynchronous load; the callback captures the file name, the target table and the
	/// format flag.
	/// </summary>
	private void ReloadManager(string sourceTextFile, IStaticData dataManager, bool isTextFile = true)
	{
		System.Action<AssetHandle<TextAsset>, object> OnLoad = (AssetHandle<TextAsset> assetHandle, object param) =>
		{
			// A parse or reload failure is logged with the file name and swallowed, so one bad
			// file does not stop the others; that table keeps whatever state its ReloadData had
			// reached.
			try
			{
				if(isTextFile)
				{
					Json.Value o = Json.Parser.Parse(assetHandle.asset.text);
					dataManager.ReloadData(o);
				}
				else
				{
					byte[] data = assetHandle.asset.bytes;
					Json.Value o = Json.Compiler.Parse(data, data.Length, 0u);
					dataManager.ReloadData(o);
				}
			}
			catch(System.Exception e)
			{
				LoggingManager.LogError("Unable to load data from source file " + sourceTextFile + ": " + e.Message);
			}

			// Runs after both success and failure, so every queued asset leaves the pending list
			// and the loading flag can clear.
			RemoveLoadingAsset(assetHandle);
		};

		// Without an asset manager, nothing is requested and nothing is added to the pending list.
		if(_assetManager != null)
		{
			AssetHandle<TextAsset> assetHandle = _assetManager.LoadAssetAsync<TextAsset>(sourceTextFile, OnLoad, null, false, false);
			_loadingAssets.Add(assetHandle.assetName);
		}
	}

	/// <summary>
	/// Elapsed time is measured from the start of ReloadData, so each logged time is cumulative: a
	/// reload begun at 10.0 s whose file finishes at 10.4 s logs 0.4. The final message repeats the
	/// last file's time. The handle is released only after the data has been parsed.
	/// </summary>
	private void RemoveLoadingAsset(AssetHandle<TextAsset> handle)
	{
		_loadingAssets.Remove(handle.assetName);
		float loadTime = (Time.realtimeSinceStartup - _startTime);
		LoggingManager.Log("ProgressionDataLoader: " + handle.assetName + " loaded in " + loadTime);
		if(_loadingAssets.Count == 0)
		{
			_loading = false;
			LoggingManager.Log("ProgressionDataLoader Load in " + loadTime);
		}
		handle.Release();
    }
}
