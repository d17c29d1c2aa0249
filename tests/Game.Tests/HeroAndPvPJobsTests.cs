using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>
/// From the hub: the PvP arena, the hero library and profile, powering up,
/// ranking up heroes, finding items and superteams. The hero tests start at the hub screen's
/// handlers and go through each screen's own class (Player commands), then check the screen and
/// the server's state.
/// </summary>
[Collection("Game")]
public class HeroAndPvPJobsTests
{
	private readonly GameSession _game;

	public HeroAndPvPJobsTests(GameSession game)
	{
		_game = game;
	}

	private JsonObject User
	{
		get { return _game.Server.Accounts.Find(_game.App.GetAlvitiaNet().TransactionEngine.Identity.AccountId).User; }
	}

	private JsonObject ServerHero(string protoId)
	{
		return ((JsonArray)User["CharacterData"]["OwnedCharacters"]).OfType<JsonObject>().FirstOrDefault(c => (string)c["ProtoID"] == protoId);
	}

	/// <summary>True once the screen is shown and its transition is over (the UI takes commands again).</summary>
	private bool ScreenShown(string uiKey)
	{
		return _game.Run("screen").Contains(uiKey) && !_game.App.GetUIManager().QueueIsBusy;
	}

	/// <summary>Waits until a screen change started by another test is over, as a player would.</summary>
	private void WaitForUI()
	{
		_game.RunUntil(() => !_game.App.GetUIManager().QueueIsBusy, 20f);
	}

	/// <summary>
	/// From the laid-out map terminal room, the arena shows the league rewards, the top
	/// players and the matches the server lists; a match goes through the versus screen to the
	/// battle and its reward screen, and back in the arena the new rank shows; a rival's attack is in
	/// the log, and its revenge is fought from there.
	/// </summary>
	[Fact]
	public void PvPArenaRunsThroughItsScreens()
	{
		BattleJobsTests.ToHubScreen(_game);
		BattleJobsTests.EnsureHubRooms(_game);
		UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> arena = ArenaArt();
		// A returning player (past the tutorial's first battle: no first-battle prompts) with stamina for the refreshes and fights.
		Assert.True(_game.App.GetProfile().ProfileData.HasSeen(FTUESeenFlags.FirstBattleCompleted));
		User["ProfileData"]["Currencies"]["Stamina"] = 30L;
		RivalAttacks("Rival");

		string rewards = Play("tap MapTerminalRoom", "wait 2", "call watchtower.ui_16_9(Clone) OnPvPTop100Click", "wait 3", "screen");
		Assert.Equal(3, rewards.Split("rewardTemplate(Clone)").Length - 1);
		Assert.Contains("leagueName  label=\"Gold League\"", rewards);
		Assert.Contains("playerName  label=\"Rival\"", Play("call watchtower.pvp_16_9(Clone) SelectTab Top", "wait 3", "screen"));
		string versus = Play("call watchtower.pvp_16_9(Clone) SelectTab Matches", "wait 3", "call matchesTemplate(Clone) PlayBattle", "wait 3", "screen");
		Assert.Contains("PlayerName  label=\"" + (string)User["PvPMatchData"]["matches"][0]["battleInstance"]["DefenderUserName"] + "\"", versus);
		// The matches tab drew its streak reward; the profile's reward keeps its amount.
		Assert.True(_game.App.GetProfile().PvPMatchManager.CompletionRewards[0].Amount > 0);
		string result = Fight();
		bool won = (bool)User["PvPMatchData"]["matches"][0]["cleared"];
		Assert.Contains("titleLabel  label=\"" + (won ? "Victory!" : "Defeat") + "\"", result);
		// The arena's first list marked the first-time flag (its tutorial step on the inspect trigger): its next open keeps the list.
		Assert.True(_game.App.GetProfile().ProfileData.HasSeen(PvPMatchManager.PvpFlagFirstTime));
		string matches = User["PvPMatchData"]["matches"].ToJsonString();
		string top = Play("call rewards.ui.pvp_16_9(Clone) OnBack", "wait 10", "call watchtower.pvp_16_9(Clone) SelectTab Top", "wait 3", "screen");
		Assert.Equal(matches, User["PvPMatchData"]["matches"].ToJsonString());
		Assert.Contains("yourRankNumber  label=\"" + (long)User["PvPMatchData"]["rank"] + "\"", top);

		Assert.Contains("wonText  label=\"Lost\"", Play("call watchtower.pvp_16_9(Clone) SelectTab Logs", "wait 3", "screen"));
		Play("call logTemplate(Clone) PlayBattle", "wait 3");
		Fight();
		JsonNode revenge = User["BattleLog"][0];
		Assert.True((bool)revenge["revengeAttempted"]);
		string logs = Play("call rewards.ui.pvp_16_9(Clone) OnBack", "wait 10", "screen");
		Assert.Contains("revengeText  label=\"" + ((bool)revenge["revengeWon"] ? "Avenged" : "Revenge failed") + "\"", logs);
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= arena;
		// The arena's back closes it and wakes the hub's screen under it.
		Assert.Contains("watchtower.ui_16_9(Clone)  [WatchtowerUIController]", Play("call watchtower.pvp_16_9(Clone) OnBack", "wait 3", "screen"));
	}

