using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 18-23, 29 and 30 from the hub of the booted game (GameSession): the store, the daily
/// wheel, the daily drip, the login bonuses, the inbox, missions, notifications and analytics. Each
/// goes through the game's own screens and managers and checks what the server now keeps for the
/// player, or what the device was given.
/// </summary>
[Collection("Game")]
public class StoreAndRewardsJobsTests : System.IDisposable
{
	private readonly GameSession _game;

	public StoreAndRewardsJobsTests(GameSession game)
	{
		_game = game;
		Assert.True(_game.InHub(), "the game did not reach the hub");
	}

	/// <summary>Back to the hub's own screen, as the player leaves a feature, for the next test.</summary>
	public void Dispose()
	{
		Idle();
		WatchtowerState.ReturnToWatchtowerUI();
		Idle();
	}

	/// <summary>The player's state as the server keeps it.</summary>
	private JsonObject User
	{
		get { return _game.Server.Accounts.Find(_game.App.GetAlvitiaNet().TransactionEngine.Identity.AccountId).User; }
	}

	private long Currency(string type)
	{
		return (long)User["ProfileData"]["Currencies"][type];
	}

	/// <summary>Waits until the screens are done moving, as a player waits before the next tap.</summary>
	private void Idle()
	{
		Assert.True(_game.RunUntil(() => !_game.App.GetUIManager().QueueIsBusy && !_game.App.GetUIManager().IsTransitioning, 20f));
	}

	/// <summary>True once the screen of the UI key was opened (its prefab was instantiated).</summary>
	private bool Shown(string uiKey)
	{
		return _game.Find(uiKey + "_16_9(Clone)") != null;
	}

