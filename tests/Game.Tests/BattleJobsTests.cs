using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// Campaign and event battles, the combat rules engine, its
/// presentation, results and rewards, survival mode and the headless simulation, through the booted
/// game.
/// </summary>
[Collection("Game")]
public class BattleJobsTests
{
	private readonly GameSession _game;
	private readonly ITestOutputHelper _out;

	public BattleJobsTests(GameSession game, ITestOutputHelper output)
	{
		_game = game;
		_out = output;
	}

	private static bool _hubRoomsInScenes;

	/// <summary>
	/// The hub scene's camera and map room, as the scene holds them (scene files are not in the tree):
	/// the camera's zoom and offset moves and the room the map screens show in (MapRoom, a blank
	/// placeholder). Every loaded hub scene gets them; the hub finds its rooms when it is entered, so
	/// the first time it is left and entered again through a scene load (with the loading screen's art).
	/// </summary>
	internal static void EnsureHubRooms(GameSession game)
	{
		if (!_hubRoomsInScenes)
		{
			_hubRoomsInScenes = true;
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
			{
				if (!string.IsNullOrEmpty(scene.name) && !scene.name.Contains("Watchtower"))
				{
					return;
				}
				GameObject camera = new GameObject("WatchtowerCamera");
				camera.AddComponent<Camera>();
				camera.AddComponent<CombatCameraZoomStrategy>();
				camera.AddComponent<CombatCameraOffsetStrategy>();
				camera.AddComponent<CombatCamera>();
				MapWatchtowerRoom mapRoom = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Watchtower/MapRoom")).GetComponent<MapWatchtowerRoom>();
				mapRoom.roomName = MapWatchtowerRoom.RoomName;
				mapRoom.ambientCharacterSpawnNodes = new SpawnNodePairing[0];
				mapRoom.toggleableVFX = new GameObject[0];
				MapTerminalWatchtowerRoom terminal = new GameObject(MapTerminalWatchtowerRoom.RoomName).AddComponent<MapTerminalWatchtowerRoom>();
				terminal.roomName = MapTerminalWatchtowerRoom.RoomName;
				terminal.ambientCharacterSpawnNodes = new SpawnNodePairing[0];
				terminal.toggleableVFX = new GameObject[0];
			};
			ReenterHub(game);
		}
		game.RunUntil(() => ((WatchtowerState)game.App.GetGameStateManager().GetCurrentState()).GetRoom(MapWatchtowerRoom.RoomName) != null, 10f);
	}

	/// <summary>
	/// Leaves the hub and enters it again through a scene load: it finds its rooms again, none entered
	/// (the unhandled-error popup its entry queues is closed, as after the boot).
	/// </summary>
	internal static void ReenterHub(GameSession game)
	{
		game.App.SwitchToState(EmptyState.StateKey);
		game.Run("wait 1");
		BattlePrefabs();
		game.App.GetGameStateManager().SwitchToState(WatchtowerState.StateKey, null, true);
		game.RunUntil(() => game.InHub() && game.Find("watchtower.ui_16_9(Clone)")?.activeInHierarchy == true && !game.App.GetUIManager().QueueIsBusy, 60f);
		game.Run("wait 1");
		CloseHubPopups(game);
	}

	/// <summary>
	/// Closes the popups the hub has queued, with their own handlers, as a player would: its
	/// unhandled-error popup and, once the player is past the tutorials, the special offers; each
	/// close gives the next one a second to come. Just after the hub shows, wait a second first.
	/// </summary>
	internal static void CloseHubPopups(GameSession game)
	{
		string offers = SpecialOfferUIController.UIKey + "_16_9(Clone)";
		for (int i = 0; i < 4; i++)
		{
			if (game.Find("genericerror_16_9(Clone)") != null)
			{
				game.Run("call genericerror_16_9(Clone) OnBack");
			}
			else if (game.Find(offers) != null)
			{
				game.Run("call " + offers + " OnBackClicked");
			}
			else
			{
				return;
			}
			game.Run("wait 1");
		}
	}

