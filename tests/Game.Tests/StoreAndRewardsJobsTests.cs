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

	/// <summary>
	/// Job 18: the store opens from the hub; a soft-currency offer is bought; a real-money one is
	/// refused with a sign-in popup while billing is unpaid, and given for the billing receipt once paid.
	/// </summary>
	[Fact]
	public void StoreSellsASoftCurrencyOfferAndARealMoneyOneOnlyWhenPaid()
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

		CloseRewards();
		// The confirmation popup's prefab is art: laid out with its controller, as it would be.
		string aspect = AspectRatio.GetAspectRatio().ToString().Replace("r", string.Empty);
		Resources.Load<GameObject>(FileUtils.MakeFilePath("Prefabs/UI", "Prefabs/UI/" + GenericConfirmController.UIKey + aspect)).GetComponent<GenericConfirmController>();
		string signIn = _game.App.GetLocalizationManager().T("tf_android_please_login");
		Assert.True(store.PurchaseOffer(store.GetProduct("offer_antimatter_iap")));
		Assert.True(_game.RunUntil(() => Object.FindObjectsOfType<GenericConfirmController>().Any(p => p.description.text == signIn), 20f));
		Assert.Null(User["ProfileData"]["IAPOrders"]);
		PopupManager.ClosePopup(Object.FindObjectsOfType<GenericConfirmController>().First(p => p.description.text == signIn));

		AndroidDevice.BillingPaid = true;
		try
		{
			Assert.True(_game.RunUntil(() => _game.App.GetPurchaseManager().IsSetup, 10f));
			Assert.True(store.PurchaseOffer(store.GetProduct("offer_antimatter_iap")));
			Assert.True(_game.RunUntil(() => Currency("Antimatter") == antimatter - 20 + 100, 20f));
			Assert.Single((JsonArray)User["ProfileData"]["IAPOrders"]);
			Assert.True(_game.RunUntil(() => AndroidDevice.OwnedPurchases.Count == 0 && !_game.App.GetPurchaseManager().IsPurchasePending, 10f));
			CloseRewards();
		}
		finally
		{
			AndroidDevice.BillingPaid = false;
		}
	}

	/// <summary>The player closes the purchase's rewards popup (its centre button closes it).</summary>
	private void CloseRewards()
	{
		Assert.True(_game.RunUntil(() => _game.App.GetPopupManager().IsDisplayingPopup && Shown(RewardsPopupHub.UIKey), 10f));
		// Blank art: the popup is a plain UIElement; its centre button closes it.
		_game.Find(RewardsPopupHub.UIKey + "_16_9(Clone)").GetComponent<UIElement>().Close();
		Assert.True(_game.RunUntil(() => !_game.App.GetPopupManager().IsDisplayingPopup, 10f));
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

	/// <summary>
	/// Job 22: the welcome mail is read from the server's message with its rewards (type, id,
	/// amount, rank), claimed from the inbox, and its rewards given.
	/// </summary>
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
		Assert.True(welcome.IsClaimableType);
		Assert.Equal(new[] { "Currency proto_currency_matter 250 0", "Material proto_material_alloy 2 1" }, welcome.Rewards.Select(r => r.Type + " " + r.ID + " " + r.Amount + " " + r.Rank));

		long matter = Currency("Matter");
		bool? claimed = null;
		inbox.ClaimMessage(welcome, (ok, code) => claimed = ok);
		Assert.True(_game.RunUntil(() => claimed != null, 20f));

		Assert.True(claimed.Value);
		Assert.Equal(matter + 250, Currency("Matter"));
		Assert.Contains(((JsonArray)User["InventoryData"]["GearMaterials"]).OfType<JsonObject>(), m => (string)m["ID"] == "proto_material_alloy" && (long)m["RK"] == 1 && (long)m["NUM"] == 2);
		Assert.Null(User["Inbox"]["welcome"]);
	}

	/// <summary>
	/// Job 23: levelling a hero moves the training mission on, on the server, to collectable; the
	/// missions screen collects it. The sign-in of the boot finished the welcome mission.
	/// </summary>
	[Fact]
	public void MissionsScreenCollectsAMissionFinishedByPlay()
	{
		Idle();
		_game.App.GetEventManager().TriggerEvent(new ObjectEvent(MissionsUC.ShowMissionsEventName));
		Assert.True(_game.RunUntil(() => Shown(MissionsHub.UIKey), 20f));
		Assert.Equal("Collectable", (string)User["MissionData"]["mission_story_welcome"]["state"]);
		Assert.Equal("Active", (string)User["MissionData"]["mission_story_training"]["state"]);

		var items = new Dictionary<string, XpItemData> { ["proto_xpitem_small"] = new XpItemData { ProtoId = "proto_xpitem_small", TotalCount = 5, ShoppingCartCount = 1 } };
		_game.App.GetProfile().PerformApplyXPItemsToHero("hero_mystic", items, new List<Currency>(), v => { });
		Assert.True(_game.RunUntil(() => _game.App.GetProfile().MissionManager.GetMissionByProtoID("mission_story_training").State == MissionInstance.MissionState.Collectable, 20f));
		long antimatter = Currency("Antimatter");

		_game.App.GetEventManager().TriggerEvent(new ObjectEvent(MissionsUC.MissionCollectEventName, "mission_story_training"));
		Assert.True(_game.RunUntil(() => _game.App.GetProfile().MissionManager.IsMissionCompleted("mission_story_training"), 20f));

		Assert.Equal(antimatter + 30, Currency("Antimatter"));
		Assert.Contains("mission_story_training", ((JsonArray)User["MissionDataFinished"]).Select(n => (string)n));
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
	/// collector, each under the fingerprint of its schema, and decode with that schema to the event.
	/// </summary>
	[Fact]
	public void LaunchEventReachesTheAnalyticsCollector()
	{
		JsonArray schemas = (JsonArray)JsonNode.Parse(Resources.Load<TextAsset>("Data/SchemaFingerprints").text);
		foreach (string name in new[] { "applaunch", "socialauth" })
		{
			Avro.Schema schema = Avro.Schema.Parse(schemas.Single(e => (string)e["schema"]["name"] == name)["schema"].ToJsonString());
			long fingerprint = Avro.SchemaNormalization.ParsingFingerprint64(schema);
			Assert.True(_game.RunUntil(() => _game.Server.Analytics.Events.Any(e => e.Fingerprint == fingerprint), 30f), name);
			byte[] payload = _game.Server.Analytics.Events.First(e => e.Fingerprint == fingerprint).Payload;
			var read = new Avro.Generic.GenericDatumReader<Avro.Generic.GenericRecord>(schema, schema).Read(null, new Avro.IO.BinaryDecoder(new System.IO.MemoryStream(payload)));
			Assert.Equal(name, read["event_name"]);
		}
	}
}