	private void Wait(float seconds)
	{
		_game.Run("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>The blank prefab of a screen, where a test lays out what its art would hold.</summary>
	private static T Art<T>(string uiKey) where T : Component
	{
		string aspect = AspectRatio.GetAspectRatio().ToString().Replace("r", string.Empty);
		return Resources.Load<GameObject>(FileUtils.MakeFilePath("Prefabs/UI", "Prefabs/UI/" + uiKey + aspect)).GetComponent<T>();
	}

	/// <summary>A serialized field of laid-out art, as the prefab would hold it.</summary>
	private static void Set(object component, string field, object value)
	{
		component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(component, value);
	}

	/// <summary>A widget of laid-out art: a child object of the art carrying it.</summary>
	private static T Widget<T>(Component art, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(art.transform);
		return go.AddComponent<T>();
	}

	/// <summary>Job 18: the store opens from the hub; a soft-currency offer is bought, a real-money one is not paid.</summary>
	[Fact]
	public void StoreSellsASoftCurrencyOfferAndLeavesTheRealMoneyOneUnpaid()
	{
		Idle();
		((WatchtowerState)_game.App.GetGameStateManager().GetCurrentState()).OpenStore(StoreProductType.Currency);
		StoreManagerV2 store = _game.App.GetStoreManagerV2();
		Assert.True(_game.RunUntil(() => Shown("store") && store.GetProduct("offer_matter_small") != null, 20f));

		Assert.Contains(store.GetActiveSpecialOffers(), o => o.id == "starter");
		long matter = Currency("Matter"), antimatter = Currency("Antimatter");
		Assert.True(store.PurchaseOffer(store.GetProduct("offer_matter_small")));
		Assert.True(_game.RunUntil(() => User["ProfileData"]["OffersPurchased"]["offer_matter_small"] != null, 20f));
		Assert.Equal(matter + 1000, Currency("Matter"));
		Assert.Equal(antimatter - 20, Currency("Antimatter"));

		store.PurchaseOffer(store.GetProduct("offer_antimatter_iap"));
		Wait(2f);
		Assert.Equal(antimatter - 20, Currency("Antimatter"));
	}

	/// <summary>Job 19: the wheel's free spin gives the reward of the sector the server drew.</summary>
	[Fact]
	public void DailyWheelFreeSpinGivesTheDrawnSector()
	{
		Idle();
		DailySpinUIHub.Show();
		DailySpinUIController wheel = _game.App.GetDailySpinUIController();
		wheel.RefreshSpinData();
		Assert.True(_game.RunUntil(() => Shown(DailySpinUIHub.UIKey) && wheel.GetSectorRewards() != null && wheel.GetSectorRewards().Count == 8, 20f));
		Assert.True(wheel.FreeSpinAvailable());

		wheel.CollectSpinReward();
		Assert.True(_game.RunUntil(() => wheel.GetCollectedReward() != null, 20f));

		Assert.Equal(1L, (long)User["ProfileData"]["DailySpin"]["SpinsToday"]);
		Assert.Equal(wheel.GetSectorRewards()[wheel.GetCollectedSector()].ID, wheel.GetCollectedReward().ID);
	}

	/// <summary>Job 20: tapping the daily drip room collects the full drip, which then rests.</summary>
	[Fact]
	public void DailyDripRoomCollectsTheFullDrip()
	{
		DailyDripManager drip = _game.App.GetProfile().DailyDripManager;
		Assert.Equal(DailyDripState.Full, drip.GetDisplayState());
		long heroPoints = Currency("HeroPoints");

		// The hub scene is blank art: the room is a blank placeholder, with the empty lists of
		// ambient spawn nodes and effects that the scene would serialize and its pick node.
		DailyDripWatchtowerRoom room = Object.Instantiate(Resources.Load<GameObject>("Watchtower/DailyDripRoom")).GetComponent<DailyDripWatchtowerRoom>();
		room.ambientCharacterSpawnNodes = new SpawnNodePairing[0];
		room.toggleableVFX = new GameObject[0];
		new GameObject("PickNode").transform.SetParent(room.transform);
		room.Setup(_game.App, null);
		room.DoClick();
		Assert.True(_game.RunUntil(() => Currency("HeroPoints") == heroPoints + drip.GetMaxCurrencyAmount(), 20f));
		Assert.True(_game.RunUntil(() => drip.GetDisplayState() == DailyDripState.InCooldown, 20f));

		// The collection floats up over the room, and the drip will say when it is full again.
		Assert.NotEmpty(Object.FindObjectsOfType<FloatUpAnimation>());
		Assert.Contains(AndroidDevice.ScheduledNotifications, n => n.Contains("|dailydrip_full|"));
		room.Teardown();
		Object.Destroy(room.gameObject);
	}

	/// <summary>Job 21: today's login bonus is collected once.</summary>
	[Fact]
	public void LoginBonusOfTheDayIsCollectedOnce()
	{
		Idle();
		LoginBonuses.Show();
		LoginRewardManager bonuses = _game.App.GetLoginRewardManager();
		bonuses.UpdateUser(null);
		Assert.True(_game.RunUntil(() => Shown(LoginBonuses.UIKey) && bonuses.CanCollectDailyLoginReward, 20f));
		int before = bonuses.TimesCollectedThisMonth;

		bool? collected = null;
		bonuses.CollectReward(ok => collected = ok);
		Assert.True(_game.RunUntil(() => collected != null, 20f));

		Assert.True(collected.Value);
		Assert.Equal(before + 1L, (long)User["ProfileData"]["LoginReward"]["TimesCollectedThisMonth"]);
		Assert.False(bonuses.CanCollectDailyLoginReward);
	}

	/// <summary>Job 22: the welcome mail is claimed from the inbox and its reward given.</summary>
	[Fact]
	public void InboxWelcomeMailIsClaimed()
	{
		Idle();
		InboxUIHub.Show(InboxTab.Mail);
		InboxManager inbox = _game.App.GetInboxManager();
		List<InboxMessage> messages = null;
		inbox.GetMessages(true, ServerTime.Now, list => messages = list, InboxManager.Sorting.Descending, InboxMessage.MessageType.ClaimableMessage);
		Assert.True(_game.RunUntil(() => messages != null, 20f));
		Assert.True(_game.RunUntil(() => Shown(InboxUIHub.UIKey), 20f));
		InboxMessage welcome = messages.Single(m => m.ID == "welcome");

		long matter = Currency("Matter");
		bool? claimed = null;
		inbox.ClaimMessage(welcome, (ok, code) => claimed = ok);
		Assert.True(_game.RunUntil(() => claimed != null, 20f));

		Assert.True(claimed.Value);
		Assert.Equal(matter + 250, Currency("Matter"));
		Assert.Null(User["Inbox"]["welcome"]);
	}

	/// <summary>
	/// Job 23: the hub's missions button opens the missions screen on the tab with a finished
	/// mission; its collect button collects it and the reward is given. An unfinished daily's
	/// button only asks for more about it, and collects nothing.
	/// </summary>
	[Fact]
	public void MissionsScreenCollectsAFinishedMission()
	{
		Idle();
		// Prefabs are art: the screen's tabs, as its prefab would hold them.
		MissionsHub art = Art<MissionsHub>(MissionsHub.UIKey);
		MissionsHub.MissionsTab[] tabs = System.Enum.GetValues(typeof(MissionsHub.MissionTabType)).Cast<MissionsHub.MissionTabType>().Select(t => new MissionsHub.MissionsTab
		{
			tabType = t, button = Widget<UIButton>(art, t + "Tab"), enabledButton = Widget<UISprite>(art, t + "On"),
			disabledButton = Widget<UISprite>(art, t + "Off"), label = Widget<UILabel>(art, t + "Label"), emptyListLocKey = "tf_missions_empty"
		}).ToArray();
		foreach (MissionsHub.MissionsTab tab in tabs)
		{
			tab.label.text = "tf_missions_tab_" + tab.tabType.ToString().ToLowerInvariant();
		}
		Set(art, "tabs", tabs);
		_game.Run("call watchtower.ui_16_9(Clone) OnTournamentsAchievementClick");
		Assert.True(_game.RunUntil(() => Shown(MissionsHub.UIKey), 20f));
		// The first visit of the run explains the dailies in a popup; the player closes it.
		if (_game.RunUntil(() => Shown(MissionsDailiesExplanationHub.UIKey), 3f))
		{
			_game.Run("call " + MissionsDailiesExplanationHub.UIKey + "_16_9(Clone) OnBack");
		}
		Idle();
		string welcome = _game.App.GetLocalizationManager().T("tf_mission_welcome_name");
		Assert.Contains("label=\"" + welcome + "\"", _game.Run("screen"));
		Assert.Contains("label=\"1/1\"", _game.Run("screen"));

		long antimatter = Currency("Antimatter");
		_game.Run("tap templateHub(Clone)/actionButton");
		Assert.True(_game.RunUntil(() => _game.App.GetProfile().MissionManager.IsMissionCompleted("mission_story_welcome"), 20f));
		Assert.Equal(antimatter + 20, Currency("Antimatter"));
		Assert.Contains("mission_story_welcome", ((JsonArray)User["MissionDataFinished"]).Select(n => (string)n));

		// An unfinished daily's button tells about it instead of collecting it.
		_game.Run("tap DailyMissionsTab");
		Assert.True(_game.RunUntil(() => _game.Run("screen").Contains("label=\"0/3\""), 10f));
		_game.Run("tap templateHub(Clone)/actionButton");
		Assert.True(_game.RunUntil(() => Shown(MissionInfoHub.UIKey), 10f));
		Assert.Equal("Active", (string)User["MissionData"]["mission_daily_battles"]["state"]);
	}

	/// <summary>Job 29: the launch scheduled the come-back and special-offer notifications and registered for push.</summary>
	[Fact]
	public void LaunchSchedulesLocalNotificationsAndRegistersForPush()
	{
		Assert.Contains(AndroidDevice.ScheduledNotifications, n => n.Contains("|comeback_2d|"));
		Assert.Contains(AndroidDevice.ScheduledNotifications, n => n.Contains("|specialoffer_expire|"));
		Assert.Equal("registered", AndroidDevice.PushRegistration);
		Assert.True(_game.RunUntil(() => _game.Server.Accounts.Find(_game.App.GetAlvitiaNet().TransactionEngine.Identity.AccountId).Devices.Count > 0, 10f));
	}

	/// <summary>
	/// Job 30: the launch event and the social sign-in event of the boot reach the analytics
	/// collector, each under its own schema's fingerprint.
	/// </summary>
	[Fact]
	public void LaunchEventReachesTheAnalyticsCollector()
	{
		long appLaunch = 5667099283280606673;
		long socialAuth = -4593696057651991511;
		Assert.True(_game.RunUntil(() => _game.Server.Analytics.Events.Any(e => e.Fingerprint == appLaunch), 30f));
		Assert.True(_game.RunUntil(() => _game.Server.Analytics.Events.Any(e => e.Fingerprint == socialAuth), 30f));
	}
}