	/// <summary>
	/// The art the presented battle shows, as its prefabs hold it (prefabs are blank in the
	/// stand-in): the loading screen with its spinner, the arena's title banner, the HUD pieces over
	/// each fighter and the performer that carries a fighter's model.
	/// </summary>
	internal static void BattlePrefabs()
	{
		string aspect = AspectRatio.GetAspectRatio().ToString().Replace("r", string.Empty);
		LoadingScreenHub loading = Resources.Load<GameObject>("Prefabs/UI/Prefabs/UI/loading" + aspect).GetComponent<LoadingScreenHub>();
		loading.Spinner.Colors = new[] { Color.white };
		loading.Spinner.dotTemplate.GetComponent<SpinnerDot>();
		Texture2D[] faces = { new Texture2D(1, 1) };
		loading.logoSpinnerPrefab.GetComponent<BusyIndicatorController>().TextureList = faces;
		// The victory screen's show animation, which it asks for by its interface (IUIStates), so
		// blank art cannot grow it; and the battle buttons' busy spinners with their faces.
		VictoryScreenHub victory = GameSession.Art<VictoryScreenHub>("rewards.ui.victory");
		victory.GetComponent<RewardsAnimationController>();
		foreach (Component screen in new Component[] { GameSession.Art<MapPanelPvEV2UIController>("mappanelpve"), victory, GameSession.Art<DefeatScreenHub>("rewards.ui.defeat") })
		{
			foreach (BattleButton button in screen.GetComponentsInChildren<BattleButton>(true))
			{
				button.Loading.TextureList = faces;
			}
		}
		Resources.Load<GameObject>("Prefabs/UI/Prefabs/UI/combat.arenaIntro" + aspect).GetComponent<ArenaIntroUIController>();
		Resources.Load<GameObject>(Files.healthBar).GetComponent<CharacterHealthBar>();
		Resources.Load<GameObject>(Files.speedBar).GetComponent<CharacterSpeedbar>();
		Resources.Load<GameObject>(Files.shieldbar).GetComponent<CharacterShieldBar>();
		Resources.Load<GameObject>(Files.statusEffect).GetComponent<CharacterStatusEffect>();
		Resources.Load<GameObject>(Files.affinityMatchDoinker).GetComponent<CombatAffinityIndicatorController>();
		Resources.Load<GameObject>(Files.combatText).GetComponent<CharacterCombatTextHub>();
		GameObject performer = Resources.Load<GameObject>(Files.baseTacticalPerformerPrefab);
		// Laid out by AddComponent: the performer holds these and no more (the battle adds its
		// player view itself).
		if (performer.GetComponents<TacticalPerformer>().Length == 0)
		{
			performer.AddComponent<TacticalPerformer>();
			performer.AddComponent<CharacterAnimationController>();
			performer.AddComponent<BlobShadow>();
			performer.AddComponent<SphereShadow>();
			performer.AddComponent<ShadowSlot>();
		}
	}

	/// <summary>
	/// The campaign map frame's art (its prefab is blank in the stand-in): the frame the panel slides
	/// and the chapter icon with its selector and lock.
	/// </summary>
	internal static void MapFramePrefab()
	{
		MapPveFrameUIController frame = GameSession.Art<MapPveFrameUIController>("map.frame.pve");
		GameObject prefab = frame.gameObject;
		if (frame.mapFrame == null)
		{
			frame.mapFrame = frame.mapPanelPosition;
			Transform icon = prefab.transform.Find("ChapterIcon");
			new GameObject("Selector").AddComponent<UISprite>().transform.SetParent(icon);
			new GameObject("Lock").AddComponent<UISprite>().transform.SetParent(icon);
		}
	}

	/// <summary>
	/// The versus screen's info tabs (its prefab is blank in the stand-in): one toggle per info panel
	/// type, as the screen looks them up by type.
	/// </summary>
	internal static void VersusPrefab()
	{
		VersusUIHub versus = GameSession.Art<VersusUIHub>("versus");
		for (int i = 0; i < versus.toggleButtons.Length; i++)
		{
			versus.toggleButtons[i].GetComponent<VersusInfoPanel>().panelType = (VersusInfoPanel.InfoPanelType)(i % 4);
		}
	}

	/// <summary>
	/// Taps the hub's campaign room, laid out as the scene holds it: a blank placeholder with the
	/// empty lists of ambient spawn nodes and effects the scene would serialize.
	/// </summary>
	internal static string TapCampaignRoom(GameSession game)
	{
		MapFramePrefab();
		VersusPrefab();
		BattlePrefabs();
		CampaignWatchtowerRoom room = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Watchtower/CampaignRoom")).GetComponent<CampaignWatchtowerRoom>();
		room.roomName = MapWatchtowerRoom.RoomName;
		room.ambientCharacterSpawnNodes = new SpawnNodePairing[0];
		room.toggleableVFX = new GameObject[0];
		room.Setup(game.App, null);
		string log = game.Run("tap " + room.name) + game.Run("wait 3");
		UnityEngine.Object.Destroy(room.gameObject);
		return log;
	}

