using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// Jobs 6-10, 12 and 34 (slice v1): campaign and event battles, the combat rules engine, its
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
	/// The hub scene's campaign rooms, as the scene holds them (scene files are not in the tree): the
	/// room the player taps (CampaignRoom) and the room the map screens show in (MapRoom). Every
	/// loaded scene gets them, as the hub scene would have them; the hub finds its rooms when it is
	/// entered, so it is left and entered again the first time.
	/// </summary>
	private void EnsureHubRooms()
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
				camera.AddComponent<CombatCameraDollyStrategy>();
				camera.AddComponent<CombatCameraZoomStrategy>();
				camera.AddComponent<CombatCamera>();
				GameObject map = new GameObject("MapRoom");
				MapWatchtowerRoom mapRoom = map.AddComponent<MapWatchtowerRoom>();
				mapRoom.roomName = MapWatchtowerRoom.RoomName;
				mapRoom.ambientCharacterSpawnNodes = new SpawnNodePairing[0];
				mapRoom.toggleableVFX = new GameObject[0];
				mapRoom.cameraNode = new GameObject("MapRoomCameraNode").AddComponent<CombatCameraNode>();
			};
			_game.App.SwitchToState(EmptyState.StateKey);
			_game.RunUntil(() => !_game.InHub(), 30f);
			_game.App.SwitchToState(WatchtowerState.StateKey);
		}
		_game.RunUntil(() => _game.InHub() && ((WatchtowerState)_game.App.GetGameStateManager().GetCurrentState()).GetRoom(MapWatchtowerRoom.RoomName) != null, 60f);
	}

	/// <summary>Taps the hub's campaign room (a tappable room the hub does not enter itself).</summary>
	private string TapCampaignRoom()
	{
		GameObject go = new GameObject("CampaignRoom");
		CampaignWatchtowerRoom room = go.AddComponent<CampaignWatchtowerRoom>();
		room.roomName = MapWatchtowerRoom.RoomName;
		room.ambientCharacterSpawnNodes = new SpawnNodePairing[0];
		room.toggleableVFX = new GameObject[0];
		room.Setup(_game.App, null);
		string log = _game.Run("tap CampaignRoom");
		UnityEngine.Object.Destroy(go);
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

	private long Currency(string type)
	{
		return _game.App.GetProfile().ProfileData.GetCurrencyRaw(type);
	}

	/// <summary>
	/// Starts a campaign battle as the versus screen's Fight button does (the screen refreshes the
	/// teams it shows, then asks the outpost manager to start); both sides are run by the AI. The
	/// headless toggle is set back once the battle has started, unless the battle stays headless.
	/// </summary>
	private void StartCampaignBattle(string scriptedBattleId, bool staysHeadless = false)
	{
		PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 1);
		_game.App.GetProfile().SuperteamManager.UpdateLocalCopy();
		BattleSceneLayout();
		_game.Run("frames 2");
		Assert.True(_game.App.GetProfile().OutpostManager.StartPvEFight(scriptedBattleId, 0));
		Assert.True(_game.RunUntil(() => _game.App.GetGameStateManager().GetCurrentState() is TurnBasedCombatState, 20f));
		if (!staysHeadless)
		{
			PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 0);
		}
	}

	/// <summary>Waits until the screens are done moving, as a player waits before the next tap.</summary>
	private void Idle()
	{
		Assert.True(_game.RunUntil(() => !_game.App.GetUIManager().QueueIsBusy && !_game.App.GetUIManager().IsTransitioning, 20f));
	}

	private void BackToHub()
	{
		if (!_game.InHub())
		{
			_game.App.SwitchToState(WatchtowerState.StateKey);
			_game.RunUntil(_game.InHub, 30f);
		}
	}

	/// <summary>
	/// Jobs 6, 10 and 34: tapping the hub's campaign room opens the campaign's map room; a fight there
	/// costs the battle's energy on the server; with the headless toggle on, the AI fights both sides
	/// without the arena, its intro or its UI to a won end; the server grants the battle's rewards and
	/// XP and rates it by the attackers who died, and the game records it on its map back in the hub.
	/// </summary>
	[Fact]
	public void AHeadlessCampaignBattleFromTheHubIsChargedWonAndRewarded()
	{
		BackToHub();
		EnsureHubRooms();
		TapCampaignRoom();
		Assert.True(_game.RunUntil(() => _game.Find("room.ui_16_9(Clone)") != null, 10f), _game.Run("screen"));

		long energy = Currency("Energy"), matter = Currency("Matter");
		long xp = _game.App.GetProfile().ProfileData.XP + _game.App.GetProfile().ProfileData.Level * 100000L;
		BattleResultData finished = null;
		var listener = new BattleFinishedListener(r => finished = r);
		_game.App.GetEventManager().AddListener(listener, OutpostManager.BattleFinishedEventName);
		StartCampaignBattle("sb_c1_n2", true);
		Assert.Equal(energy - 6, Currency("Energy"));
		BattleInstance battle = _game.App.GetBattleManager().BattleModel.CurrentBattleInstance;
		Assert.Equal(3, battle.AttackerCharacters.Count);
		Assert.Equal(CharacterControllerType.AICharacterControllerV2, battle.AttackerController);
		Assert.Equal(CharacterControllerType.AICharacterControllerV2, battle.DefenderController);

		bool ended = _game.RunUntil(() => finished != null && _game.InHub(), 60f);
		PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 0);
		_game.App.GetEventManager().DetachListener(listener, OutpostManager.BattleFinishedEventName);
		Assert.True(ended);

		Assert.Equal("sb_c1_n2", finished.ScriptedBattleID);
		Assert.Equal(2, finished.DefenderCharacterStatus.Count);
		Assert.True(finished.DefenderCharacterStatus.Values.All(c => c.IsDead));
		Assert.True(finished.Conquered);
		Assert.Equal(2, finished.Rewards.Count);
		Assert.Equal(matter + 150, Currency("Matter"));
		Assert.True(_game.App.GetProfile().ProfileData.XP + _game.App.GetProfile().ProfileData.Level * 100000L > xp);
		Assert.True(_game.App.GetProfile().MapStateManager.IsBattleComplete("sb_c1_n2"));
		int deaths = finished.AttackerCharacterStatus.Values.Count(c => c.HasBeenDead);
		Assert.Equal(Math.Max(3 - deaths, 1), _game.App.GetProfile().MapStateManager.GetBattleRatingForBattle("sb_c1_n2"));
	}

	/// <summary>
	/// Job 7: the live event is scheduled now, and resetting its map's fight count costs its reset
	/// price on the server.
	/// </summary>
	[Fact]
	public void ALiveEventIsOpenAndItsMapCanBeReset()
	{
		BackToHub();
		List<ScheduledEvent> events = _game.App.GetCampaignManager().ScheduleManager.GetScheduledEvents(ServerTime.Now, CampaignSubType.None);
		CampaignPrototype live = _game.App.GetProtoDB().GetPrototype<CampaignPrototype>("campaign_event1");
		Assert.True(events.Exists(e => e.Campaign.ProtoID == "campaign_event1"), "now " + ServerTime.Now + " " + live.Type + " " + live.SubType + " " + live.InitialStartTime + " " + live.OpenDuration + " " + _game.App.GetCampaignManager().AvailableCampaigns.Count);

		long antimatter = Currency("Antimatter");
		_game.App.GetProfile().OutpostManager.ResetMapBattleCount("map_event1", new Currency("Antimatter", 20));
		Assert.True(_game.RunUntil(() => Currency("Antimatter") == antimatter - 20, 10f));
	}

	/// <summary>
	/// Job 12: the laid-out survival room, locked, is unlocked by its tap at the level it asks; its
	/// next tap opens the map with the day's threats and reward tiers; the first threat opens the
	/// versus screen, where the team change is saved on the server as the battle starts, and the
	/// battle ends on the survival reward screen.
	/// </summary>
	[Fact]
	public void TheSurvivalMapListsTheDaysThreatsAndKeepsTheTeam()
	{
		BackToHub();
		GameObject go = new GameObject("SurvivalModeRoom");
		SurvivalModeWatchtowerRoom room = go.AddComponent<SurvivalModeWatchtowerRoom>();
		room.roomName = SurvivalModeWatchtowerRoom.RoomName;
		room.ambientCharacterSpawnNodes = new SpawnNodePairing[0];
		room.toggleableVFX = new GameObject[0];
		room.Setup(_game.App, null);
		Assert.Equal(1, room.PlayerLevelRequirement());
		// The hero pickers' art: their shard bar's foreground is a sprite.
		foreach (string picker in new[] { Files.heroPrefab_70, Files.heroPrefab_95, Files.heroPrefab_125 })
		{
			UIProgressBar shards = Resources.Load<GameObject>(picker).GetComponent<HeroPickerItemController>().shardsProgress;
			GameObject bar = new GameObject("Foreground");
			bar.transform.SetParent(shards.transform, false);
			shards.foregroundWidget = bar.AddComponent<UISprite>();
		}
		Assert.DoesNotContain("EXCEPTION", _game.Run("tap SurvivalModeRoom"));
		Assert.True(_game.RunUntil(room.IsActivated, 10f));

		_game.Run("tap SurvivalModeRoom");
		Assert.True(_game.RunUntil(() => _game.Find("SurvivalModeMapUI_16_9(Clone)") != null, 10f));
		SurvivalModeMapUIController map = _game.Find("SurvivalModeMapUI_16_9(Clone)").GetComponent<SurvivalModeMapUIController>();
		Assert.True(_game.RunUntil(() => map.EventGrid.transform.childCount == 2, 10f));
		Assert.Equal(2, map.RewardGrid.transform.childCount);
		Assert.Equal("0 of 2 threats cleared", _game.Find("SurvivalModeMapUI_16_9(Clone)/threatSubDescription").GetComponent<UILabel>().text);

		Idle();
		Assert.DoesNotContain("EXCEPTION", _game.Run("call EventInfoCard ShowVersusScreen"));
		Assert.True(_game.RunUntil(() => _game.Find("SurvivalModeVersusUI_16_9(Clone)") != null, 10f));
		Idle();
		Assert.DoesNotContain("EXCEPTION", _game.Run("call SurvivalModeVersusUI_16_9(Clone) OnRemoveHeroFromSuperTeam hero_mystic"));
		// The battle is presented (arena scene, prefabs) and played by the auto toggle.
		BattlePresentationTests.BattlePrefabs();
		Resources.Load<GameObject>("Prefabs/UI/Prefabs/UI/loading_16_9").GetComponent<LoadingScreenHub>().logoSpinnerPrefab.GetComponent<BusyIndicatorController>().TextureList = new[] { new Texture2D(1, 1) };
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
		UnityEngine.Object.Destroy(go);
		BackToHub();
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