	/// <summary>
	/// The art the arena's screens index: the list rows' classes, the reward screen's versus section,
	/// the versus screen's info tabs, the battle's prefabs and the arena scene's layout.
	/// </summary>
	private static UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> ArenaArt()
	{
		UnityEngine.Transform hub = GameSession.Art<PvpHub>(PvpHub.UIKey).transform;
		hub.Find("matchesTemplate").GetComponent<PvpMatchesElementHub>();
		hub.Find("logTemplate").GetComponent<PvpLogsElementHub>();
		hub.Find("topTemplate").GetComponent<PvpTopElementHub>();
		hub.Find("rewardTemplate").GetComponent<PvpRewardsElementHub>();
		PVPRewardScreenHub rewards = GameSession.Art<PVPRewardScreenHub>(PVPRewardScreenHub.UIKey);
		rewards.Player = rewards.Player ?? VsInfo(rewards.transform, "Player");
		rewards.Enemy = rewards.Enemy ?? VsInfo(rewards.transform, "Enemy");
		BattleJobsTests.VersusPrefab();
		BattleJobsTests.BattlePrefabs();
		UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> arena = (scene, mode) =>
		{
			if (scene.name.StartsWith("arena")) BattleJobsTests.BattleSceneLayout();
		};
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += arena;
		return arena;
	}

	/// <summary>A side of the reward screen's versus section, as its art holds it.</summary>
	private static PVPRewardScreenHub.VsCharacterInfo VsInfo(UnityEngine.Transform screen, string side)
	{
		T Widget<T>(string name) where T : UIWidget { return Child(screen.gameObject, side + name).AddComponent<T>(); }
		return new PVPRewardScreenHub.VsCharacterInfo { CharacterPortrait = Widget<UIWidget>("Portrait"), CharacterName = Widget<UILabel>("Name"), CharacterLevel = Widget<UILabel>("Level"), CharacterVpCount = Widget<UILabel>("Vp") };
	}

	/// <summary>Another player's client, through the server: a new player of the player's points attacks the player and wins.</summary>
	private void RivalAttacks(string name)
	{
		long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		var rival = _game.Server.Accounts.Find((string)_game.Server.Accounts.Auth(new JsonObject { ["UUID"] = "uuid-" + name }, now)["account_id"]);
		System.Action<string, JsonObject> send = (action, body) =>
		{
			body["controller"] = action.Split('/')[0];
			body["action"] = action.Split('/')[1];
			_game.Server.Transactions.Handle(body, rival.Id, rival.Token, rival.Uuid, now);
		};
		send("UserController/UserInit", new JsonObject { ["profileName"] = name });
		rival.User["ProfileData"]["Currencies"]["VictoryPoints"] = Currency("VictoryPoints");
		send("PvPMatchController/GetNewMatchList", new JsonObject());
		string attack = (string)((JsonArray)rival.User["PvPMatchData"]["matches"]).First(m => (string)m["battleInstance"]["DefenderUserID"] == _game.App.GetProfile().GetID())["battleInstance"]["ID"];
		send("PvPMatchController/StartBattle", new JsonObject { ["battleInstanceId"] = attack, ["superteamIndex"] = 0 });
		send("BattleController/FinishBattle", new JsonObject { ["battleInstanceID"] = attack, ["battleResults"] = new JsonObject { ["conquered"] = true } });
	}