	/// <summary>
	/// The battle scene's encounter layout, as an arena scene holds it (scene files are not in the
	/// tree): three places a side, each with its performer spawner.
	/// </summary>
	internal static void BattleSceneLayout()
	{
		GameObject nodes = new GameObject("EncounterNodes");
		GameObject layoutObject = new GameObject("Layout");
		layoutObject.transform.SetParent(nodes.transform, false);
		TacticalEncounterLayout layout = layoutObject.AddComponent<TacticalEncounterLayout>();
		layout.tacticalCameraNodes = new TacticalEncounterLayout.TacticalEncounterCameraNode[0];
		layout.ExclusiveProps = new GameObject[0];
		layout.DisabledProps = new GameObject[0];
		layout.tacticalNodes = new TacticalEncounterLayout.TacticalEncounterNode[6];
		for (int i = 0; i < 6; i++)
		{
			GameObject place = new GameObject("Node" + i);
			place.transform.SetParent(layoutObject.transform, false);
			place.transform.position = new Vector3(i % 3 * 2f, 0f, i < 3 ? -5f : 5f);
			layout.tacticalNodes[i] = new TacticalEncounterLayout.TacticalEncounterNode
			{
				teamIndex = i < 3 ? 0 : 1,
				transform = place.transform,
				spawner = place.AddComponent<TacticalPerformerSpawner>(),
				spawnerUI = place.AddComponent<TacticalPerformerUI>()
			};
		}
		nodes.AddComponent<EncounterNodes>();
	}

	private JsonObject User
	{
		get { return _game.Server.Accounts.Find(_game.App.GetAlvitiaNet().TransactionEngine.Identity.AccountId).User; }
	}

	private long Currency(string type)
	{
		return _game.App.GetProfile().ProfileData.GetCurrencyRaw(type);
	}

	/// <summary>Waits until the screens are done moving, as a player waits before the next tap.</summary>
	private void Idle()
	{
		Assert.True(_game.RunUntil(() => !_game.App.GetUIManager().QueueIsBusy && !_game.App.GetUIManager().IsTransitioning, 20f));
	}

	/// <summary>
	/// Waits until the object named shows, closing on the way the unhandled-error popups that the
	/// blank hub and arena cameras' logged errors queue (popups wait behind them).
	/// </summary>
	private bool Shows(string name, float seconds = 20f)
	{
		return _game.RunUntil(() =>
		{
			if (_game.Find("genericerror_16_9(Clone)") != null)
			{
				_game.Run("call genericerror_16_9(Clone) OnBack");
			}
			return _game.Find(name) != null;
		}, seconds);
	}

	internal static void BackToHub(GameSession game)
	{
		ToHubScreen(game);
		// Back on the hub's screen the last room stays active, exited: the hub is entered afresh.
		if (game.InHub() && ((WatchtowerState)game.App.GetGameStateManager().GetCurrentState()).GetActiveRoom() != null)
		{
			ReenterHub(game);
		}
	}

	/// <summary>
	/// Back to the hub's own screen, as a screen's Home button goes (the game's return to the hub),
	/// from a screen another test left open; after a battle, the hub is entered again.
	/// </summary>
	internal static void ToHubScreen(GameSession game)
	{
		game.RunUntil(() => !game.App.GetUIManager().QueueIsBusy, 20f);
		if (!game.InHub())
		{
			game.App.SwitchToState(WatchtowerState.StateKey);
			game.RunUntil(game.InHub, 30f);
		}
		if (game.Find("watchtower.ui_16_9(Clone)")?.activeInHierarchy != true)
		{
			WatchtowerState.ReturnToWatchtowerUI();
		}
		if (!game.RunUntil(() => game.Find("watchtower.ui_16_9(Clone)")?.activeInHierarchy == true && !game.App.GetUIManager().QueueIsBusy, 5f))
		{
			// A screen the hub's return does not close (the arena's, on the store popup layer) goes with the hub's scene.
			ReenterHub(game);
		}
		game.Run("wait 1");
		CloseHubPopups(game);
	}

