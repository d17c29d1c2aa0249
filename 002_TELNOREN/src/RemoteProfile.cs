using System.Collections.Generic;

/// <summary>
/// Another player's profile, read-only, for inspecting their heroes and teams: built from the
/// server's InspectProfile reply, or from the defending side of a PvP match or battle log entry.
/// Only the parts an inspection shows are kept (profile data, heroes, teams, items); the managers
/// of the player's own progress (outposts, missions, messages, harvest, map, leaderboards,
/// daily drip, battle log, previews) stay null, and nothing here talks to the server. The PvP
/// section is kept for the arena rank that an inspection shows.
/// </summary>
public class RemoteProfile : IProfile
{
	#region Fields
	private RalveRen _app;
	private string _id;
	private bool _isLoaded;
	private ProfileData _profileData;
	private InventoryManager _inventoryManager;
	private CharacterManager _characterManager;
	private SuperteamManager _superteamManager;
	private PvPMatchManager _pvpMatchManager;
	#endregion

	public RemoteProfile()
	{
	}

	#region Properties
	public ProfileData ProfileData { get { return _profileData; } }

	public ProfileDataController ProfileDataController { get { return null; } }

	public InventoryManager InventoryManager { get { return _inventoryManager; } }

	public OutpostManager OutpostManager { get { return null; } }

	public CharacterManager CharacterManager { get { return _characterManager; } }

	public PvPNodeManager PvPNodeManager { get { return null; } }

	public SuperteamManager SuperteamManager { get { return _superteamManager; } }

	public MessageManager MessageManager { get { return null; } }

	public MissionManager MissionManager { get { return null; } }

	public HarvestManager HarvestManager { get { return null; } }

	public MapStateManager MapStateManager { get { return null; } }

	public LeaderboardManagerV2 LeaderboardManager { get { return null; } }

	public DailyDripManager DailyDripManager { get { return null; } }

	public PvPMatchManager PvPMatchManager { get { return _pvpMatchManager; } }

	public BattleLogManager BattleLogManager { get { return null; } }

	public BattlePreviewManager BattlePreviewManager { get { return null; } }

	public bool IsLoaded { get { return _isLoaded; } }
	#endregion

	#region Lifecycle
	/// <summary>
	/// The managers get no owning Profile: they are only loaded, never asked to send anything.
	/// </summary>
	public void Setup(RalveRen app)
	{
		_app = app;
		_profileData = new ProfileData(app, null);
		_inventoryManager = new InventoryManager(app, null);
		_characterManager = new CharacterManager(app);
		_superteamManager = new SuperteamManager(app, null);
		_pvpMatchManager = new PvPMatchManager();
		_pvpMatchManager.Setup(app);
		_isLoaded = false;
	}

	public void Teardown()
	{
		_profileData.Teardown();
		_profileData = null;
		_inventoryManager.Teardown();
		_inventoryManager = null;
		_characterManager.Teardown();
		_characterManager = null;
		_superteamManager.Teardown();
		_superteamManager = null;
		_pvpMatchManager.Teardown();
		_pvpMatchManager = null;
		_isLoaded = false;
		_id = null;
		_app = null;
	}
	#endregion

	#region Load
	/// <summary>
	/// A profile section as the server sends it: "id", "ProfileData", "CharacterData",
	/// "SuperteamData", "InventoryData", "PvPMatchData". Missing sections leave their part as it was
	/// (an inspected player with no PvP section is at rank 0).
	/// </summary>
	public void Load(Json.Value json)
	{
		if (json.IsNull)
		{
			return;
		}
		if (!json["id"].IsNull)
		{
			_id = json["id"].AsString;
		}
		_profileData.Load(json["ProfileData"], null);
		_inventoryManager.Load(json["InventoryData"]);
		_characterManager.Load(json["CharacterData"]);
		_superteamManager.Load(json["SuperteamData"]);
		_pvpMatchManager.Load(json["PvPMatchData"]);
		_isLoaded = true;
	}

	/// <summary>
	/// The InspectProfile result for the player otherUserId.
	/// </summary>
	public void Load(Json.Value result, string otherUserId)
	{
		_id = otherUserId;
		Load(result);
		_id = otherUserId;
	}

	/// <summary>
	/// The opponent of a PvP match or battle log entry: their name and level, and the heroes and
	/// team that defend in the entry's battle. A null entry loads nothing.
	/// </summary>
	public void Load(IPvpMatchEntry entry, string userId)
	{
		if (entry == null)
		{
			return;
		}
		_id = userId;

		Json.Builder profile = new Json.Builder();
		profile["Name"] = entry.GetOpponentName();
		profile["Level"] = entry.GetOpponentLevel();
		_profileData.Load(profile, null);

		BattleInstance battle = entry.GetBattleInstance();
		List<CharacterInstance> defenders = battle != null ? battle.DefenderCharacterData : null;

		Json.Value owned = Json.Factory.CreateArray(null);
		Json.Value slots = Json.Factory.CreateArray(null);
		if (defenders != null)
		{
			for (int i = 0; i < defenders.Count; i++)
			{
				owned[i] = defenders[i].Save();

				Json.Builder slot = new Json.Builder();
				slot["characterId"] = defenders[i].ID;
				slot["teamPosition"] = i;
				slots[i] = slot;
			}
		}

		Json.Value characters = Json.Factory.CreateObject(null);
		characters["OwnedCharacters"] = owned;
		_characterManager.Load(characters);

		// The battle's own defending team when it has one, otherwise the defenders in battle order.
		Json.Value teams = Json.Factory.CreateArray(null);
		teams[0] = (battle != null && battle.DefenderSuperteamData != null) ? battle.DefenderSuperteamData.Save() : slots;
		Json.Value superteams = Json.Factory.CreateObject(null);
		superteams["Teams"] = teams;
		_superteamManager.Load(superteams);

		_isLoaded = true;
	}
	#endregion

	/// <summary>
	/// Another player's currencies are not known, so nothing is affordable from their profile.
	/// </summary>
	public bool CanAfford(List<Currency> costs)
	{
		return costs == null || costs.Count == 0;
	}

	public string GetID()
	{
		return _id;
	}
}
