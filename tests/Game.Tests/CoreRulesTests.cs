using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules the other tests rest on, through the booted game: a project component on the frame loop, the
/// session NetworkManager keeps with the server, currency refill and caps on the player's profile,
/// rewards read from a server reply, and served prototypes.
/// </summary>
[Collection("Game")]
public class CoreRulesTests
{
	private readonly GameSession _game;

	public CoreRulesTests(GameSession game)
	{
		_game = game;
	}

	[Fact]
	public void CurrencyCounterRunsStartUpdateAndItsCountCoroutineOnTheFrameLoop()
	{
		string shown = 1250.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
		GameObject go = new GameObject("CoreRulesCounter");
		go.SetActive(false);
		CurrencyAnimationController counter = go.AddComponent<CurrencyAnimationController>();
		counter.Text = go.AddComponent<UILabel>();
		counter.Text.text = shown;

		go.SetActive(true); // Awake hides the label
		Assert.Equal(0f, counter.Text.alpha);
		FrameLoop.Step(); // Start shows it again
		Assert.Equal(1f, counter.Text.alpha);

		counter.test = true;
		FrameLoop.Step(); // Update replays the show: hidden, counting from 1
		Assert.False(counter.test);
		Assert.Equal(0f, counter.Text.alpha);
		Assert.Equal("1", counter.Text.text);

		FrameLoop.RunFor(1f); // the coroutine fades in and counts up to the value
		Assert.Equal(1f, counter.Text.alpha);
		Assert.Equal(shown, counter.Text.text);
		Object.Destroy(go);
	}

	[Fact]
	public void NetworkManagerIsLoggedInToTheAccountTheServerKeepsAndReportsErrorsToIt()
	{
		NetworkManager net = _game.App.GetNetworkManager();
		Assert.True(net.IsLoggedIn);
		var account = _game.Server.Accounts.Find(net.AccountID);
		Assert.Equal(account.Id, _game.App.GetProfile().GetID());
		Assert.Equal((string)account.User["ProfileData"]["Name"], _game.App.GetProfile().ProfileData.Name);

		int reported = account.ReportedErrors.Count;
		Debug.LogError("core rules: reported error");
		Assert.True(_game.RunUntil(() => account.ReportedErrors.Count > reported, 10f));
		Assert.Contains("core", (string)account.ReportedErrors[reported]["message"]);
	}

	[Fact]
	public void EnergyRefillsOverTimeUpToTheSoftMaxAndAddsStopAtTheHardMax()
	{
		Profile profile = _game.App.GetProfile();
		var account = _game.Server.Accounts.Find(profile.GetID());
		JsonObject user = (JsonObject)account.User.DeepClone();
		user["ProfileData"]["Level"] = 1;
		user["ProfileData"]["Currencies"]["Energy"] = 50;
		user["ProfileData"]["CurrenciesLastUpdate"]["Energy"] = ServerTime.Now - 900;
		profile.Load(Json.Parser.Parse(user.ToJsonString()));
		try
		{
			// Level 1: soft max 60, hard max 200; one Energy every 360 s.
			Assert.Equal(52, profile.GetCurrency(Currency.Energy));
			Assert.Equal(180, profile.GetCurrencyRechargeSeconds(Currency.Energy));

			profile.ProfileData.CurrenciesLastUpdate[Currency.Energy] = ServerTime.Now - 100000;
			Assert.Equal(60, profile.GetCurrency(Currency.Energy));

			long value;
			Assert.False(profile.TryAddCurrency(Currency.Energy, 150, out value, "test", "test", null));
			Assert.Equal(60, profile.GetCurrency(Currency.Energy));
			Assert.True(profile.TryAddCurrency(Currency.Energy, 150, out value, "test", "test", null, true));
			Assert.Equal(200, profile.GetCurrency(Currency.Energy));
			Assert.False(profile.TryDeductCurrency(Currency.Energy, 201, out value));
			Assert.True(profile.HasEnoughCurrency(Currency.Energy, 200));
		}
		finally
		{
			profile.Load(Json.Parser.Parse(account.User.ToJsonString()));
		}
	}