	/// <summary>
	/// Tapping the hub's campaign room opens the campaign's map on its next node's
	/// panel; the panel's Fight opens the versus screen with the team, whose Fight costs the battle's
	/// energy on the server (refused there, it can be pressed again); with the headless toggle on,
	/// the AI fights both sides without the arena, its intro or its UI to a won end; the server
	/// grants the battle's rewards and XP and rates it by the attackers who died, and the game
	/// records it on its map back in the hub.
	/// </summary>
	[Fact]
	public void AHeadlessCampaignBattleFromTheHubIsChargedWonAndRewarded()
	{
		BackToHub(_game);
		EnsureHubRooms(_game);
		long matter = Currency("Matter");
		long xp = _game.App.GetProfile().ProfileData.XP + _game.App.GetProfile().ProfileData.Level * 100000L;
		// The last mode the player used is hard, which this campaign's maps do not have: the room
		// goes back to normal mode and its newest open map.
		MapWatchtowerRoom.SetLastUsedCampaignMode(_game.App.GetOptionsManager(), 1);
		string log = TapCampaignRoom(_game);
		Assert.True(_game.RunUntil(() => _game.Find("mappanelpve_16_9(Clone)")?.activeInHierarchy == true && !_game.App.GetUIManager().QueueIsBusy, 20f), log + _game.Run("screen"));
		Assert.NotNull(_game.Find("map.frame.pve_16_9(Clone)"));
		MapNodeItem node = ((MapWatchtowerRoom)((WatchtowerState)_game.App.GetGameStateManager().GetCurrentState()).GetRoom(MapWatchtowerRoom.RoomName)).mapManager.SelectedNode;
		Assert.Equal(MapNodeState.Available, _game.App.GetProfile().MapStateManager.GetNodeState(node.Map, node.NodeId));
		Assert.Equal(0, MapWatchtowerRoom.GetLastUsedCampaignMode(_game.App.GetOptionsManager()));

		_game.Run("call mappanelpve_16_9(Clone) OnBattleClicked");
		Assert.True(_game.RunUntil(() => _game.Find("versus_16_9(Clone)")?.activeInHierarchy == true && !_game.App.GetUIManager().QueueIsBusy, 20f), _game.Run("screen"));
		BattleResultData finished = null;
		var listener = new BattleFinishedListener(r => finished = r);
		_game.App.GetEventManager().AddListener(listener, OutpostManager.BattleFinishedEventName);
		PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 1);
		BattleSceneLayout();
		// The server refuses the first start (it holds no energy): the versus screen's Fight works again.
		JsonObject currencies = (JsonObject)User["ProfileData"]["Currencies"];
		long serverEnergy = (long)currencies["Energy"];
		currencies["Energy"] = 0;
		_game.Run("call versus_16_9(Clone) OnFightClicked");
		Assert.True(Shows("popup.ui.basic_16_9(Clone)"), _game.Run("screen"));
		Assert.Contains("This battle could not be started.", _game.Run("screen"));
		currencies["Energy"] = serverEnergy;
		_game.Run("call popup.ui.basic_16_9(Clone) OnClickButton");
		// The teams' update (as Fight sends it) brings the energy back to the client.
		_game.App.GetProfile().SuperteamManager.UpdateSuperteams();
		Assert.True(_game.RunUntil(() => Currency("Energy") == serverEnergy, 10f));
		Idle();
		long energy = Currency("Energy");
		_game.Run("call versus_16_9(Clone) OnFightClicked");
		Assert.True(_game.RunUntil(() => _game.App.GetGameStateManager().GetCurrentState() is TurnBasedCombatState, 20f), _game.Run("screen"));
		Assert.Equal(energy - 6, Currency("Energy"));
		BattleInstance battle = _game.App.GetBattleManager().BattleModel.CurrentBattleInstance;
		string battleId = node.Map.Nodes[node.NodeId].Battles[0];
		Assert.Equal(battleId, battle.ScriptedBattle);
		Assert.Equal(3, battle.AttackerCharacters.Count);
		Assert.Equal(CharacterControllerType.AICharacterControllerV2, battle.AttackerController);
		Assert.Equal(CharacterControllerType.AICharacterControllerV2, battle.DefenderController);

