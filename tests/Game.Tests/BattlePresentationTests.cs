using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Job 9: a campaign battle as the player sees it, with its arena scene, camera intro, in-battle HUD
/// and the choreography sequencer playing the moves, through the booted game.
/// </summary>
[Collection("Game")]
public class BattlePresentationTests
{
	private readonly GameSession _game;

	public BattlePresentationTests(GameSession game)
	{
		_game = game;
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
	/// A campaign fight started as the versus screen's Fight button starts it, with the battle's
	/// auto toggle on: the arena scene loads and its camera intro plays, the HUD puts a health bar
	/// over every fighter, the sequencer plays the moves, and the battle plays to its won end.
	/// </summary>
	[Fact]
	public void APresentedBattlePlaysItsMovesToTheEnd()
	{
		BattleJobsTests.ToHubScreen(_game);
		BattlePrefabs();
		UnityEngine.Events.UnityAction<Scene, LoadSceneMode> arenaScene = (scene, mode) =>
		{
			if (scene.name == "arena_rooftop_scene")
			{
				BattleJobsTests.BattleSceneLayout();
			}
		};
		SceneManager.sceneLoaded += arenaScene;
		int movesPlayed = 0;
		var sequencer = new SequenceListener(() => movesPlayed++);
		_game.App.GetEventManager().AddListener(sequencer, ChoreographySequencer.SequenceCompleteEventName);
		_game.App.GetOptionsManager().SetBool(OptionsManager.AutoPlayKey, true);
		_game.App.GetProfile().SuperteamManager.UpdateLocalCopy();
		try
		{
			Assert.True(_game.App.GetProfile().OutpostManager.StartPvEFight("sb_c1_n1", 0));
			Assert.True(_game.RunUntil(() => Object.FindObjectsOfType<CharacterHealthBar>().Count(bar => bar.IsUsed()) == 5, 30f), _game.Run("screen"));
			Assert.True(_game.App.GetGameStateManager().GetCurrentState() is TurnBasedCombatState);

			Assert.True(_game.RunUntil(() => _game.App.GetGameStateManager().GetCurrentState() is CombatSummaryState, 60f));
			Assert.True(_game.App.GetBattleManager().BattleModel.BattleResults.Conquered);
			// The beam-in of the enemies, then at least one move for each of the two enemies.
			Assert.True(movesPlayed >= 3, "moves played: " + movesPlayed);
		}
		finally
		{
			_game.App.GetEventManager().DetachListener(sequencer, ChoreographySequencer.SequenceCompleteEventName);
			_game.App.GetOptionsManager().SetBool(OptionsManager.AutoPlayKey, false);
			SceneManager.sceneLoaded -= arenaScene;
			_game.App.SwitchToState(WatchtowerState.StateKey);
			Assert.True(_game.RunUntil(_game.InHub, 60f));
		}
	}

	private sealed class SequenceListener : IEventListener
	{
		private readonly System.Action _onComplete;

		public SequenceListener(System.Action onComplete)
		{
			_onComplete = onComplete;
		}

		public bool HandleEvent(IEvent evt)
		{
			_onComplete();
			return false;
		}
	}
}
