using System;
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
				Console.WriteLine("scene loaded: " + scene.name);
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

	[Fact]
	public void Explore()
	{
		Assert.True(_game.InHub());
		_out.WriteLine("ids " + Json.Writer.Write(_game.App.GetCharacterAttributeIndex().GetAllCampaignIDs(), false, ""));
		try { var c = _game.App.GetProtoDB().GetPrototype<CampaignPrototype>("campaign_main"); _out.WriteLine("proto " + (c == null ? "null" : c.Type + " " + c.Maps.Length)); } catch (Exception e) { _out.WriteLine(e.ToString()); }
		try { var c = _game.App.GetProtoDB().GetPrototype<CharacterPrototype>("proto_hero_vanguard"); _out.WriteLine("char " + (c == null ? "null" : c.characterClass.ToString())); } catch (Exception e) { _out.WriteLine(e.ToString()); }
		_out.WriteLine("avail " + _game.App.GetCampaignManager().AvailableCampaigns.Count);
		_out.WriteLine("owned " + _game.App.GetProfile().CharacterManager.OwnedCharacters.Count);
		EnsureHubRooms();
		_out.WriteLine("hub " + _game.InHub() + " " + ((WatchtowerState)_game.App.GetGameStateManager().GetCurrentState()).GetRoom(MapWatchtowerRoom.RoomName));
		_out.WriteLine(TapCampaignRoom());
		_out.WriteLine(_game.Run("wait 5"));
		_out.WriteLine(_game.Run("screen"));
	}

	[Fact]
	public void ExploreBattle()
	{
		Assert.True(_game.InHub());
		PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 1);
		long before = _game.App.GetProfile().ProfileData.GetCurrencyRaw("Matter");
		_game.App.GetProfile().SuperteamManager.UpdateLocalCopy();
		_out.WriteLine("started " + _game.App.GetProfile().OutpostManager.StartPvEFight("sb_c1_n1", 0));
		_game.RunUntil(() => !_game.InHub(), 20f);
		_out.WriteLine("state " + _game.App.GetGameStateManager().GetCurrentState());
		_game.RunUntil(() => _game.InHub(), 60f);
		_out.WriteLine("state " + _game.App.GetGameStateManager().GetCurrentState());
		_out.WriteLine("matter " + before + " -> " + _game.App.GetProfile().ProfileData.GetCurrencyRaw("Matter"));
		PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 0);
	}
}
