using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// The tutorial's later parts: the player who ended its first part plays on, through the
/// screens the parts point at (with the art the other tests lay out), and each part ends by play;
/// then the hub shows its return popups. The tests share one player, so this one comes after the other
/// tests (some of its steps may have come in those already).
/// </summary>
[Collection("Game")]
public class AfterTutorialJobsTests
{
	private readonly GameSession _game;

	public AfterTutorialJobsTests(GameSession game)
	{
		_game = game;
	}

	private JsonObject User
	{
		get { return _game.Server.Accounts.Find(_game.App.GetAlvitiaNet().TransactionEngine.Identity.AccountId).User; }
	}

	private ProfileData Flags
	{
		get { return _game.App.GetProfile().ProfileData; }
	}

	/// <summary>Runs Player command lines and returns what they printed; none may print an EXCEPTION line.</summary>
	private string Play(params string[] lines)
	{
		string output = string.Concat(lines.Select(line => _game.Run(line)));
		Assert.DoesNotContain("EXCEPTION", output);
		return output;
	}

	/// <summary>Waits until the object shows and the screens are done moving, closing on the way the hub's popups (its errors, special offers).</summary>
	private void Shows(string name, float seconds = 20f)
	{
		Assert.True(_game.RunUntil(() =>
		{
			BattleJobsTests.CloseHubPopups(_game);
			return _game.Find(name)?.activeInHierarchy == true && !_game.App.GetUIManager().QueueIsBusy && !_game.App.GetUIManager().IsTransitioning;
		}, seconds), name + " did not show:\n" + _game.Run("screen"));
	}

	/// <summary>
	/// Taps the tutorial's newest highlight, which passes the tap to what it points at (the collect
	/// highlight the missions test left on the missions screen stays behind it).
	/// </summary>
	private void TapHighlight()
	{
		Shows("highlight_16_9(Clone)");
		UICamera.Tap(UnityEngine.Object.FindObjectsOfType<UIHighlightController>().Last().highlight.highlightButton.gameObject);
		Play("wait 1");
	}

	[Fact]
	public void TheTutorialsLaterPartsEndByPlayAndTheHubThenShowsItsReturnPopups()
	{
		Assert.True(Flags.HasSeen(FTUESeenFlags.FTUEEnd));
		BattleJobsTests.BackToHub(_game);

		// The missions screen points at its story mission's collect button; the mission gives a new hero's shards.
		StoreAndRewardsJobsTests.MissionsTabs();
		Play("call watchtower.ui_16_9(Clone) OnTournamentsAchievementClick");
		Shows(MissionsHub.UIKey + "_16_9(Clone)");
		if (_game.RunUntil(() => _game.Find(MissionsDailiesExplanationHub.UIKey + "_16_9(Clone)") != null, 3f))
		{
			Shows(MissionsDailiesExplanationHub.UIKey + "_16_9(Clone)");
			Play("call " + MissionsDailiesExplanationHub.UIKey + "_16_9(Clone) OnBack");
		}
		// It opens on a tab with a mission done: on the story tab the tutorial points at its mission's collect
		// button; on another (a daily done), the player goes to the story tab and collects it there.
		Func<UIHighlight> collect = () => UnityEngine.Object.FindObjectsOfType<UIHighlight>().FirstOrDefault(h => h.highlightName == "CollectButton");
		if (collect() != null)
		{
			TapHighlight();
		}
		else
		{
			Play("tap StoryMissionsTab", "wait 1");
			UICamera.Tap(collect().gameObject);
		}
		Shows(RewardsPopupHub.UIKey + "_16_9(Clone)");
		Assert.Equal(10L, (long)User["InventoryData"]["Shards"]["proto_shard_sentinel"]);
		Play("tap " + RewardsPopupHub.UIKey + "_16_9(Clone)/centerButton");
		Assert.True(_game.RunUntil(() => Flags.HasSeen(FTUESeenFlags.FTUEExtraBaneEnded), 10f));
		Assert.True(Flags.HasSeen(FTUESeenFlags.FTUEExtraBaneStarted));
		BattleJobsTests.BackToHub(_game);

		// The hero library points at the new hero's unlock.
		Play("call watchtower.ui_16_9(Clone) OnHeroesClick");
		TapHighlight();
		Assert.True(_game.RunUntil(() => Flags.HasSeen(FTUESeenFlags.FTUEExtraUnlockBaneEnded), 10f), _game.Run("screen"));
		Assert.Contains("\"ProtoID\":\"proto_sinestro_s\"", User["CharacterData"]["OwnedCharacters"].ToJsonString());
		// The tile's unlock effect is art: its end gives the library's clicks back.
		_game.App.GetEventManager().TriggerEvent(new ObjectEvent(HeroPickerItemController.HeroPickerSetClickAbilityEventName, true));
		Play("call antfarm.yearbook_16_9(Clone) OnBack", "wait 2");

		// The day's login bonus was collected by the login bonus test (which comes first): the next day
		// comes, and the battle's answer brings it.
		JsonNode kept = User["ProfileData"]["LoginReward"];
		if (kept != null && DateTimeOffset.FromUnixTimeSeconds((long)kept["LastTimeCollected"]).UtcDateTime.Date == DateTime.UtcNow.Date)
		{
			kept["LastTimeCollected"] = (long)kept["LastTimeCollected"] - 24 * 3600;
			User["DailyLogin"]["LastTimeCollected"] = kept["LastTimeCollected"].DeepClone();
		}
		long collected = (long?)kept?["TimesCollectedThisMonth"] ?? 0;
		// The versus screen points at the new hero for the team's free place; the battle is won (one
		// battle's XP short of the survival room's level 3, as in that room's test).
		long level = Flags.Level;
		if (level < 3)
		{
			User["ProfileData"]["XP"] = level == 1 ? 299 : 199;
		}
		BattleJobsTests.FirstNodesVersus(_game);
		TapHighlight();
		Assert.True(_game.RunUntil(() => Flags.HasSeen(FTUESeenFlags.FTUEExtraBaneSwapEnd), 5f), _game.Run("screen"));
		Profile profile = _game.App.GetProfile();
		Assert.True(profile.SuperteamManager.IsCharacterInSuperteam(profile.CharacterManager.GetCharacterByProtoId("proto_sinestro_s").GetID(), 0));
		PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 1);
		BattleJobsTests.BattleSceneLayout();
		Play("call versus_16_9(Clone) OnFightClicked");
		Assert.True(_game.RunUntil(() => _game.App.GetGameStateManager().GetCurrentState() is TurnBasedCombatState, 20f), _game.Run("screen"));
		bool won = _game.RunUntil(() => Flags.HasSeen(FTUESeenFlags.UnlockFourthCharacter) && _game.InHub(), 60f);
		PlayerPrefs.SetInt(BattleModel.HeadlessBattleTogglePrefsKey, 0);
		Assert.True(won, _game.Run("screen"));
		Assert.True(Flags.Level >= 3);