	/// <summary>Fights the battle the versus screen starts, on the battle controls' Auto, to the reward screen.</summary>
	private string Fight()
	{
		Play("call versus_16_9(Clone) OnFightClicked");
		// PvP battles start without auto: the battle controls' Auto plays the player's side.
		Assert.True(_game.RunUntil(() => _game.Find("battle.controls_16_9(Clone)") != null, 30f), _game.Run("screen"));
		Play("call battle.controls_16_9(Clone) OnAuto");
		Assert.True(_game.RunUntil(() => _game.Find("rewards.ui.pvp_16_9(Clone)") != null, 120f), _game.Run("screen"));
		return Play("wait 2", "screen");
	}

	/// <summary>The Heroes button lists the heroes; a hero's profile shows its stats and bio.</summary>
	[Fact]
	public void HeroLibraryOpensAndProfileIsInspected()
	{
		AtHub();
		// The player's own team is shown first, so the superteam room is entered again below.
		HeroRooms();
		Play("call watchtower.ui_16_9(Clone) OnSuperteamClick", "wait 3", "call antfarm.superteam_16_9(Clone) OnBackClicked", "wait 3");
		AtHub();

		string library = Play("call watchtower.ui_16_9(Clone) OnHeroesClick", "wait 2", "screen");
		Assert.Contains("[HeroLibraryHub]", library);
		Assert.Contains("label=\"Lv. 1\"", library);
		Assert.Contains("label=\"0/20\"", library);

		string profile = Play("call " + Tile("hero_striker") + " OnIconClicked", "wait 2", "call hero.profileV2_16_9(Clone) OnPowerScroreClicked", "wait 2", "screen");
		Assert.Contains("[UIHeroProfileHub]", profile);
		Assert.Contains("[HeroStatsVH]", profile);
		Assert.Contains("heroNameLabel  label=\"Striker\"", profile);
		Assert.Contains("label=\"Power ", profile.Substring(profile.IndexOf("hero.profileV2.stats")));

		string bio = Play("call hero.profileV2.stats_16_9(Clone) OnClose", "wait 2", "call hero.profileV2_16_9(Clone) OnBioClicked", "wait 2", "screen");
		Assert.Contains("[HeroProfileBioHub]", bio);

		// Another player's profile: the alliance join list's leader, inspected, shows that account's teams read-only, in
		// the superteam room entered again after the heroes' profiles.
		AtHub();
		HeroRooms();
		string inspected = Play("call watchtower.ui_16_9(Clone) OnAllianceClick", "wait 3", "call elementGrid/AllianceJoinEntryUI InspectPlayer", "wait 3", "screen");
		string name = inspected.Split("PlayerName  label=\"")[1].Split('"')[0];
		JsonObject other = _game.Server.Accounts.All.First(a => a.User != null && (string)a.User["ProfileData"]["Name"] == name).User;
		Assert.NotSame(User, other);
		string leader = (string)other["SuperteamData"]["Teams"][0][0]["characterId"];
		Assert.Contains("heroNames[0]\n      heroNameLabel  label=\"" + char.ToUpper(leader[5]) + leader.Substring(6) + "\"", inspected);
		Play("call antfarm.superteam_16_9(Clone) OnBackClicked", "wait 3", "call watchtower.notInAlliance_16_9(Clone) OnBack", "wait 2");
	}