	[Fact]
	public void StaminaRefillsAtALevelAboveItsHardMax()
	{
		Profile profile = _game.App.GetProfile();
		var account = _game.Server.Accounts.Find(profile.GetID());
		HeroLevelCostData levels = _game.App.GetProgressionDataManager().HeroLevelCostData;
		JsonNode served = _game.Server.Content.GameData("HeroLevelCost");
		JsonObject table = (JsonObject)served.DeepClone();
		JsonArray rows = (JsonArray)table["PlayerLevel"];
		while (rows.Count < 40)
		{
			rows.Add(rows[rows.Count - 1].DeepClone()); // a 40-level table; Stamina's hard max stays 30
		}
		JsonObject user = (JsonObject)account.User.DeepClone();
		user["ProfileData"]["Level"] = 35;
		user["ProfileData"]["Currencies"]["Stamina"] = 5;
		user["ProfileData"]["CurrenciesLastUpdate"]["Stamina"] = ServerTime.Now - 3 * 1800;
		levels.ReloadData(Json.Parser.Parse(table.ToJsonString()));
		profile.Load(Json.Parser.Parse(user.ToJsonString()));
		try
		{
			Assert.Equal(10, profile.GetCurrencySoftMax(Currency.Stamina));
			Assert.Equal(8, profile.GetCurrency(Currency.Stamina));
		}
		finally
		{
			levels.ReloadData(Json.Parser.Parse(served.ToJsonString()));
			profile.Load(Json.Parser.Parse(account.User.ToJsonString()));
		}
	}

	/// <summary>
	/// The update gate: once the server's latest client version is above this build, the answers
	/// to the store opened from the hub say so, and the game shows its update popup over the store.
	/// </summary>
	[Fact]
	public void AServerWithANewerClientOutMakesTheGameShowItsUpdatePopup()
	{
		// The confirmation popup's prefab is art: laid out with its controller, as it would be.
		GameSession.Art<GenericConfirmController>(GenericConfirmController.UIKey);
		string title = _game.App.GetLocalizationManager().T("gate_softgate_title");
		_game.Server.Options.LatestClientVersion = (long.Parse(_game.App.GetBuildNumber()) + 1).ToString();
		try
		{
			UIManager ui = _game.App.GetUIManager();
			_game.RunUntil(() => !ui.QueueIsBusy && !ui.IsTransitioning, 20f);
			((WatchtowerState)_game.App.GetGameStateManager().GetCurrentState()).OpenStore(StoreProductType.Special);
			Assert.True(_game.RunUntil(() => ui.TendrilManager.Current.Id == "store" && !ui.QueueIsBusy && !ui.IsTransitioning, 20f));
			// The store screen asks for the offers as it opens (StoreHub; blank art has no screen class).
			_game.App.GetStoreManagerV2().RefreshOffers(null);
			Assert.True(_game.RunUntil(() => Object.FindObjectsOfType<GenericConfirmController>().Any(p => p.title.text == title), 20f));
			PopupManager.ClosePopup(Object.FindObjectsOfType<GenericConfirmController>().First(p => p.title.text == title));
		}
		finally
		{
			_game.Server.Options.LatestClientVersion = null;
			WatchtowerState.ReturnToWatchtowerUI();
			_game.RunUntil(() => !_game.App.GetUIManager().QueueIsBusy && !_game.App.GetUIManager().IsTransitioning, 20f);
		}
	}

	[Fact]
	public void ServedCurrencyPrototypesLoadIntoCurrencyPrototype()
	{
		ProtoDBManager protoDB = _game.App.GetProtoDB();
		Assert.True(protoDB.IsLoaded);
		Json.Value source = Json.Parser.Parse(File.ReadAllText(Path.Combine(Application.dataPath, "Data", "ProtoDB", "Currency.json")));
		int count = 0;
		source.ForeachObject((id, record) =>
		{
			CurrencyPrototype proto = CurrencyPrototype.GetCurrency(_game.App.GetCharacterAttributeIndex(), protoDB, record["type"].AsString);
			Assert.Equal(id, proto.ProtoID);
			Assert.Equal(record["spriteName"].AsString, proto.SpriteName);
			Assert.Equal(record["alwaysShowInBattlePreview"].AsBoolean, proto.AlwaysShowInBattlePreview);
			Assert.Same(proto, protoDB.GetPrototype<CurrencyPrototype>("Currency", id.ToUpperInvariant()));
			count++;
		});
		Assert.True(count > 0);
		Assert.Null(protoDB.GetPrototype<CurrencyPrototype>("Currency", "proto_currency_none"));
	}

	/// <summary>
	/// The cached live-event list is sorted as the events' comparer orders them: upcoming before open,
	/// the sooner change first, so its first entry is the one whose state changes next.
	/// </summary>
	[Fact]
	public void CampaignMapsListUpcomingEventsFirstSoonestFirst()
	{
		long now = ServerTime.Now;
		var open = new EventSelectionHelpers.CampaignMapPair { openTime = now - 100, closeTime = now + 1000 };
		var soon = new EventSelectionHelpers.CampaignMapPair { openTime = now + 50, closeTime = now + 500 };
		var later = new EventSelectionHelpers.CampaignMapPair { openTime = now + 300, closeTime = now + 900 };
		var maps = new List<EventSelectionHelpers.CampaignMapPair> { open, later, soon };
		FrameworkHelpers.StableInsertionSort(maps, new EventSelectionHelpers.CampaignMapPairComparer());
		Assert.Equal(new[] { soon, later, open }, maps);
	}
}
