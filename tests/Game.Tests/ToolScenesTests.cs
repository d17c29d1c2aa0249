using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The tool scenes (asset viewer, choreography tool), each started as the boot starts the scene's
/// default state (the Player's state argument), then back to the hub. Scenes are art: the test lays out what the tool's scene holds.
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
		TextWriter console = Console.Out, errors = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		Console.SetError(log);
		try
		{
			UIManager ui = _game.App.GetUIManager();
			Assert.True(_game.RunUntil(() => !ui.QueueIsBusy && !ui.IsTransitioning, 20f));
			BattleJobsTests.BattlePrefabs();
			_musicEnabled = _game.App.GetMusicManager().MusicEnabled;
			_game.App.SwitchToState(state);
			Assert.True(_game.RunUntil(() => SceneManager.GetActiveScene().name == scene, 30f), log.ToString());
			layOutScene();
			Assert.True(_game.RunUntil(until, 30f), log.ToString());
		}
		finally
		{
			Console.SetOut(console);
			Console.SetError(errors);
		}
		return log.ToString();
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
		// The viewer's scene is blank art: its manager's skyboxes and their material are blank assets.
		string log = EnterToolState(AssetViewerState.StateKey, "AssetViewer", () => { },
			() => UnityEngine.Object.FindObjectOfType<AssetViewerManager>().AssetInstance != null);
		_game.Run("frames 1");
		AssetViewerManager manager = UnityEngine.Object.FindObjectOfType<AssetViewerManager>();

		Assert.Contains("Checking config at URL: http://127.0.0.1:8080/AssetViewer/default/ViewerTarget.txt", log);
		Assert.Equal("ViewerTarget(Clone)", manager.AssetInstance.name);
		AssetViewerController viewer = _game.Find("assetviewer_16_9(Clone)").GetComponent<AssetViewerController>();
		Assert.Equal(Color.green, viewer.indicatorSprite.color);
		Assert.Equal("skyboxes[1]", viewer.skyboxNameLabel.text);
		Assert.DoesNotContain("EXCEPTION", log);
		BackToHub();
	}

	[Fact]
	public void ChoreographyToolBuildsItsTestBattleOffline()
	{
		EncounterNodes nodes = null;
		string log = EnterToolState(ChoreographyToolState.StateKey, "Themyscira_ Sphere_Of_Truth",
			() => { BattleJobsTests.BattleSceneLayout(); nodes = UnityEngine.Object.FindObjectOfType<EncounterNodes>(); },
			() => nodes.SelectedLayout != null && nodes.SelectedLayout.tacticalNodes.Count(n => n.spawner.IsPerformerReady()) == 2);
		string screen = _game.Run("screen");

		Assert.True(_game.App.GetNetworkManager().OfflineMode);
		Assert.Equal(new[] { "0.0-proto_hero_striker", "1.0-proto_hero_vanguard" },
			nodes.SelectedLayout.tacticalNodes.Where(n => n.spawner.IsPerformerReady()).Select(n => n.spawner.CombatantID));
		Assert.Equal("Encounter1", _game.App.GetBattleManager().BattleModel.CurrentBattleInstance.Room);
		Assert.Contains("abilitySelector_16_9(Clone)  [CombatAbilityUISelector]", screen);
		Assert.DoesNotContain("EXCEPTION", log);
		// The tool's battle never ends (the tool closes with the app); it ends here for the tests that follow.
		_game.Run("frames 2");
		_game.App.GetBattleManager().OnBattleFinished();
		BackToHub();
		Assert.False(_game.App.GetNetworkManager().OfflineMode);
	}
}
