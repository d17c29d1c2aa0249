using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Job 35: the asset viewer's tool scene, started as the boot starts the scene's default state (the
/// Player's state argument), then back to the hub. Scenes are art: the test lays out what the tool's scene holds.
/// </summary>
[Collection("Game")]
public class ToolScenesTests
{
	private readonly GameSession _game;
	private bool _musicEnabled;

	public ToolScenesTests(GameSession game)
	{
		_game = game;
	}

	/// <summary>
	/// Switches to the state as RalveRen.SwitchToDefaultState does, lays out the scene's art once it
	/// is loaded, and runs until the condition holds; returns what the game printed.
	/// </summary>
	private string EnterToolState(string state, string scene, Action layOutScene, Func<bool> until)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			UIManager ui = _game.App.GetUIManager();
			Assert.True(_game.RunUntil(() => !ui.QueueIsBusy && !ui.IsTransitioning, 20f));
			LoadingScreenArt();
			_musicEnabled = _game.App.GetMusicManager().MusicEnabled;
			_game.App.SwitchToState(state);
			Assert.True(_game.RunUntil(() => SceneManager.GetActiveScene().name == scene, 30f), log.ToString());
			layOutScene();
			Assert.True(_game.RunUntil(until, 30f), log.ToString());
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	/// <summary>The loading screen's spinner, as its prefab holds it (the switch from the hub shows it).</summary>
	private static void LoadingScreenArt()
	{
		BattleJobsTests.BattlePrefabs();
		GameSession.Art<LoadingScreenHub>("loading").logoSpinnerPrefab.GetComponent<BusyIndicatorController>().TextureList = new[] { new Texture2D(2, 2) };
	}

	/// <summary>
	/// Back to the hub; what the tool changed for the whole app (its battle, the music it turned
	/// off) go back as they were for the tests that follow.
	/// </summary>
	private void BackToHub()
	{
		_game.App.SwitchToState(WatchtowerState.StateKey);
		Assert.True(_game.RunUntil(_game.InHub, 30f));
		UIManager ui = _game.App.GetUIManager();
		Assert.True(_game.RunUntil(() => !ui.QueueIsBusy && !ui.IsTransitioning, 20f), _game.Run("screen"));
		_game.App.GetBattleManager().TeardownBattle();
		_game.App.GetMusicManager().MusicEnabled = _musicEnabled;
	}

	[Fact]
	public void AssetViewerLoadsTheUploadedAssetFromTheContentHost()
	{
		AssetViewerManager manager = null;
		string log = EnterToolState(AssetViewerState.StateKey, "AssetViewer", () =>
			{
				// The viewer scene's art: its skyboxes (the first entry is "no skybox").
				manager = GameObject.Find("AssetViewer").AddComponent<AssetViewerManager>();
				manager.skyboxes = new Cubemap[] { null, new Cubemap { name = "Sky" } };
			},
			() => manager.AssetInstance != null);
		_game.Run("frames 1");

		Assert.Contains("Checking config at URL: http://127.0.0.1:8080/AssetViewer/default/ViewerTarget.txt", log);
		Assert.Equal("ViewerTarget(Clone)", manager.AssetInstance.name);
		AssetViewerController viewer = _game.Find("assetviewer_16_9(Clone)").GetComponent<AssetViewerController>();
		Assert.Equal(Color.green, viewer.indicatorSprite.color);
		Assert.Equal("Sky", viewer.skyboxNameLabel.text);
		Assert.DoesNotContain("EXCEPTION", log);
		BackToHub();
	}
}