		bool ended = _game.RunUntil(() => finished != null && _game.InHub(), 60f);
		PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 0);
		_game.App.GetEventManager().DetachListener(listener, OutpostManager.BattleFinishedEventName);
		Assert.True(ended);

		Assert.Equal(battleId, finished.ScriptedBattleID);
		Assert.True(finished.DefenderCharacterStatus.Values.All(c => c.IsDead));
		Assert.True(finished.Conquered);
		Assert.True(finished.Rewards.Count > 0);
		Assert.True(Currency("Matter") > matter);
		Assert.True(_game.App.GetProfile().ProfileData.XP + _game.App.GetProfile().ProfileData.Level * 100000L > xp);
		Assert.True(_game.App.GetProfile().MapStateManager.IsBattleComplete(battleId));
		int deaths = finished.AttackerCharacterStatus.Values.Count(c => c.HasBeenDead);
		Assert.Equal(Math.Max(3 - deaths, 1), _game.App.GetProfile().MapStateManager.GetBattleRatingForBattle(battleId));
		ReenterHub(_game);
		EnsureHubRooms(_game);

		// Back on the map: the locked node takes no tap; the next node's team breaks its condition and is refused.
		log = TapCampaignRoom(_game);
		MapManager map = ((MapWatchtowerRoom)((WatchtowerState)_game.App.GetGameStateManager().GetCurrentState()).GetRoom(MapWatchtowerRoom.RoomName)).mapManager;
		Assert.True(_game.RunUntil(() => map.SelectedNode?.NodeId == "node_2" && _game.Find("mappanelpve_16_9(Clone)")?.activeInHierarchy == true, 20f), log + map.SelectedNode?.NodeId + _game.Run("screen"));
		UICamera.Tap(map.FindMapNode("node_3").gameObject);
		Idle();
		Assert.Equal("node_2", map.SelectedNode.NodeId);
		_game.Run("call mappanelpve_16_9(Clone) OnBattleClicked");
		Assert.True(_game.RunUntil(() => _game.Find("versus_16_9(Clone)")?.activeInHierarchy == true && !_game.App.GetUIManager().QueueIsBusy, 20f), _game.Run("screen"));
		energy = Currency("Energy");
		_game.Run("call versus_16_9(Clone) OnFightClicked");
		Assert.True(Shows("popup.ui.basic_16_9(Clone)"), _game.Run("screen"));
		Assert.Contains("No Mystic", _game.Run("screen"));
		Assert.Equal(energy, (long)User["ProfileData"]["Currencies"]["Energy"]);
		_game.Run("call popup.ui.basic_16_9(Clone) OnClickButton");
		Idle();
		_game.Run("call versus_16_9(Clone) OnBackClicked");
		Idle();

		// The won node's auto-resolve and multi auto-resolve (all tickets left; level-ups give more) give its rewards without a battle.
		long fought = (long?)User["BattleCounters"]?["Battles"]?[battleId]?["BattleFought"] ?? 0;
		long tickets = (long)User["ProfileData"]["Currencies"]["AutoResolveTicket"];
		UICamera.Tap(map.FindMapNode("node_1").gameObject);
		Assert.True(_game.RunUntil(() => _game.Find("mappanelpve_16_9(Clone)/AutoResolveButton")?.activeInHierarchy == true && !_game.App.GetUIManager().QueueIsBusy, 20f), _game.Run("screen"));
		_game.Run("call mappanelpve_16_9(Clone) OnAutoResolveClicked");
		Assert.True(Shows("rewards.ui.nobattle_16_9(Clone)"), _game.Run("screen"));
		_game.Run("call rewards.ui.nobattle_16_9(Clone) OnBack");
		Idle();
		_game.Run("call mappanelpve_16_9(Clone) OnMultiAutoResolveClicked");
		Assert.True(Shows("popup.ui.speedforceamount_16_9(Clone)"), _game.Run("screen"));
		_game.Run("call popup.ui.speedforceamount_16_9(Clone) SpeedForce");
		Assert.True(Shows("rewards.ui.nobattle_16_9(Clone)"), _game.Run("screen"));
		Assert.True(_game.RunUntil(() => (long)User["BattleCounters"]["Battles"][battleId]["BattleFought"] == fought + tickets, 20f), User["BattleCounters"].ToJsonString());
		Assert.Equal(0L, (long)User["ProfileData"]["Currencies"]["AutoResolveTicket"]);
		Assert.Equal(energy - 6 * tickets, (long)User["ProfileData"]["Currencies"]["Energy"]);
		_game.Run("call rewards.ui.nobattle_16_9(Clone) OnBack");
		BackToHub(_game);
	}

	/// <summary>The arena scene's layout, laid out as each arena scene loads.</summary>
	private static void ArenaLayout(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
	{
		if (scene.name == "arena_rooftop_scene") BattleSceneLayout();
	}

	/// <summary>
	/// Starts the battle of the campaign map's first node on the laid-out arena (the hub's campaign
	/// room, the node's panel, the versus screen's Fight); its HUD shows the battle controls and the
	/// affinity wheel beside the ability selector.
	/// </summary>
	private void FightFirstNode()
	{
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += ArenaLayout;
		FirstNodesVersus(_game);
		Assert.DoesNotContain("EXCEPTION", _game.Run("call versus_16_9(Clone) OnFightClicked"));
		Assert.True(_game.RunUntil(() => _game.Find("battle.controls_16_9(Clone)")?.activeInHierarchy == true && _game.Find("rpg.affinitywheelbattleHud_16_9(Clone)")?.activeInHierarchy == true, 60f), _game.Run("screen"));
	}

	/// <summary>The versus screen of the campaign map's first node, from the hub's campaign room and the node's panel.</summary>
	internal static void FirstNodesVersus(GameSession game)
	{
		BackToHub(game);
		EnsureHubRooms(game);
		TapCampaignRoom(game);
		MapManager map = ((MapWatchtowerRoom)((WatchtowerState)game.App.GetGameStateManager().GetCurrentState()).GetRoom(MapWatchtowerRoom.RoomName)).mapManager;
		UICamera.Tap(map.FindMapNode("node_1").gameObject);
		Assert.True(game.RunUntil(() => map.SelectedNode?.NodeId == "node_1" && game.Find("mappanelpve_16_9(Clone)")?.activeInHierarchy == true && !game.App.GetUIManager().QueueIsBusy, 20f), game.Run("screen"));
		game.Run("call mappanelpve_16_9(Clone) OnBattleClicked");
		Assert.True(game.RunUntil(() => game.Find("versus_16_9(Clone)")?.activeInHierarchy == true && !game.App.GetUIManager().QueueIsBusy, 20f), game.Run("screen"));
	}

	/// <summary>
	/// A campaign battle on the laid-out arena, from the map's first node: the HUD's
	/// ability frames and the fighters' bars choose each hero's move and target until the enemies,
	/// acting by their AI, are beaten; the victory screen shows, the server grants the rewards and
	/// the player's new level (level-up popup), and the screen's back leads to the campaign map.
	/// </summary>
	[Fact]
	public void ABattleIsPlayedThroughItsHudToItsResultsAndBackToTheMap()
	{
		// The player is one battle's XP short of the next level (XPtoLevel is 100 a level in HeroLevelCost).
		long level = (long)User["ProfileData"]["Level"];
		User["ProfileData"]["XP"] = 100 * level - 1;
		long matter = (long)User["ProfileData"]["Currencies"]["Matter"];
		FightFirstNode();

		BattleUIController hud = _game.App.GetBattleUIController();
		Func<bool> won = () => _game.Find("rewards.ui.victory_16_9(Clone)") != null;
		int chosen = 0;
		while (_game.RunUntil(() => won() || hud.GetCurrentAbilityProtoId != null, 60f) && !won())
		{
			chosen++;
			// The hero's last ability frame (if ready), then the first fighter it may target.
			CombatAbilityUIElement[] frames = _game.Find("abilitySelector_16_9(Clone)").GetComponentsInChildren<CombatAbilityUIElement>();
			UICamera.Tap(frames[frames.Length - 1].gameObject);
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<CharacterStatusEffect>(), bar =>
			{
				bar.OnClickStatusEffect();
				return _game.RunUntil(() => hud.GetCurrentAbilityProtoId == null, 1f);
			});
		}
		Assert.True(won(), _game.Run("screen"));
		Assert.True(chosen >= 2, "moves chosen: " + chosen);
		Assert.True((long)User["ProfileData"]["Currencies"]["Matter"] > matter);
		Assert.True(Shows("playerLevelUpPopup_16_9(Clone)"), _game.Run("screen"));
		Assert.Equal(level + 1, (long)User["ProfileData"]["Level"]);
		Assert.Equal(level + 1, _game.App.GetProfile().ProfileData.Level);
		Idle();
		_game.Run("call playerLevelUpPopup_16_9(Clone) OnBack");
		Assert.True(_game.RunUntil(() => _game.Find("rewards.ui.victory_16_9(Clone)")?.activeInHierarchy == true && !_game.App.GetUIManager().QueueIsBusy, 20f), _game.Run("screen"));

		_game.Run("call rewards.ui.victory_16_9(Clone) OnBack");
		bool onMap = _game.RunUntil(() => _game.InHub() && _game.Find("map.frame.pve_16_9(Clone)")?.activeInHierarchy == true, 60f);
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= ArenaLayout;
		Assert.True(onMap, _game.Run("screen"));
		BackToHub(_game);
	}

	/// <summary>
	/// The retreat: the battle controls' pause opens the pause screen, whose retreat
	/// resigns the player's heroes; the battle ends in defeat, and the server closes the started
	/// battle without recording it on the map; the defeat screen's Home leads back to the hub's own
	/// view.
	/// </summary>
	[Fact]
	public void ABattlePausedAndRetreatedEndsInDefeat()
	{
		FightFirstNode();
		string battleId = _game.App.GetBattleManager().BattleModel.CurrentBattleInstance.ScriptedBattle;
		long wins = (long?)User["MapStateData"]?["MapState"]?[battleId] ?? 0;
		_game.Run("call battle.controls_16_9(Clone) OnPause");
		Assert.True(Shows("battle.pause_16_9(Clone)"), _game.Run("screen"));
		Assert.DoesNotContain("EXCEPTION", _game.Run("call battle.pause_16_9(Clone) OnRecall"));
		bool defeated = Shows("rewards.ui.defeat_16_9(Clone)", 60f);
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= ArenaLayout;
		Assert.True(defeated, _game.Run("screen"));
		Assert.Equal(string.Empty, (string)User["ProfileData"]["PvEBattleID"]);
		Assert.Empty((JsonArray)User["BattleInstances"]);
		Assert.Equal(wins, (long?)User["MapStateData"]?["MapState"]?[battleId] ?? 0);
		// Home goes back to the hub's own view, where the hub's popups (offers, login bonus) may show again.
		_game.Run("call rewards.ui.defeat_16_9(Clone) OnGoHome");
		var inHubProper = typeof(WatchtowerState).GetProperty("IsInWatchtowerProper", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		Assert.True(_game.RunUntil(() => _game.InHub() && (bool)inHubProper.GetValue(_game.App.GetGameStateManager().GetCurrentState()), 60f), _game.Run("screen"));
		BackToHub(_game);
	}

	/// <summary>
	/// The hub's Events button lists the scheduled live event as a card; its Go button leads
	/// (through the in-app link) to the event's map, which shows the time left and today's plays
	/// left; with the day's plays used up, the map's reset costs its price on the server.
	/// </summary>
	[Fact]
	public void ALiveEventIsOpenAndItsMapCanBeReset()
	{
		BackToHub(_game);
		EnsureHubRooms(_game);
		JsonObject counters = (JsonObject)(User["BattleCounters"] ??= new JsonObject());
		JsonObject maps = (JsonObject)(counters["Maps"] ??= new JsonObject());
		maps["map_event1"] = new JsonObject { ["Day"] = ServerTime.Now / (24 * 3600), ["DailyBattlesFought"] = 3, ["CooldownEndTime"] = 0, ["ResetCount"] = 0 };

		_game.Run("call watchtower.ui_16_9(Clone) OnEventsButtonClick");
		Assert.True(_game.RunUntil(() => _game.Find("Card-00000") != null && !_game.App.GetUIManager().QueueIsBusy, 20f), _game.Run("screen"));
		Assert.Contains("titleText  label=\"Event: Breach\"", _game.Run("screen"));
		_game.Run("call Card-00000 OnClickGoButton");
		MapLiveEventFrameUIController frame = null;
		Assert.True(_game.RunUntil(() => (frame = _game.Find("map.frame.liveevent_16_9(Clone)")?.GetComponent<MapLiveEventFrameUIController>()) != null && frame.mapCountLabel.text == "0/3", 30f), _game.Run("screen"));
		Assert.StartsWith("Ends in ", frame.eventTimeLabel.text);
		Assert.True(frame.mapRefreshButton.gameObject.activeInHierarchy);

		long antimatter = (long)User["ProfileData"]["Currencies"]["Antimatter"];
		_game.Run("call " + frame.name + " RefreshMap");
		Assert.True(_game.RunUntil(() => frame.mapCountLabel.text == "3/3", 10f), _game.Run("screen"));
		Assert.Equal(antimatter - 20, (long)User["ProfileData"]["Currencies"]["Antimatter"]);
		BackToHub(_game);
	}

	/// <summary>
	/// The hub scene's survival room, laid out as the scene holds it: a blank placeholder with the empty
	/// lists the scene would serialize and the locked popup's texts ("{level}").
	/// </summary>
	internal static SurvivalModeWatchtowerRoom SurvivalRoom()
	{
		SurvivalModeWatchtowerRoom room = new GameObject("SurvivalModeRoom").AddComponent<SurvivalModeWatchtowerRoom>();
		room.roomName = SurvivalModeWatchtowerRoom.RoomName;
		room.ambientCharacterSpawnNodes = new SpawnNodePairing[0];
		room.toggleableVFX = new GameObject[0];
		room.lockedTitleLocKey = "tf_room_locked_title";
		room.lockedBodyLocKey = "tf_room_locked_desc";
		return room;
	}

	/// <summary>
	/// The laid-out survival room, below the level it asks (3), answers its tap with the
	/// locked popup and stays locked; at that level (a won campaign battle's XP) its tap unlocks it;
	/// its next tap opens the map with the day's threats and reward tiers; the first threat opens the
	/// versus screen, where the team change is saved on the server as the battle starts, and the
	/// battle ends on the survival reward screen.
	/// </summary>
	[Fact]
	public void TheSurvivalMapListsTheDaysThreatsAndKeepsTheTeam()
	{
		BackToHub(_game);
		Func<SurvivalModeWatchtowerRoom> layOut = () =>
		{
			SurvivalModeWatchtowerRoom laid = SurvivalRoom();
			laid.Setup(_game.App, null);
			return laid;
		};
		SurvivalModeWatchtowerRoom room = layOut();
		Assert.Equal(3, room.PlayerLevelRequirement());
		long level = _game.App.GetProfile().ProfileData.Level;
		Assert.True(level < 3);
		Assert.DoesNotContain("EXCEPTION", _game.Run("tap SurvivalModeRoom"));
		Assert.True(Shows("popup.ui.basic_16_9(Clone)"), _game.Run("screen"));
		Assert.Contains("Reach level 3 to open this room.", _game.Run("screen"));
		_game.Run("call popup.ui.basic_16_9(Clone) OnClickButton");
		Assert.False(room.IsActivated());
		Assert.DoesNotContain("\"SurvivalModeRoom\"", User["ProfileData"]["UnlockedRooms"].ToJsonString());
		UnityEngine.Object.Destroy(room.gameObject);

		// One campaign battle's XP short of level 3 (XPtoLevel is 100 a level), the player wins one.
		User["ProfileData"]["XP"] = level == 1 ? 299 : 199;
		FirstNodesVersus(_game);
		PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 1);
		BattleSceneLayout();
		_game.Run("call versus_16_9(Clone) OnFightClicked");
		bool leveled = _game.RunUntil(() => _game.App.GetProfile().ProfileData.Level == 3 && _game.InHub(), 60f);
		PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 0);
		Assert.True(leveled, _game.Run("screen"));
		BackToHub(_game);
		room = layOut();
		Assert.DoesNotContain("EXCEPTION", _game.Run("tap SurvivalModeRoom"));
		Assert.True(_game.RunUntil(room.IsActivated, 10f));
		Assert.Contains("\"SurvivalModeRoom\"", User["ProfileData"]["UnlockedRooms"].ToJsonString());

		_game.Run("tap SurvivalModeRoom");
		Assert.True(_game.RunUntil(() => _game.Find("SurvivalModeMapUI_16_9(Clone)") != null, 10f));
		SurvivalModeMapUIController map = _game.Find("SurvivalModeMapUI_16_9(Clone)").GetComponent<SurvivalModeMapUIController>();
		Assert.True(_game.RunUntil(() => map.EventGrid.transform.childCount == 2, 10f));
		Assert.Equal(2, map.RewardGrid.transform.childCount);
		UILabel cleared = map.transform.Find("threatSubDescription").GetComponent<UILabel>();
		Assert.True(_game.RunUntil(() => cleared.text == "0 of 2 threats cleared", 10f), cleared.text);

		Idle();
		Assert.DoesNotContain("EXCEPTION", _game.Run("call EventInfoCard ShowVersusScreen"));
		Assert.True(_game.RunUntil(() => _game.Find("SurvivalModeVersusUI_16_9(Clone)") != null, 10f));
		Idle();
		Assert.DoesNotContain("EXCEPTION", _game.Run("call SurvivalModeVersusUI_16_9(Clone) OnRemoveHeroFromSuperTeam hero_mystic"));
		// The battle is presented (arena scene, prefabs) and played by the auto toggle.
		BattlePrefabs();
		UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> arena = (scene, mode) =>
		{
			if (scene.name == "arena_rooftop_scene") BattleSceneLayout();
		};
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += arena;
		_game.App.GetOptionsManager().SetBool(OptionsManager.AutoPlayKey, true);
		Assert.DoesNotContain("EXCEPTION", _game.Run("call SurvivalModeVersusUI_16_9(Clone) StartBattle"));
		bool ended = _game.RunUntil(() => _game.Find("rewards.ui.survival_16_9(Clone)") != null, 90f);
		_game.App.GetOptionsManager().SetBool(OptionsManager.AutoPlayKey, false);
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= arena;
		Assert.True(ended);
		Assert.Equal("1", _game.Find("rewards.ui.survival_16_9(Clone)").GetComponent<SurvivalModeRewardScreenHub>().threatsClearedNumLabel.text);
		string team = _game.Server.Accounts.Find(_game.App.GetAlvitiaNet().TransactionEngine.Identity.AccountId).User["SurvivalMode"]["Team"].ToJsonString();
		Assert.DoesNotContain("hero_mystic", team);
		Assert.Contains("hero_vanguard", team);
		UnityEngine.Object.Destroy(room.gameObject);
		BackToHub(_game);
	}

	private sealed class BattleFinishedListener : IEventListener
	{
		private readonly Action<BattleResultData> _onFinished;

		public BattleFinishedListener(Action<BattleResultData> onFinished)
		{
			_onFinished = onFinished;
		}

		public bool HandleEvent(IEvent evt)
		{
			ObjectEvent objectEvent = evt as ObjectEvent;
			if (objectEvent != null)
			{
				_onFinished(objectEvent.GetData() as BattleResultData);
			}
			return false;
		}
	}
}