	/// <summary>
	/// On a hero's profile, XP items level the hero and a gear piece is crafted; the server
	/// keeps both and takes the items, the hero points and the gear's material.
	/// </summary>
	[Fact]
	public void HeroIsPoweredUpWithXPItemsGearAndSkills()
	{
		AtHub();
		long heroPoints = Currency("HeroPoints");

		Play("call watchtower.ui_16_9(Clone) OnHeroesClick", "wait 2");
		Play("call " + Tile("hero_striker") + " OnIconClicked", "wait 2",
			"call levelUpWidget OnButtonPress", "wait 1", "tap \"levelUpPanel/xpItemTable/Item: proto_xpitem_small\"", "wait 1", "call levelUpWidget OnButtonPress", "wait 2");
		Assert.True((long)ServerHero("proto_hero_striker")["XP"] > 0 || (long)ServerHero("proto_hero_striker")["Level"] > 1, ServerHero("proto_hero_striker").ToJsonString() + User["InventoryData"].ToJsonString());
		Assert.True((long)User["InventoryData"]["XPItems"]["proto_xpitem_small"] == 0, User["InventoryData"].ToJsonString());
		Assert.True(Currency("HeroPoints") < heroPoints);

		// The item the player has used up is no longer offered.
		string panel = Play("call hero.profileV2.levelup.stats_16_9(Clone) OnBack", "wait 1", "call levelUpWidget OnButtonPress", "wait 1", "screen");
		panel = panel.Substring(panel.IndexOf("xpItemTable"), panel.IndexOf("shoppingCart") - panel.IndexOf("xpItemTable"));
		Assert.Contains("sprite=icon_xpitem_medium", panel);
		Assert.DoesNotContain("icon_xpitem_small", panel);

		Play("call levelUpPanel OnCloseButton", "wait 1", "tap Gears[0]/ItemGear_95", "wait 1", "tap CraftButton", "wait 2", "call hero.profileV2_16_9(Clone) OnBackClicked", "wait 2");
		Assert.Equal(1L, (long)ServerHero("proto_hero_striker")["Gear"]["proto_gear_armor"]);
		Assert.Contains("{\"ID\":\"proto_material_alloy\",\"RK\":0,\"NUM\":2}", User["InventoryData"]["GearMaterials"].ToJsonString());

		string skills = Play("call " + Tile("hero_vanguard") + " OnIconClicked", "wait 2", "call abilitiesHub OnClick", "wait 2",
			"call SkillElementTemplate(Clone) OnLevelUpClicked", "wait 1", "tap UpgradeButton/button", "wait 2", "screen");
		Assert.Contains("ExtraSectionDesc  label=\"Shield Strike hits harder still.\"", skills);
		Assert.Contains("\"MoveId\":\"vanguard_strike\",\"CommonLevel\":1", ServerHero("proto_hero_vanguard")["MoveUpgrades"].ToJsonString());
		Assert.Contains("{\"ID\":\"proto_material_circuit\",\"RK\":0,\"NUM\":3}", User["InventoryData"]["GearMaterials"].ToJsonString());
	}

	/// <summary>
	/// A hero with enough shards ranks up from its profile; a locked hero one shard short
	/// stays locked and its tile says so; once the server holds its last shard, it unlocks from its tile.
	/// </summary>
	[Fact]
	public void HeroIsRankedUpAndALockedHeroUnlocks()
	{
		AtHub();

		string library = Play("call watchtower.ui_16_9(Clone) OnHeroesClick", "wait 2", "screen");
		Assert.Contains("shardQuantity  label=\"9/10\"", library.Substring(library.IndexOf("004_pickerPrefab")));
		Assert.False(_game.Find("004_pickerPrefab").GetComponent<HeroPickerItemController>().IsReadyToUnlock());

		// The last shard reaches the server; the rank-up's answer brings it to the client.
		User["InventoryData"]["Shards"]["proto_shard_warden"] = 10;
		long heroPoints = Currency("HeroPoints");
		Play("call " + Tile("hero_vanguard") + " OnIconClicked", "wait 2", "call rankUpHub OnRankUpClicked", "wait 3");
		Assert.Equal(2L, (long)ServerHero("proto_hero_vanguard")["Rank"]);
		Assert.Equal(0L, (long)User["InventoryData"]["Shards"]["proto_shard_vanguard"]);
		Assert.Null(ServerHero("proto_hero_warden"));
		string stats = _game.Run("screen").Split("[HeroRankUpStatsHUB]")[1];
		Assert.Contains("itemName  label=\"Strength\"", stats);
		Assert.Contains("heroName  label=\"Vanguard\"", stats);
		// The rank-up panel shows the player's hero points against the rank's cost, and the rank-up spends them.
		Assert.Equal(heroPoints - 200, Currency("HeroPoints"));

		Play("call hero.profileV2.rankup.stats_16_9(Clone) OnBack", "wait 1", "call hero.profileV2_16_9(Clone) OnBackClicked", "wait 2",
			"call 004_pickerPrefab OnTapToUnlockClicked", "wait 2", "call 004_pickerPrefab GoToHeroProfile", "wait 2");
		Assert.Equal(1L, (long)ServerHero("proto_hero_warden")["Rank"]);
		Assert.Equal(0L, (long)User["InventoryData"]["Shards"]["proto_shard_warden"]);
		// The unlocked hero has no reveal cutscene, so the unlock's end gives the library its clicks back: another tile opens its profile.
		Assert.DoesNotContain("[UIHeroProfileHub]", Play("call hero.profileV2_16_9(Clone) OnBackClicked", "wait 2", "screen"));
		Assert.Contains("[UIHeroProfileHub]", Play("call " + Tile("hero_vanguard") + " OnIconClicked", "wait 2", "screen"));
		Play("call hero.profileV2_16_9(Clone) OnBackClicked", "wait 2");
		// The rank-up armed the rate-me popup (GlobalConfig showRateMeBools), which the hub shows once the player is past the tutorial's later parts (AfterTutorialJobsTests).
		Play("call antfarm.yearbook_16_9(Clone) OnBack", "wait 2");
		BattleJobsTests.CloseHubPopups(_game);
		Play("call watchtower.ui_16_9(Clone) OnHeroesClick", "wait 2");
		Assert.NotEqual(string.Empty, _game.Find(Tile("proto_hero_warden")).GetComponent<HeroPickerItemController>().levelLabel.text);
	}

