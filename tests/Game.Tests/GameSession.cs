extern alias server;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in's frame loop and objects are one per process: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One booted game per test run, as the Player starts it: the server stand-in in this process on the
/// ports the client's settings name (127.0.0.1), then the boot scene's AppProxy on the frame loop until
/// the hub state is entered. Tests use it with [Collection("Game")] and drive it with the
/// Player's own commands (tap, call, screen, frames, wait).
/// </summary>
public sealed class GameSession : IDisposable
{
	private readonly server::GameServer.GameServerHost _server;

	public GameSession()
	{
		Environment.SetEnvironmentVariable("GAME_PERSISTENT_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
		var options = new server::GameServer.ServerOptions
		{
			GameFolder = server::GameServer.ServerOptions.FindGameFolder(AppContext.BaseDirectory)
		};
		_server = new server::GameServer.GameServerHost(options);
		_server.Start();

		Program.CreateBootScene();
		BootLog = Run("wait 0");
		BootLog += Capture(() => RunUntil(InHub, 120f));
		// A new player: the tutorial greets them in the hub, and they close its popup as a player
		// would; the tests after it start as a returning player.
		BootLog += Capture(() => RunUntil(() => Find("genericconfirmation_16_9(Clone)") != null, 20f));
		TutorialScreen = Run("screen");
		BootLog += Run("call genericconfirmation_16_9(Clone) HandleOk");
		HubScreen = Run("screen");
		HubProfile = _server.Accounts.Find(App.GetAlvitiaNet().TransactionEngine.Identity.AccountId).User["ProfileData"].DeepClone();

		// At the next visit to the hub (entered again) the tutorial points at the hub's missions button
		// (the highlight mark and the highlight's button wiring are the prefabs' art), whose tap starts
		// its first battle (on the laid-out arena, played by the AI, headless) and switches back to the hub.
		Art<WatchtowerUIController>("watchtower.ui").transform.Find("missionRoomButton").gameObject.AddComponent<UIHighlight>().highlightName = "FTUEMissionsButton";
		UIHighlightController highlight = Art<UIHighlightController>("highlight");
		highlight.highlight.highlightButton.onClick.Add(new EventDelegate(highlight, "OnHighlightClicked"));
		BattleJobsTests.ReenterHub(this);
		BootLog += Capture(() => RunUntil(() => Find("highlight_16_9(Clone)") != null, 20f));
		TutorialHighlightScreen = Run("screen");
		BattleJobsTests.BattleSceneLayout();
		PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 1);
		BootLog += Run("tap highlightButton");
		BootLog += Capture(() => RunUntil(() => App.GetProfile().ProfileData.HasSeen("FirstBattleCompleted") && InHub(), 60f));
		PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 0);
		// The headless battle's switch back keeps no hub screen (as after the campaign's headless battle): the hub is entered again.
		BattleJobsTests.ReenterHub(this);
	}

	/// <summary>What the screen showed when the tutorial pointed at the hub's missions button.</summary>
	public string TutorialHighlightScreen { get; private set; }

	/// <summary>The player's profile as the server kept it when the hub screen was shown.</summary>
	public System.Text.Json.Nodes.JsonNode HubProfile { get; private set; }

	/// <summary>What the screen showed when the tutorial greeted the new player in the hub.</summary>
	public string TutorialScreen { get; private set; }

	/// <summary>What the screen showed when the boot entered the hub (later tests move on from it).</summary>
	public string HubScreen { get; private set; }

	/// <summary>The server stand-in that the game talks to.</summary>
	public server::GameServer.GameServerHost Server { get { return _server; } }

	/// <summary>What the boot printed.</summary>
	public string BootLog { get; private set; }

	public RalveRen App { get { return RalveRen.Instance; } }

	/// <summary>The component of a screen's blank prefab (the UI key's Resources path at this aspect ratio), where a test lays out what its art would hold.</summary>
	public static T Art<T>(string uiKey) where T : Component
	{
		string aspect = AspectRatio.GetAspectRatio().ToString().Replace("r", string.Empty);
		return Resources.Load<GameObject>(FileUtils.MakeFilePath("Prefabs/UI", "Prefabs/UI/" + uiKey + aspect)).GetComponent<T>();
	}

	public bool InHub()
	{
		return RalveRen.Instance != null && RalveRen.Instance.GetGameStateManager() != null
			&& RalveRen.Instance.GetGameStateManager().GetCurrentState() is WatchtowerState;
	}

	/// <summary>Runs one Player command line and returns what it printed.</summary>
	public string Run(string commandLine)
	{
		return Capture(() => Program.Execute(Program.Tokenize(commandLine)));
	}

	/// <summary>The object named so (or found by the path A/B/C), active or not; null if none.</summary>
	public GameObject Find(string nameOrPath)
	{
		return Program.Find(nameOrPath);
	}

	/// <summary>Runs frames until the condition holds or the seconds run out; true if it held.</summary>
	public bool RunUntil(Func<bool> condition, float seconds)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds > seconds)
			{
				return false;
			}
			FrameLoop.Step();
		}
		return true;
	}

	private static string Capture(Action action)
	{
		TextWriter previous = Console.Out, errors = Console.Error;
		var output = new StringWriter();
		Console.SetOut(output);
		Console.SetError(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(previous);
			Console.SetError(errors);
		}
		return output.ToString();
	}

	private static string Capture(Func<bool> action)
	{
		bool ignored = false;
		return Capture(() => { ignored = action(); });
	}

	public void Dispose()
	{
		_server.Dispose();
	}
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameSession>
{
}

/// <summary>The start boots, logs in anonymously and reaches the hub.</summary>
[Collection("Game")]
public class BootJobTests
{
	private readonly GameSession _game;

	public BootJobTests(GameSession game)
	{
		_game = game;
	}

	[Fact]
	public void BootLogsInAndEntersTheHub()
	{
		Assert.True(_game.InHub(), _game.BootLog.Length > 4000 ? _game.BootLog.Substring(_game.BootLog.Length - 4000) : _game.BootLog);
		string account = _game.App.GetAlvitiaNet().TransactionEngine.Identity.AccountId;
		Assert.False(string.IsNullOrEmpty(account));
		Assert.DoesNotContain("EXCEPTION", _game.BootLog);

		// The hub screen is its own class, showing the player and the currencies that the server keeps.
		System.Text.Json.Nodes.JsonNode profile = _game.HubProfile;
		Assert.Contains("watchtower.ui_16_9(Clone)  [WatchtowerUIController]", _game.HubScreen);
		Assert.Contains("usernameLabel  label=\"" + (string)profile["Name"] + "\"", _game.HubScreen);
		Assert.Contains("userLevelLabel  label=\"Level " + (long)profile["Level"] + "\"", _game.HubScreen);
		// The top bar's slots, in the order the hub lists its currencies, show the amounts.
		string[] lines = _game.HubScreen.Split('\n');
		var shown = new List<string>();
		for (int i = 0; i < lines.Length; i++)
		{
			if (lines[i].Trim().StartsWith("CurrencyTemplate(Clone)"))
			{
				shown.Add(lines.Skip(i + 1).First(l => l.Trim().StartsWith("label  label=")).Trim());
			}
		}
		string[] currencies = { "Tempus", "HeroPoints", "PvP", "Energy", "Stamina" };
		Assert.Equal(currencies.Length, shown.Count);
		for (int i = 0; i < currencies.Length; i++)
		{
			Assert.StartsWith("label  label=\"" + (long)profile["Currencies"][currencies[i]], shown[i]);
		}
	}
}