		// The hub's scene holds the survival room, which the hub points at once the player has its level (the
		// survival test, which comes first, enters the red alerts screen at that level, which ends the part).
		if (!Flags.HasSeen(FTUESeenFlags.FTUExtraRedAlerts))
		{
			UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> survivalRoom = (scene, mode) =>
			{
				if (!string.IsNullOrEmpty(scene.name) && !scene.name.Contains("Watchtower"))
				{
					return;
				}
				BattleJobsTests.SurvivalRoom();
			};
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += survivalRoom;
			BattleJobsTests.EnsureHubRooms(_game);
			BattleJobsTests.ReenterHub(_game);
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= survivalRoom;
			Assert.True(_game.App.GetFTUEManager().IsInFTUERedAlerts());
			string pointer = _game.App.GetLocalizationManager().T(Flags.IsRoomUnlocked(SurvivalModeWatchtowerRoom.RoomName) ? "tf_ftue_redalerts_enter_desc" : "tf_ftue_redalerts_unlock_desc");
			Assert.True(_game.RunUntil(() => _game.Run("screen").Contains(pointer), 10f), _game.Run("screen"));
			if (!Flags.IsRoomUnlocked(SurvivalModeWatchtowerRoom.RoomName))
			{
				Play("tap SurvivalModeRoom");
				Assert.True(_game.RunUntil(() => Flags.IsRoomUnlocked(SurvivalModeWatchtowerRoom.RoomName), 10f));
			}
			Play("tap SurvivalModeRoom");
			Shows("SurvivalModeMapUI_16_9(Clone)");
			Assert.True(_game.RunUntil(() => Flags.HasSeen(FTUESeenFlags.FTUExtraRedAlerts), 10f));
			BattleJobsTests.BackToHub(_game);
		}
		Assert.True(Flags.IsRoomUnlocked(SurvivalModeWatchtowerRoom.RoomName));
		Assert.False(_game.App.GetFTUEManager().IsInPostFTUEStepsAfterFTUEEndFlag());

		// Back in the hub, past the tutorial: the day's login bonus shows and is collected, and then (at the
		// next entry, if not behind it) the rate-me popup that the won battle armed; rating opens the store's
		// review page, and it never comes back.
		Shows(LoginBonuses.UIKey + "_16_9(Clone)");
		Assert.True(_game.RunUntil(() => _game.Run("screen").Contains("(Today)(Collectable)"), 10f), _game.Run("screen"));
		string today = _game.Run("screen").Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("Bonus Icon: Day ") && l.Contains("(Today)(Collectable)"));
		Play("tap \"" + today + "/iconContainer/Currency_95\"");
		Assert.True(_game.RunUntil(() => (long?)User["ProfileData"]["LoginReward"]["TimesCollectedThisMonth"] == collected + 1, 10f));
		Play("wait 1", "call " + LoginBonuses.UIKey + "_16_9(Clone) OnBack");
		if (!_game.RunUntil(() => _game.Find(RateMeUIHub.UIKey + "_16_9(Clone)") != null, 5f))
		{
			BattleJobsTests.ReenterHub(_game);
		}
		Shows(RateMeUIHub.UIKey + "_16_9(Clone)");
		Play("call rateMe_16_9(Clone) RateButtonPress", "wait 2", "call rateMe_16_9(Clone) RateButtonPress", "wait 1");
		Assert.Equal("market://details?id=com.example.game", Application.OpenedUrls.Last());
		Assert.True(_game.RunUntil(() => User["ProfileData"]["NoMoreRateMe"]?.GetValue<bool>() == true, 20f));
		BattleJobsTests.ReenterHub(_game);
		Assert.DoesNotContain("[RateMeUIHub]", _game.Run("screen"));
	}
}