	/// <summary>A hero's "find shards" lists the battle that drops them, and goes to that battle's map.</summary>
	[Fact]
	public void FindShowsWhereToGetAShardAndGoesToItsMap()
	{
		AtHub();
		HeroRooms();
		BattleJobsTests.EnsureHubRooms(_game);
		BattleJobsTests.MapFramePrefab();
		Play("call watchtower.ui_16_9(Clone) OnHeroesClick", "wait 2");
		string find = Play("call " + Tile("hero_vanguard") + " OnIconClicked", "wait 2", "call rankUpHub OnFindShards", "wait 2", "screen");
		Assert.Contains("[FindFrameHub]", find);
		Assert.Contains("title  label=\"First Contact\"", find);
		// The shard header, hidden by a material's setup, shows again for a shard.
		FindFrameHub frame = _game.Find("find.ui_16_9(Clone)").GetComponent<FindFrameHub>();
		Assert.False(frame.shardHub.Setup(_game.App, new FindFrameHubParam { findType = "Material" }));
		Assert.True(frame.shardHub.Setup(_game.App, frame.Param) && frame.shardHub.gameObject.activeSelf);
		string map = Play("call FindElementFragment(Clone) OnClick", "wait 3", "screen");
		Assert.Contains("[MapPveFrameUIController]", map);
		Assert.Contains("[MapPanelPvEV2UIController]", map);
		Assert.Equal("node_1", ((MapWatchtowerRoom)((WatchtowerState)_game.App.GetGameStateManager().GetCurrentState()).GetRoom(MapWatchtowerRoom.RoomName)).mapManager.SelectedNode.NodeId);
		BattleJobsTests.ToHubScreen(_game);
	}

	/// <summary>
	/// On the superteam screen (in its hub room) the player picks the second team and taps a
	/// hero into it; leaving the screen (from the first team again, which battles use) saves the teams,
	/// and the server keeps the new one.
	/// </summary>
	[Fact]
	public void SuperteamIsPickedAndSaved()
	{
		AtHub();
		HeroRooms();
		string team = Play("call watchtower.ui_16_9(Clone) OnSuperteamClick", "wait 3", "call antfarm.superteam_16_9(Clone) OnTeamClicked 1", "wait 1",
			"tap HeroPickerFragment_95", "wait 1", "screen", "call antfarm.superteam_16_9(Clone) OnTeamClicked 0", "call antfarm.superteam_16_9(Clone) OnBackClicked", "wait 3");
		string picked = (string)User["SuperteamData"]["Teams"][1][0]["characterId"];
		Assert.Equal(1, ((JsonArray)User["SuperteamData"]["Teams"][1]).Count);
		Assert.Contains("heroNames[0]\n      heroNameLabel  label=\"" + char.ToUpper(picked[5]) + picked.Substring(6) + "\"", team);
		Assert.Equal(3, ((JsonArray)User["SuperteamData"]["Teams"][0]).Count);
	}

