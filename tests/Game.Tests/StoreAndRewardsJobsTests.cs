using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// From the hub of the booted game (GameSession): the store, the daily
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

	/// <summary>A serialized field of laid-out art, as the prefab would hold it.</summary>
	internal static void Set(object component, string field, object value)
	{
		component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(component, value);
	}

	/// <summary>A blank piece of art carrying the component, placed under laid-out art.</summary>
	private static T Blank<T>(string name, Component parent) where T : Component
	{
		T blank = Resources.Load<GameObject>("Art/" + name).GetComponent<T>();
		blank.transform.SetParent(parent.transform);
		return blank;
	}

	/// <summary>A widget of laid-out art: a child object of the art carrying it.</summary>
	internal static T Widget<T>(Component art, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(art.transform);
		return go.AddComponent<T>();
	}

	/// <summary>
	/// The hub's store button opens the store on its special offers (the starter offer); the
	/// currency tab lists the served offers with their prices; a soft-currency offer is bought (the
	/// top bar and the server show the new amounts); one the player cannot afford is refused with the
	/// code's popup; a real-money one goes to the billing stand-in, which answers unpaid, and nothing
	/// is given, and with billing set paid it is given for the billing receipt. The hub's special-offer button shows the starter offer (three days from the player's
	/// arrival) and its time left.
	/// </summary>
	[Fact]
	public void StoreSellsASoftCurrencyOfferAndARealMoneyOneOnlyWhenPaid()
	{
		Idle();
		LayOutStore();
		_game.Run("call watchtower.ui_16_9(Clone) OnShopClick");
		Assert.True(_game.RunUntil(() => _game.Run("screen").Contains("title  label=\"" + T("tf_offer_starter_special") + "\""), 20f));
		Assert.Contains("purchaseLimitLabel  label=\"1 of 1 left\"", _game.Run("screen"));
		_game.Run("call CurrencyButtonTab HandleClick");
		Assert.True(_game.RunUntil(() => _game.Find("CurrencyTab/cardGrid/Container 0 (Regular)/Card2") != null, 10f));
		string screen = _game.Run("screen");
		Assert.Contains("title  label=\"" + T("tf_offer_matter_small") + "\"", screen);
		Assert.Contains("title  label=\"" + T("tf_offer_antimatter_iap") + "\"", screen);
		Assert.Contains("cost  label=\"20\"", screen);
		Assert.Contains("cost  label=\"500\"", screen);

		// The small matter offer (the third card) is bought for 20 antimatter.
		long matter = Currency("Matter"), antimatter = Currency("Antimatter");
		_game.Run("call \"Container 0 (Regular)/Card2\" OnPurchaseClicked");
		Assert.True(_game.RunUntil(() => Shown("genericpurchase"), 10f));
		_game.Run("call " + "genericpurchase" + "_16_9(Clone) HandleOk");
		Assert.True(_game.RunUntil(() => Shown(RewardsPopupHub.UIKey), 20f));
		Assert.Equal(matter + 1000, Currency("Matter"));
		Assert.Equal(antimatter - 20, Currency("Antimatter"));
		// The top bar (the currency tab names matter and antimatter) shows the new amounts.
		Assert.True(_game.RunUntil(() => _game.Run("screen").Contains("label  label=\"" + (matter + 1000).ToString("#,0", System.Globalization.CultureInfo.InvariantCulture) + "\""), 10f));
		Assert.Contains("label  label=\"" + (antimatter - 20).ToString("#,0", System.Globalization.CultureInfo.InvariantCulture) + "\"", _game.Run("screen"));
		Idle();
		_game.Run("tap " + RewardsPopupHub.UIKey + "_16_9(Clone)/centerButton");
		Assert.True(_game.RunUntil(() => !Shown(RewardsPopupHub.UIKey), 10f));

		// The matter vault (the first card) costs more antimatter than the player has.
		_game.Run("call \"Container 0 (Regular)/Card0\" OnPurchaseClicked");
		Assert.True(_game.RunUntil(() => _game.Run("screen").Contains("title  label=\"" + T("tf_insufficient_currency_title", "0", T("tf_currency_Antimatter")) + "\""), 10f));
		Assert.False(Shown("genericpurchase"));
		Idle();
		_game.Run("call popup.ui.basic_16_9(Clone) OnBack");
		Assert.True(_game.RunUntil(() => !Shown("popup.ui.basic"), 10f));

		// The antimatter pouch (the second card) is paid for real money: billing answers unpaid.
		_game.Run("call \"Container 0 (Regular)/Card1\" OnPurchaseClicked");
		Assert.True(_game.RunUntil(() => Shown("genericpurchase"), 10f));
		_game.Run("call " + "genericpurchase" + "_16_9(Clone) HandleOk");
		Assert.True(_game.RunUntil(() => _game.Run("screen").Contains("description  label=\"" + T("tf_android_please_login") + "\""), 20f));
		Assert.Contains("title  label=\"" + T("tf_purchase_failed") + "\"", _game.Run("screen"));
		Assert.Equal(antimatter - 20, Currency("Antimatter"));
		Assert.Null(User["ProfileData"]["OffersPurchased"]["offer_antimatter_iap"]);
		Idle();
		_game.Run("call " + GenericConfirmController.UIKey + "_16_9(Clone) OnBack");
		Assert.True(_game.RunUntil(() => !Shown(GenericConfirmController.UIKey), 10f));

		// With billing paid (a test's own setting), the pouch is given for the billing receipt.
		AndroidDevice.BillingPaid = true;
		try
		{
			Assert.True(_game.RunUntil(() => _game.App.GetPurchaseManager().IsSetup, 10f));
			_game.Run("call \"Container 0 (Regular)/Card1\" OnPurchaseClicked");
			Assert.True(_game.RunUntil(() => Shown("genericpurchase"), 10f));
			_game.Run("call genericpurchase_16_9(Clone) HandleOk");
			Assert.True(_game.RunUntil(() => Currency("Antimatter") == antimatter - 20 + 100, 20f));
			Assert.Single((JsonArray)User["ProfileData"]["IAPOrders"]);
			Assert.True(_game.RunUntil(() => AndroidDevice.OwnedPurchases.Count == 0 && !_game.App.GetPurchaseManager().IsPurchasePending, 10f));
			Assert.True(_game.RunUntil(() => Shown(RewardsPopupHub.UIKey), 10f));
			Idle();
			_game.Run("tap " + RewardsPopupHub.UIKey + "_16_9(Clone)/centerButton");
			Assert.True(_game.RunUntil(() => !Shown(RewardsPopupHub.UIKey), 10f));
		}
		finally
		{
			AndroidDevice.BillingPaid = false;
		}

		// The hub's special-offer button shows the starter offer and its time left.
		Idle();
		_game.Run("call store_16_9(Clone) OnBack");
		Assert.True(_game.RunUntil(() => _game.Find("watchtower.ui_16_9(Clone)") != null, 10f));
		_game.Run("wait 1");
		BattleJobsTests.CloseHubPopups(_game);
		_game.Run("call watchtower.ui_16_9(Clone) OnSpecialOfferClick");
		string popup = SpecialOfferUIController.UIKey + "_16_9(Clone)";
		Assert.True(_game.RunUntil(() => _game.Find(popup + "/SpecialTab/cardGrid/Container 0 (Featured)/Card0/title") != null, 20f));
		Assert.Equal(T("tf_offer_starter_special"), _game.Find(popup + "/SpecialTab/cardGrid/Container 0 (Featured)/Card0/title").GetComponent<UILabel>().text);
		string timeLeft = _game.Find(popup + "/timerLabel").GetComponent<UILabel>().text;
		Assert.Matches("^2d 2[23]h$", timeLeft);
		Assert.Equal(_game.Find("specialOfferTimerLabel").GetComponent<UILabel>().text, timeLeft);
		_game.Run("call " + popup + " OnBackClicked");
		Assert.True(_game.RunUntil(() => _game.Find(popup) == null, 10f));
	}

	private string T(string key, params string[] args)
	{
		return _game.App.GetLocalizationManager().T(key, args);
	}

	/// <summary>
	/// The store's tabs (special offers, currency) and their buttons, and the special-offer popup's
	/// tab, as their prefabs would hold them (prefabs are art).
	/// </summary>
	private static void LayOutStore()
	{
		StoreHub store = GameSession.Art<StoreHub>("store");
		if (store.transform.Find("CurrencyTab") != null)
		{
			return;
		}
		foreach (StoreProductType type in new[] { StoreProductType.Special, StoreProductType.Currency })
		{
			StoreTab(type, store);
			ButtonTab button = Blank<ButtonTab>(type + "ButtonTab", store);
			Set(button, "storeProductType", type);
			Set(button, "visibleName", "tf_store_tab_" + type.ToString().ToLowerInvariant());
			Object.DestroyImmediate(button.transform.Find("store").gameObject);
			Set(button, "store", store);
		}
		SpecialOfferUIController offers = GameSession.Art<SpecialOfferUIController>(SpecialOfferUIController.UIKey);
		Object.DestroyImmediate(offers.tab.gameObject);
		offers.tab = StoreTab(StoreProductType.Special, offers);
	}

	/// <summary>A store tab of one product type: no refresh section, three cards a row, matter and antimatter in the top bar.</summary>
	private static StoreTabHub StoreTab(StoreProductType type, Component parent)
	{
		StoreTabHub tab = Blank<StoreTabHub>(parent.name + type + "Tab", parent);
		tab.name = type + "Tab";
		Set(tab, "storeProductType", type);
		Set(tab, "visibleName", "tf_store_tab_" + type.ToString().ToLowerInvariant());
		Set(tab, "topBarCurrency", new List<string> { "Matter", "Antimatter" });
		Object.DestroyImmediate(tab.transform.Find("RefreshSection").gameObject);
		StoreCellManager cells = tab.GetComponentInChildren<StoreCellManager>(true);
		foreach (string prefab in new[] { "featuredOffersPrefab", "regularOffersPrefab" })
		{
			StoreCellContainer container = (StoreCellContainer)typeof(StoreCellManager).GetField(prefab, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(cells);
			List<StoreCardHub> cards = Enumerable.Range(0, 3).Select(i => Blank<StoreCardHub>(parent.name + type + prefab + i, container)).ToList();
			cards.ForEach(card => card.name = "Card" + cards.IndexOf(card));
			Set(container, "cards", cards);
		}
		return tab;
	}

	/// <summary>
	/// The wheel room's tap opens the wheel with its sectors; the free spin stops on the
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
	/// The daily drip room's tap collects the full drip and its marker says it rests;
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

	/// <summary>
	/// The login bonuses, on the inbox's login-bonus tab from the hub's inbox button (the hub
	/// shows them by itself once the tutorial is over), list the month's rewards; a tap on another
	/// day gives nothing, today's is collected once, and a second tap on it is refused.
	/// </summary>
	[Fact]
	public void LoginBonusOfTheDayIsCollectedOnce()
	{
		Idle();
		LayOutInbox();
		_game.Run("call watchtower.ui_16_9(Clone) OnInboxClick");
		Assert.True(_game.RunUntil(() => Shown(InboxUIHub.UIKey), 20f));
		Idle();
		_game.Run("tap tabs[1]");
		Assert.True(_game.RunUntil(() => _game.Find("Bonus Icon: Day 1 (Today)(Collectable)") != null, 10f));
		Assert.Contains("Bonus Icon: Day 7 ", _game.Run("screen"));
		long matter = Currency("Matter");

		_game.Run("tap \"Bonus Icon: Day 2 /iconContainer/Currency_95\"");
		_game.Run("tap \"Bonus Icon: Day 1 (Today)(Collectable)/iconContainer/Currency_95\"");
		Assert.True(_game.RunUntil(() => (long?)User["ProfileData"]["LoginReward"]["TimesCollectedThisMonth"] == 1L, 10f));
		Assert.Equal(matter + 100, Currency("Matter"));

		_game.Run("tap \"Bonus Icon: Day 1 (Today)(Collectable)/iconContainer/Currency_95\"");
		Wait(1f);
		Assert.Equal(1L, (long)User["ProfileData"]["LoginReward"]["TimesCollectedThisMonth"]);
		Assert.Equal(matter + 100, Currency("Matter"));
		LeaveInbox();
	}

	/// <summary>
	/// The hub's inbox button opens the inbox on the mail tab, which lists the welcome mail;
	/// it opens in the detail, its button claims it and the reward is given, and a second tap claims
	/// nothing more. The login-bonus tab shows the month's bonuses.
	/// </summary>
	[Fact]
	public void InboxWelcomeMailIsClaimed()
	{
		Idle();
		LayOutInbox();
		_game.Run("call watchtower.ui_16_9(Clone) OnInboxClick");
		string subject = _game.App.GetLocalizationManager().T("tf_inbox_welcome_title");
		Assert.True(_game.RunUntil(() => _game.Run("screen").Contains("label=\"" + subject + "\""), 20f));

		Assert.Contains("label=\"" + _game.App.GetLocalizationManager().T("tf_inbox_tips_title") + "\"", _game.Run("screen"));

		// The welcome mail (listed first) opens in the detail, with its text, rewards and claim button.
		_game.Run("call itemTemplate(Clone) OnClicked");
		string body = _game.App.GetLocalizationManager().T("tf_inbox_welcome_body");
		Assert.True(_game.RunUntil(() => _game.Run("screen").Contains("label=\"" + body + "\""), 10f));
		Assert.Contains("countLabel  label=\"x250\"", _game.Run("screen"));
		long matter = Currency("Matter");
		_game.Run("call detail OnClickedGoButton");
		Assert.True(_game.RunUntil(() => Shown(RewardsPopupHub.UIKey), 10f));
		Assert.Equal(matter + 250, Currency("Matter"));
		Assert.Contains(((JsonArray)User["InventoryData"]["GearMaterials"]).OfType<JsonObject>(), m => (string)m["ID"] == "proto_material_alloy" && (long)m["RK"] == 1 && (long)m["NUM"] == 2);
		Assert.Null(User["Inbox"]["welcome"]);
		Assert.Contains(((JsonArray)User["InventoryData"]["GearMaterials"]).OfType<JsonObject>(), m => (string)m["ID"] == "proto_material_alloy" && (long)m["RK"] == 1 && (long)m["NUM"] == 2);
		Idle();
		_game.Run("tap " + RewardsPopupHub.UIKey + "_16_9(Clone)/centerButton");
		Assert.True(_game.RunUntil(() => !Shown(RewardsPopupHub.UIKey), 10f));

		// A second tap on the claimed mail's button claims nothing more.
		_game.Run("call detail OnClickedGoButton");
		Wait(1f);
		Assert.Equal(matter + 250, Currency("Matter"));

		// The login-bonus tab shows the month's bonuses.
		_game.Run("tap tabs[1]");
		Assert.True(_game.RunUntil(() => _game.Run("screen").Contains("countLabel  label=\"x100\""), 10f));
		LeaveInbox();
	}

	/// <summary>The player leaves the inbox with its back button, back to the hub.</summary>
	private void LeaveInbox()
	{
		Idle();
		_game.Run("call " + InboxUIHub.UIKey + "_16_9(Clone) OnBack");
		Assert.True(_game.RunUntil(() => _game.Find("watchtower.ui_16_9(Clone)") != null, 10f));
	}

	/// <summary>The inbox's mail and login-bonus tabs, as its prefab would hold them (prefabs are art).</summary>
	private static void LayOutInbox()
	{
		InboxTabGroup group = GameSession.Art<InboxUIHub>(InboxUIHub.UIKey).GetComponentInChildren<InboxTabGroup>(true);
		if (group.transform.Find("tabs[1]/InboxLoginBonuses") != null)
		{
			return;
		}
		InboxTabHub[] tabs = group.GetComponentsInChildren<InboxTabHub>(true);
		InboxItemCollectionHub mail = Blank<InboxItemCollectionHub>("InboxMail", tabs[0]);
		Object.DestroyImmediate(mail.transform.Find("feedHub").gameObject);
		Set(mail, "feedHub", Blank<InboxItemFeedHub>("InboxMailFeed", mail));
		Set(tabs[0], "content", mail);
		Set(tabs[1], "type", InboxTab.__LoginBonuses);
		Set(tabs[1], "content", Blank<InboxLoginBonusesHub>("InboxLoginBonuses", tabs[1]));
		Set(group, "tabs", tabs.Take(2).ToArray());
	}

	/// <summary>Prefabs are art: the missions screen's tabs, as its prefab would hold them (laid out once).</summary>
	internal static void MissionsTabs()
	{
		MissionsHub art = GameSession.Art<MissionsHub>(MissionsHub.UIKey);
		if (((System.Array)typeof(MissionsHub).GetField("tabs", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(art))?.Length > 0)
		{
			return;
		}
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
	}

	/// <summary>
	/// The hub's missions button opens the missions screen on the tab with a finished
	/// mission; its collect button collects it and the reward is given. An unfinished daily is
	/// listed in progress; its button opens its info, and it stays in progress on the server.
	/// </summary>
	[Fact]
	public void MissionsScreenCollectsAMissionFinishedByPlay()
	{
		Idle();
		MissionsTabs();
		_game.Run("call watchtower.ui_16_9(Clone) OnTournamentsAchievementClick");
		Assert.True(_game.RunUntil(() => Shown(MissionsHub.UIKey), 20f));
		// The first visit explains the dailies in a popup; the player closes it.
		Assert.True(_game.RunUntil(() => Shown(MissionsDailiesExplanationHub.UIKey) || _game.Find("genericerror_16_9(Clone)") != null, 10f));
		_game.Run("wait 1");
		BattleJobsTests.CloseHubPopups(_game);
		Assert.True(_game.RunUntil(() => Shown(MissionsDailiesExplanationHub.UIKey), 10f));
		Idle();
		_game.Run("call " + MissionsDailiesExplanationHub.UIKey + "_16_9(Clone) OnBack");
		Assert.True(_game.RunUntil(() => !Shown(MissionsDailiesExplanationHub.UIKey), 10f));
		Idle();
		string welcome = _game.App.GetLocalizationManager().T("tf_mission_welcome_name");
		Assert.Contains("label=\"" + welcome + "\"", _game.Run("screen"));
		Assert.Contains("label=\"1/1\"", _game.Run("screen"));

		long antimatter = Currency("Antimatter");
		_game.Run("tap templateHub(Clone)/actionButton");
		Assert.True(_game.RunUntil(() => _game.App.GetProfile().MissionManager.IsMissionCompleted("mission_story_welcome"), 20f));
		Assert.Equal(antimatter + 20, Currency("Antimatter"));
		Assert.Contains("mission_story_welcome", ((JsonArray)User["MissionDataFinished"]).Select(n => (string)n));
		Assert.True(_game.RunUntil(() => _game.Run("screen").Contains("titleLabel  label=\"Mission complete\""), 10f));

		// An unfinished daily is listed in progress, with no collect button.
		_game.Run("tap DailyMissionsTab");
		Assert.True(_game.RunUntil(() => _game.Run("screen").Contains("label=\"0/3\""), 10f));
		Assert.Contains("actionButtonLabel  label=\"" + _game.App.GetLocalizationManager().T("tf_achievement_in_progress_label") + "\"", _game.Run("screen"));
		// Its button opens the mission's info instead of collecting it.
		antimatter = Currency("Antimatter");
		_game.Run("tap templateHub(Clone)/actionButton");
		Assert.True(_game.RunUntil(() => Shown(MissionInfoHub.UIKey), 10f));
		Assert.Equal("Active", (string)User["MissionData"]["mission_daily_battles"]["state"]);
		Assert.Equal(antimatter, Currency("Antimatter"));
		Idle();
		_game.Run("call " + MissionInfoHub.UIKey + "_16_9(Clone) OnBack");
	}

	/// <summary>The launch scheduled the come-back and special-offer notifications and registered for push.</summary>
	[Fact]
	public void LaunchSchedulesLocalNotificationsAndRegistersForPush()
	{
		Assert.Contains(AndroidDevice.ScheduledNotifications, n => n.Contains("|comeback_2d|"));
		// The message is the body, under no subtitle ("id|seconds|title|subtitle|body|tag|broadcastId").
		string[] comeback = AndroidDevice.ScheduledNotifications.First(n => n.Contains("|comeback_2d|")).Split('|');
		Assert.Equal(new[] { "", _game.App.GetLocalizationManager().T("tf_localnotif_comeback_body") }, comeback.Skip(3).Take(2));
		Assert.Contains(AndroidDevice.ScheduledNotifications, n => n.Contains("|specialoffer_expire|"));
		Assert.Equal("registered", AndroidDevice.PushRegistration);
		Assert.True(_game.RunUntil(() => _game.Server.Accounts.Find(_game.App.GetAlvitiaNet().TransactionEngine.Identity.AccountId).Devices.Count > 0, 10f));
	}

	/// <summary>
	/// The launch event and the social sign-in event of the boot reach the analytics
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
