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

	/// <summary>
	/// Job 19: the wheel room's tap opens the wheel with its sectors; the free spin stops on the
	/// sector the server drew and gives its reward; then only the paid spin is offered, at its cost.
	/// </summary>
	[Fact]
	public void DailyWheelFreeSpinGivesTheDrawnSector()
	{
		Idle();
		DailySpinWatchtowerRoom room = Object.Instantiate(Resources.Load<GameObject>("Watchtower/DailySpinRoom")).GetComponent<DailySpinWatchtowerRoom>();
		room.name = room.roomName = DailySpinWatchtowerRoom.RoomName;
		room.ambientCharacterSpawnNodes = new SpawnNodePairing[0];
		room.toggleableVFX = new GameObject[0];
		room.Setup(_game.App, null);
		// The wheel's art: each sector node holds the container its reward icon goes in.
		foreach (GameObject node in Resources.Load<GameObject>("Prefabs/UI/Prefabs/UI/" + DailySpinUIHub.UIKey + "_16_9").GetComponent<DailySpinUIHub>().sectorNodes)
		{
			if (node.GetComponent<UIGrid>() == null) node.AddComponent<UIGrid>();
		}
		Assert.DoesNotContain("EXCEPTION", _game.Run("tap DailySpinRoom"));
		DailySpinUIController wheel = _game.App.GetDailySpinUIController();
		Assert.True(_game.RunUntil(() => Shown(DailySpinUIHub.UIKey) && wheel.GetSectorRewards() != null, 20f));
		Idle();
		DailySpinUIHub hub = _game.Find(DailySpinUIHub.UIKey + "_16_9(Clone)").GetComponent<DailySpinUIHub>();
		Assert.True(hub.FreeSpinButton.gameObject.activeSelf);
		Assert.Equal(8, hub.sectorNodes.Count(n => n.GetComponent<UIGrid>().transform.childCount == 1));

		long antimatter = Currency("Antimatter");
		Assert.DoesNotContain("EXCEPTION", _game.Run("call " + DailySpinUIHub.UIKey + "_16_9(Clone) FreeSpinButtonPress"));
		Assert.True(_game.RunUntil(() => wheel.GetCollectedReward() != null && hub.spinnerStopTween.to.z == wheel.GetCollectedSector() * 30f + hub.spinDegrees && !hub.spinnerStopTween.enabled, 20f));
		// The stop tween's end is wired to the icon's bounce in the screen's art.
		_game.Run("call " + DailySpinUIHub.UIKey + "_16_9(Clone) AnimateIconBounce");
		Assert.True(_game.RunUntil(() => Shown(DailySpinRewardsPopupHub.UIKey), 20f));
		int sector = wheel.GetCollectedSector();
		Assert.Equal(sector * 30f, hub.spinnerStopTween.from.z);
		Assert.Equal(wheel.GetSectorRewards()[sector].ID, wheel.GetCollectedReward().ID);
		Assert.Equal(1L, (long)User["ProfileData"]["DailySpin"]["SpinsToday"]);
		antimatter += AntimatterOf(wheel.GetCollectedReward());
		Assert.Equal(antimatter, Currency("Antimatter"));

		// No second free spin: the wheel offers the paid one, and the popup's spin-again pays it.
		Assert.False(hub.FreeSpinButton.gameObject.activeSelf);
		Assert.True(hub.SpinButton.gameObject.activeSelf);
		Assert.Equal("10", hub.SpinButton.cost.text);
		Reward free = wheel.GetCollectedReward();
		Assert.DoesNotContain("EXCEPTION", _game.Run("call " + DailySpinRewardsPopupHub.UIKey + "_16_9(Clone) SpinButtonClick"));
		Assert.True(_game.RunUntil(() => wheel.GetCollectedReward() != free, 20f));
		Assert.Equal(2L, (long)User["ProfileData"]["DailySpin"]["SpinsToday"]);
		Assert.Equal(antimatter - 10 + AntimatterOf(wheel.GetCollectedReward()), Currency("Antimatter"));
		room.Teardown();
		Object.Destroy(room.gameObject);
	}

	private static long AntimatterOf(Reward reward)
	{
		return reward.ID == "proto_currency_antimatter" ? reward.Amount : 0;
	}

	/// <summary>
	/// Job 20: the daily drip room's tap collects the full drip and its marker says it rests;
	/// tapped again while it rests, it explains the wait and gives nothing.
	/// </summary>
	[Fact]
	public void DailyDripRoomCollectsTheFullDrip()
	{
		Idle();
		DailyDripManager drip = _game.App.GetProfile().DailyDripManager;
		long heroPoints = Currency("HeroPoints");

		// The hub scene is blank art: the room is a blank placeholder, with the empty lists of
		// ambient spawn nodes and effects that the scene would serialize and its pick node.
		DailyDripWatchtowerRoom room = Object.Instantiate(Resources.Load<GameObject>("Watchtower/DailyDripRoom")).GetComponent<DailyDripWatchtowerRoom>();
		room.name = room.roomName = DailyDripWatchtowerRoom.RoomName;
		room.ambientCharacterSpawnNodes = new SpawnNodePairing[0];
		room.toggleableVFX = new GameObject[0];
		new GameObject("PickNode").transform.SetParent(room.transform);
		room.Setup(_game.App, null);
		DailyDripUIController marker = Object.FindObjectOfType<DailyDripUIController>();
		Assert.Equal("Full", marker.label.text);

		Assert.DoesNotContain("EXCEPTION", _game.Run("tap DailyDripRoom"));
		Assert.True(_game.RunUntil(() => Currency("HeroPoints") == heroPoints + drip.GetMaxCurrencyAmount() && marker.label.text == "Resting", 20f));
		Assert.NotEmpty(Object.FindObjectsOfType<FloatUpAnimation>());
		Assert.Contains(AndroidDevice.ScheduledNotifications, n => n.Contains("|dailydrip_full|"));
		Transform slot;
		Assert.True(Object.FindObjectOfType<WatchtowerUIController>().TopBarHub.TryGetCurrencyTransform("HeroPoints", out slot));
		Assert.True(_game.RunUntil(() => slot.GetComponent<ProfileDataViewCurrencyElement>()._uiTarget.label.text == Currency("HeroPoints").ToString(), 20f));

		_game.Run("tap DailyDripRoom");
		Assert.True(_game.RunUntil(() => Shown(DailyDripPopupUI.UIKey), 20f));
		_game.Run("wait 1");
		Assert.StartsWith("The drip fills again in ", Object.FindObjectOfType<DailyDripPopupUI>().Countdown.text);
		Assert.Equal(heroPoints + drip.GetMaxCurrencyAmount(), Currency("HeroPoints"));
		_game.Run("call " + DailyDripPopupUI.UIKey + "_16_9(Clone) OnBack");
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