	/// <summary>
	/// The hub scene's superteam and heroes rooms, blank placeholders laid out as the scene holds them
	/// (a line-up of four spawn nodes, the heroes room's hero node, the scene's hero spawner), found by
	/// the hub on its next entry; and the superteam screen's art: the four places of a team.
	/// </summary>
	private void HeroRooms()
	{
		SuperteamUI2Controller art = GameSession.Art<SuperteamUI2Controller>(SuperteamUI2Controller.UIKey);
		art.heroNames = art.heroNames.Take(SuperteamManager.CharactersPerSuperteam).ToArray();
		if (_heroRooms)
		{
			return;
		}
		_heroRooms = true;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
		{
			if (!string.IsNullOrEmpty(scene.name) && !scene.name.Contains("Watchtower"))
			{
				return;
			}
			CharacterSpawner spawner = new UnityEngine.GameObject("CharacterSpawner").AddComponent<CharacterSpawner>();
			spawner.LoadingPrefab = spawner.EmptySlotPrefab = new UnityEngine.GameObject("Slot");
			HeroesWatchtowerRoom heroes = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<UnityEngine.GameObject>("Watchtower/HeroesRoom")).GetComponent<HeroesWatchtowerRoom>();
			heroes.roomName = HeroesWatchtowerRoom.RoomName;
			heroes.ambientCharacterSpawnNodes = new[] { new SpawnNodePairing { Node = new UnityEngine.GameObject("HeroNode").AddComponent<AmbientSpawnNode>() } };
			heroes.toggleableVFX = new UnityEngine.GameObject[0];
			SuperteamWatchtowerRoom room = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<UnityEngine.GameObject>("Watchtower/SuperteamsRoom")).GetComponent<SuperteamWatchtowerRoom>();
			room.roomName = SuperteamWatchtowerRoom.RoomName;
			room.ambientCharacterSpawnNodes = new SpawnNodePairing[0];
			room.toggleableVFX = new UnityEngine.GameObject[0];
			SuperteamLayoutPositions layout = room.superteamLayout.layouts[0];
			room.superteamLayout.layouts = new[] { layout };
			for (int i = 0; i < layout.NumPositions; i++)
			{
				layout.GetPosition(i).position = new UnityEngine.GameObject("Node" + i).AddComponent<AmbientSpawnNode>();
			}
		};
		BattleJobsTests.ReenterHub(_game);
	}

	private static bool _heroRooms;

	/// <summary>Runs Player command lines and returns what they printed; none may print an EXCEPTION line.</summary>
	private string Play(params string[] lines)
	{
		string output = string.Concat(lines.Select(line => _game.Run(line)));
		Assert.DoesNotContain("EXCEPTION", output);
		return output;
	}

	/// <summary>Back at the hub screen with no screen change under way, as a player starts from it.</summary>
	private void AtHub()
	{
		Assert.True(_game.InHub());
		WaitForUI();
		// Back out of the screens an earlier test left open, with their own back handlers.
		string[] screens = { "hero.profileV2.levelUpApply", "hero.profileV2.gear", "hero.profileV2.stats", "hero.profileV2.bio", "hero.profileV2.skilltree",
			"find.ui", "hero.profileV2", "antfarm.yearbook", "antfarm.superteam", "watchtower.notInAlliance", "room.ui" };
		string open;
		for (int back = 0; back < 8 && _game.Find(WatchtowerUIController.UIKey + "_16_9(Clone)") == null
			&& (open = screens.FirstOrDefault(key => _game.Find(key + "_16_9(Clone)") != null)) != null; back++)
		{
			_game.Run("call " + open + "_16_9(Clone) OnBack");
			_game.Run("wait 2");
		}
		_game.Run("wait 1");
		BattleJobsTests.CloseHubPopups(_game);
		Assert.True(_game.RunUntil(() => _game.Find(WatchtowerUIController.UIKey + "_16_9(Clone)") != null, 20f), string.Join("\n", _game.Run("screen").Split('\n').Where(l => l.StartsWith("  ") && !l.StartsWith("   "))));
	}

	/// <summary>The library's tile of the player's hero (tiles are named by their place, strongest first).</summary>
	private static string Tile(string heroId)
	{
		return UnityEngine.Object.FindObjectOfType<HeroLibraryHub>().GetComponentsInChildren<HeroPickerItemController>().First(t => t.characterID == heroId).name;
	}

	private long Currency(string type)
	{
		return (long)User["ProfileData"]["Currencies"][type];
	}

	/// <summary>The child of the given name, made if the art has none.</summary>
	private static UnityEngine.GameObject Child(UnityEngine.GameObject parent, string name)
	{
		UnityEngine.Transform child = parent.transform.Find(name);
		if (child == null)
		{
			child = new UnityEngine.GameObject(name).transform;
			child.SetParent(parent.transform);
		}
		return child.gameObject;
	}
}
