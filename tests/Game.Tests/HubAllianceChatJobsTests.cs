extern alias server;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>
/// From the hub of the booted game: the alliance, chat and options tests
/// start at the hub screen's handler (the Player's own commands) and go through each screen's class
/// to what the screen shows and what the server keeps.
/// </summary>
[Collection("Game")]
public class HubAllianceChatJobsTests : IDisposable
{
	private readonly GameSession _game;

	public HubAllianceChatJobsTests(GameSession game)
	{
		_game = game;
	}

	/// <summary>Back to the hub's own screen, as the player leaves a feature, for the next test.</summary>
	public void Dispose()
	{
		Func<bool> idle = () => !_game.App.GetUIManager().QueueIsBusy && !_game.App.GetUIManager().IsTransitioning;
		_game.RunUntil(idle, 20f);
		WatchtowerState.ReturnToWatchtowerUI();
		_game.RunUntil(idle, 20f);
	}

	/// <summary>Waits until the screens are done moving, as a player waits before the next tap.</summary>
	private void Idle()
	{
		Assert.True(_game.RunUntil(() => !_game.App.GetUIManager().QueueIsBusy && !_game.App.GetUIManager().IsTransitioning, 20f), "the screens stay busy");
	}

	private string AccountId { get { return _game.App.GetAlvitiaNet().TransactionEngine.Identity.AccountId; } }

	private JsonObject ServerUser { get { return _game.Server.Accounts.Find(AccountId).User; } }

	/// <summary>Runs frames until the reply arrives (the callback sets the value).</summary>
	private T Await<T>(Func<T> value) where T : class
	{
		_game.RunUntil(() => value() != null, 20f);
		return value();
	}

	[Fact]
	public void HubIsShownAndUnlockingARoomReachesTheServer()
	{
		Assert.True(_game.InHub());
		Assert.Contains("watchtower.ui", _game.HubScreen);

		Json.Value reply = null;
		_game.App.GetProfile().UnlockWatchtowerRoom("AllianceRoom", new List<Currency>(), r => reply = r);
		Await(() => reply);
		Assert.Contains(((JsonArray)ServerUser["ProfileData"]["UnlockedRooms"]).Select(r => (string)r), r => r == "AllianceRoom");
	}

	/// <summary>Runs Player command lines, then frames until the condition holds.</summary>
	private void Do(Func<bool> until, params string[] lines)
	{
		Idle();
		BattleJobsTests.CloseHubPopups(_game);
		foreach (string line in lines)
		{
			_game.Run(line);
		}
		Assert.True(_game.RunUntil(until, 20f), "not reached after: " + string.Join(" / ", lines) + "\n" + _game.Run("screen"));
	}

	private bool OnScreen(string text) { return _game.Run("screen").Contains(text); }

	private server::GameServer.Account Player(string name)
	{
		return _game.Server.Accounts.All.First(a => a.User != null && (string)a.User["ProfileData"]["Name"] == name);
	}

	/// <summary>A transaction of the player named (another player's client, or the player's own to read the server's state).</summary>
	private JsonNode Send(server::GameServer.Account account, string controllerAction, JsonObject body = null, long at = 0)
	{
		body = body ?? new JsonObject();
		body["controller"] = controllerAction.Split('/')[0];
		body["action"] = controllerAction.Split('/')[1];
		return _game.Server.Transactions.Handle(body, account.Id, account.Token, account.Uuid, at > 0 ? at : DateTimeOffset.UtcNow.ToUnixTimeSeconds())["result"];
	}

	private server::GameServer.Account Me { get { return _game.Server.Accounts.Find(AccountId); } }

	private JsonNode MyAllianceOnServer { get { return Send(Me, "AllianceInfoController/GetAllianceHubInfo"); } }

	private string RankOnServer(string name)
	{
		JsonNode member = ((JsonArray)MyAllianceOnServer["memberList"]).FirstOrDefault(m => (string)m["UserData"]["Name"] == name);
		return member != null ? (string)member["Rank"] : null;
	}

	/// <summary>The row of the member or request list that shows the player of that name.</summary>
	private T Row<T>(string name) where T : UnityEngine.MonoBehaviour
	{
		BattleJobsTests.CloseHubPopups(_game);
		return UnityEngine.Object.FindObjectsOfType<T>().First(r => r.GetComponentsInChildren<UILabel>(true).Any(l => l.text == name));
	}

	private void Confirm(Func<bool> until)
	{
		Assert.True(_game.RunUntil(() => OnScreen("[GenericConfirmController]"), 20f));
		Do(until, "call genericconfirmation_16_9(Clone) HandleOk");
	}

	/// <summary>
	/// The hub's alliance button, for a player in none, opens the join tab with the alliances
	/// the server keeps; a search finds one, a request to it is made and cancelled; the create tab
	/// refuses an empty and a taken name and creates the alliance with the emblem picked, whose hub
	/// shows it; its leader edits the description, answers other players' requests, promotes,
	/// demotes, removes, hands over the leadership and leaves.
	/// </summary>
	[Fact]
	public void AllianceIsFoundJoinedCreatedLedAndLeft()
	{
		Do(() => OnScreen("Iron Wolves (3/30)") && OnScreen("Star Forge (1/30)"), "call watchtower.ui_16_9(Clone) OnAllianceClick");
		Do(() => OnScreen("resultsLabel"), "call AllianceJoinUI/searchLabel set_text \"Silent\"", "call AllianceJoinUI OnSearch");
		string silent = (string)Send(Me, "AllianceJoinController/Search", new JsonObject { ["searchString"] = "Silent" })["result"][0]["allianceInfo"]["id"];
		Do(() => OnScreen("pendingLabel"), "call elementGrid/AllianceJoinEntryUI OnButton");
		Assert.Equal(silent, (string)Send(Me, "AllianceJoinController/GetRecommendations")["request"][0]["allianceInfo"]["id"]);
		Do(() => !OnScreen("pendingLabel"), "call elementGrid/AllianceJoinEntryUI OnButton");
		Assert.Null(Send(Me, "AllianceJoinController/GetRecommendations")["request"]);

		Do(() => OnScreen("AllianceCreateUI"), "call watchtower.notInAlliance_16_9(Clone) SelectTab 4");
		Do(() => OnScreen("Invalid name"), "call AllianceCreateUI OnCheckNameClicked");
		_game.Run("call popup.ui.basic_16_9(Clone) OnBack");
		Do(() => OnScreen("Name taken"), "call AllianceNameInputText set_value \"iron wolves\"", "call AllianceCreateUI OnChangeInputAllianceName", "call AllianceCreateUI OnCheckNameClicked");
		_game.Run("call popup.ui.basic_16_9(Clone) OnBack");
		// Prefabs are art: the emblem picker's template holds its "Texture" widget and its button.
		AllianceEmblemPickerPopupHub picker = GameSession.Art<AllianceEmblemPickerPopupHub>(AllianceEmblemPickerPopupHub.UIKey);
		UIButton template = StoreAndRewardsJobsTests.Widget<UIButton>(picker, "Emblem");
		StoreAndRewardsJobsTests.Widget<UITexture>(template, "Texture");
		StoreAndRewardsJobsTests.Set(picker, "EmblemTemplate", template.gameObject);
		Do(() => UnityEngine.Object.FindObjectsOfType<UIButton>().Count(b => b.name == "Emblem(Clone)") == 4, "call AllianceCreateUI OnEmblemPickerClick");
		UICamera.Tap(UnityEngine.Object.FindObjectsOfType<UIButton>().Where(b => b.name == "Emblem(Clone)").ElementAt(2).gameObject);
		Do(() => !OnScreen("[AllianceEmblemPickerPopupHub]"), "call AllianceEmblemPickerPopup_16_9(Clone) Close");
		long matter = (long)ServerUser["ProfileData"]["Currencies"]["Matter"];
		Do(() => OnScreen("Found Night Owls?"), "call AllianceNameInputText set_value \"Night Owls\"", "call AllianceCreateUI OnChangeInputAllianceName",
			"call AlliancePrivacy set_value true", "call AllianceCreateUI OnChangePrivacy", "call AllianceCreateUI OnCreateAllianceClicked");
		Confirm(() => OnScreen("Night Owls is yours to lead."));
		Confirm(() => OnScreen("[AllianceHub]") && OnScreen("AllianceName  label=\"Night Owls\"") && OnScreen("1/30"));
		Assert.Equal(matter - 100, (long)ServerUser["ProfileData"]["Currencies"]["Matter"]);
		Assert.Equal("emblem_star", (string)MyAllianceOnServer["allianceInfo"]["data"]["emblem"]["icons"][0]);
		Assert.Equal("Leader", RankOnServer(MyName));

		Do(() => (string)MyAllianceOnServer["allianceInfo"]["data"]["description"] == "We fly at night",
			"call AllianceInfoUI/AllianceDescriptionInputText set_value \"We fly at night\"", "call AllianceInfoUI OnSaveDescription");

		string mine = (string)MyAllianceOnServer["allianceInfo"]["id"];
		foreach (string name in new[] { "Rook", "Tamsin", "Ossian" })
		{
			Assert.False((bool)Send(Player(name), "AllianceJoinController/MakeRequest", new JsonObject { ["allianceId"] = mine })["joined"]);
		}
		Do(() => OnScreen("Ossian"), "call watchtower.alliance_16_9(Clone) SelectTab 3");
		Row<AllianceRequestEntryHub>("Rook").OnAcceptButton();
		Row<AllianceRequestEntryHub>("Tamsin").OnAcceptButton();
		Row<AllianceRequestEntryHub>("Ossian").OnIgnoreButton();
		Assert.True(_game.RunUntil(() => RankOnServer("Rook") == "Member" && RankOnServer("Tamsin") == "Member" && (int)MyAllianceOnServer["numRequests"] == 0, 20f));
		Assert.Null(RankOnServer("Ossian"));

		Do(() => OnScreen("Tamsin"), "call watchtower.alliance_16_9(Clone) SelectTab 1");
		Row<AllianceMemberEntryHub>("Rook").OnPromoteDemote();
		Confirm(() => RankOnServer("Rook") == "Officer");
		Do(() => OnScreen("AllianceInfoUI"), "call watchtower.alliance_16_9(Clone) SelectTab 0");
		Do(() => OnScreen("rank  label=\"Officer\""), "call watchtower.alliance_16_9(Clone) SelectTab 1");
		Row<AllianceMemberEntryHub>("Rook").OnPromoteDemote();
		Confirm(() => RankOnServer("Rook") == "Member");
		Row<AllianceMemberEntryHub>("Tamsin").OnRemove();
		Confirm(() => RankOnServer("Tamsin") == null);
		Row<AllianceMemberEntryHub>("Rook").OnLeaderTransfer();
		Confirm(() => RankOnServer("Rook") == "Leader" && RankOnServer(MyName) == "Officer");

		Do(() => OnScreen("OwnerUserName  label=\"Rook\""), "call watchtower.alliance_16_9(Clone) SelectTab 0");
		Do(() => OnScreen("[GenericConfirmController]"), "call AllianceInfoUI OnLeaveAllianceClicked");
		Confirm(() => !(bool)Send(Me, "AllianceMemberController/GetUserData")["result"]["InAlliance"]);
	}

	/// <summary>
	/// The hub's alliance-missions button sends a player in no alliance to the join tab;
	/// once in one, with the personal goal reached by play, it shows the running mission with its
	/// goals and contributors as the server counts them and collects the goal's reward; the
	/// leaderboard tab ranks the alliances the server keeps; the ended mission pays its contributors and its leaderboard place.
	/// </summary>
	[Fact]
	public void AllianceMissionsShowTheRunningMissionAndTheLeaderboard()
	{
		BattleJobsTests.CloseHubPopups(_game);
		Do(() => OnScreen("Join an alliance"), "call watchtower.ui_16_9(Clone) OnAllianceMissionClick");
		Do(() => OnScreen("Star Forge (1/30)"), "call popup.ui.basic_16_9(Clone) OnClickButton");
		Row<AllianceJoinEntryHub>("Star Forge (1/30)").OnButton();
		Assert.True(_game.RunUntil(() => (bool)Send(Me, "AllianceMemberController/GetUserData")["result"]["InAlliance"], 20f));
		Do(_game.InHub, "call watchtower.notInAlliance_16_9(Clone) OnBack");
		Idle();

		// The player wins what the running mission counts (as the client sends it) until the personal
		// goal is reached. Only the mission keeps count of them: the rest of what they changed in the
		// player's state is put back (the client, with no frame run, never saw it) for the later tests.
		JsonNode mission = Send(Me, "AllianceMissionController/GetMissionInfo")["currentMission"];
		long target = (long)mission["IndividualGoals"][0]["target"];
		JsonObject kept = (JsonObject)ServerUser.DeepClone();
		for (int wins = 0; wins < 10 && (long)Send(Me, "AllianceMissionController/GetMissionInfo")["currentMission"]["IndividualGoals"][0]["progress"] < target; wins++)
		{
			WinForTheMission((string)mission["ID"] == "alliance_mission_pvp");
		}
		foreach (string key in ServerUser.Select(p => p.Key).Where(k => k != "Meta").ToList())
		{
			ServerUser[key] = kept[key]?.DeepClone();
		}
		Do(() => OnScreen("currentMissionTitleLabel  label=\"" + _game.App.GetLocalizationManager().T((string)mission["Name"]) + "\"") && OnScreen("nameLabel  label=\"Vex\""),
			"call watchtower.ui_16_9(Clone) OnAllianceMissionClick");
		Assert.Contains("personalProgressBarLabel  label=\"" + target + "/" + target + "\"", _game.Run("screen"));
		JsonNode reward = mission["IndividualGoals"][0]["rewards"][0];
		string currency = (string)reward["ID"] == Currency.MatterProto ? "Matter" : "Antimatter";
		long before = (long)ServerUser["ProfileData"]["Currencies"][currency];
		Do(() => (long)ServerUser["ProfileData"]["Currencies"][currency] == before + (long)reward["Amount"], "call AllianceMissionsTabUI OnButtonClick");
		Do(() => _game.App.GetProfile().GetCurrency(currency) == before + (long)reward["Amount"]);
		Assert.Contains("countLabel  label=\"x" + (long)reward["Amount"] + "\"", _game.Run("screen"));
		Do(() => OnScreen("Iron Wolves") && OnScreen("Star Forge") && OnScreen("Silent Order"), "call watchtower.alliance.mission_16_9(Clone) SelectTab 7");

		// When the mission has ended, its contributors are paid by rank through the inbox (the player
		// first; Vex earned nothing), with the leaderboard's first place (the only alliance that scored).
		JsonNode first = Send(Me, "AllianceMissionController/GetLeaderboardInfo")["rewards"][0][0];
		JsonNode top = Send(Me, "AllianceLeaderboardController/GetLeaderboardInfo")["leaderboardRewards"][0]["Rewards"][0];
		Send(Me, "AllianceMissionController/GetMissionInfo", null, (long)mission["EndTime"] + 1);
		JsonArray paid = (JsonArray)((JsonObject)ServerUser["Inbox"]).Single(m => m.Key.StartsWith("alliance_mission_")).Value["rewards"];
		Assert.Equal(((string)first["ID"], (long)first["Amount"]), ((string)paid[0]["ID"], (long)paid[0]["Amount"]));
		Assert.Contains(paid, r => (string)r["ID"] == (string)top["ID"] && (long)r["Amount"] == (long)top["Amount"]);
		Assert.DoesNotContain(((JsonObject)Player("Vex").User["Inbox"]), m => m.Key.StartsWith("alliance_mission_"));
		Send(Me, "AllianceMemberController/LeaveAlliance");
	}

	/// <summary>Wins, as the player's client sends it, a match of a new PvP list, or the first campaign battle.</summary>
	private void WinForTheMission(bool pvp)
	{
		string id;
		if (pvp)
		{
			Send(Me, "PvPMatchController/GetNewMatchList", new JsonObject { ["Cost"] = new JsonObject() });
			id = (string)((JsonArray)ServerUser["PvPMatchData"]["matches"]).First(m => !(bool)m["cleared"])["battleInstance"]["ID"];
			Send(Me, "PvPMatchController/StartBattle", new JsonObject { ["battleInstanceId"] = id, ["superteamIndex"] = 0, ["Cost"] = new JsonObject() });
		}
		else
		{
			id = (string)Send(Me, "BattleController/StartPvEBattle", new JsonObject { ["scriptedBattleID"] = "sb_c1_n1", ["superteamIndex"] = 0 })["battleID"];
		}
		Send(Me, "BattleController/FinishBattle", new JsonObject { ["battleInstanceID"] = id, ["battleResults"] = new JsonObject { ["conquered"] = true } });
	}

	private string MyName { get { return _game.App.GetProfile().ProfileData.Name; } }

	/// <summary>
	/// In an alliance (whose hub opens its chat channel), the hub's chat button opens the
	/// chat; a line sent comes back through the chat service into the list, an empty one adds
	/// nothing; with chat turned off in the options the button offers the options instead.
	/// </summary>
	[Fact]
	public void ChatLineComesBackIntoTheListAndChatOffOffersTheOptions()
	{
		Do(() => OnScreen("Iron Wolves (3/30)"), "call watchtower.ui_16_9(Clone) OnAllianceClick");
		Row<AllianceJoinEntryHub>("Iron Wolves (3/30)").OnButton();
		Assert.True(_game.RunUntil(() => (bool)Send(Me, "AllianceMemberController/GetUserData")["result"]["InAlliance"], 20f));
		Do(_game.InHub, "call watchtower.notInAlliance_16_9(Clone) OnBack");
		Do(() => OnScreen("[AllianceHub]"), "call watchtower.ui_16_9(Clone) OnAllianceClick");
		Do(_game.InHub, "call watchtower.alliance_16_9(Clone) OnBack");

		Do(() => OnScreen("[ChatPopup]"), "call watchtower.ui_16_9(Clone) OnChatClick");
		Assert.DoesNotContain("[tf_", _game.Run("screen"));
		Do(() => OnScreen(MyName + ":[-] Anyone up for a raid?"), "call chatHub/chatInput set_value \"Anyone up for a raid?\"", "call chatHub OnChatSubmit");
		int lines = UnityEngine.Object.FindObjectsOfType<ChatLineHub>().Length;
		_game.Run("call chatHub OnChatSubmit");
		_game.Run("wait 2");
		Assert.Equal(lines, UnityEngine.Object.FindObjectsOfType<ChatLineHub>().Length);
		Do(_game.InHub, "call chat.popup_16_9(Clone) OnBack");

		Do(() => OnScreen("[OptionsUIController]"), "call watchtower.ui_16_9(Clone) OnOptionsClick");
		Do(() => !_game.App.GetOptionsManager().GetBool(OptionsManager.ChatKey, true), "call EnableChat set_value false", "call options_16_9(Clone) OnEnableChatToggle");
		Do(() => OnScreen("Chat is off"), "call options_16_9(Clone) OnBackClicked", "call watchtower.ui_16_9(Clone) OnChatClick");
		Do(() => OnScreen("[OptionsUIController]"), "call genericconfirmation_16_9(Clone) HandleOk");
		_game.App.GetOptionsManager().SetBool(OptionsManager.ChatKey, true);
		Send(Me, "AllianceMemberController/LeaveAlliance");
	}

	/// <summary>
	/// The booted new player went from the start through the tutorial (the switch to the
	/// hub, its welcome popup, its end); at the next visit it pointed at the hub's missions button,
	/// whose tap started the first battle, won, and switched back to the hub. The server keeps each
	/// step seen, so it never runs again.
	/// </summary>
	[Fact]
	public void FtueSeenFlagIsMarkedOnTheServer()
	{
		Assert.Contains("Welcome to the watchtower", _game.TutorialScreen);
		Assert.Contains("highlight_16_9(Clone)  [UIHighlightController]", _game.TutorialHighlightScreen);
		Assert.Contains("tap Missions to fight it", _game.TutorialHighlightScreen);
		string[] steps = { "FTUEStart", "FTUEWelcome", "FTUEEnd", "FTUEFirstBattleHighlight", "FTUEBattle", "FirstBattleCompleted" };
		Assert.True(_game.RunUntil(() => steps.All(ServerUser["ProfileData"]["SeenFlags"].ToJsonString().Contains) && steps.All(_game.App.GetProfile().ProfileData.HasSeen), 20f));
		Assert.Contains("BATTLE SIM COMPLETE", _game.BootLog);
		Assert.True(_game.App.GetFTUEManager().IsFTUEComplete());
		Assert.False(_game.App.GetFTUEManager().TriggerEvent("InitPhase"));
		Assert.False(_game.App.GetFTUEManager().TriggerEvent(FTUETrigger.EnterWatchtowerTrigger));
	}

	/// <summary>Types the name into the device keyboard that the options' rename opens.</summary>
	private void Rename(string name)
	{
		_game.Run("call options_16_9(Clone) OnEditNameButtonClicked");
		UnityEngine.TouchScreenKeyboard.Current.text = name;
		UnityEngine.TouchScreenKeyboard.Current.done = true;
		_game.Run("wait 1");
	}

	/// <summary>
	/// The hub's options button opens the options; the sound toggle changes the setting the
	/// game reads; a rename reaches the server and the hub shows it, an empty name is refused. A
	/// support ticket without an e-mail is refused, with one the server keeps it; the credits list
	/// the served names; the player signed in through Google Play at the start is offered the
	/// sign-out (and cancels it); the hub's KTPlay button opens the community window, which mutes
	/// the game until it closes; the heroes' share button reaches the share sheet.
	/// </summary>
	[Fact]
	public void OptionsChangeTheSoundAndTheNameThatTheServerKeeps()
	{
		string name = MyName;
		Do(() => OnScreen("[OptionsUIController]"), "call watchtower.ui_16_9(Clone) OnOptionsClick");
		bool sound = _game.App.GetSoundManager().SoundEnabled;
		Do(() => _game.App.GetSoundManager().SoundEnabled != sound, "call soundToggle set_value " + (!sound).ToString().ToLowerInvariant(), "call options_16_9(Clone) OnSoundToggle");

		Rename("Night Flyer");
		Assert.True(_game.RunUntil(() => (string)ServerUser["ProfileData"]["Name"] == "Night Flyer", 20f));
		Rename("");
		Assert.Equal("Night Flyer", (string)ServerUser["ProfileData"]["Name"]);
		// The hub writes the name as it is entered: back from the next screen it shows the new one.
		Do(() => OnScreen("[NotInAllianceHub]"), "call options_16_9(Clone) OnBackClicked", "call watchtower.ui_16_9(Clone) OnAllianceClick");
		Do(() => OnScreen("usernameLabel  label=\"Night Flyer\""), "call watchtower.notInAlliance_16_9(Clone) OnBack");

		Do(() => OnScreen("[OptionsUIController]"), "call watchtower.ui_16_9(Clone) OnOptionsClick");
		Rename(name);
		_game.Run("call soundToggle set_value " + sound.ToString().ToLowerInvariant());
		Do(() => (string)ServerUser["ProfileData"]["Name"] == name, "call options_16_9(Clone) OnSoundToggle", "call options_16_9(Clone) OnBackClicked");

		Do(() => OnScreen("[OptionsUIController]"), "call watchtower.ui_16_9(Clone) OnOptionsClick");
		Do(() => OnScreen("[CustomerServiceController]"), "call options_16_9(Clone) OnSupportClicked");
		Do(() => OnScreen("Please enter a valid e-mail address."), "call customerservice_16_9(Clone) OnSubmitClicked");
		Do(() => !OnScreen("[BasicPopupHub]") && OnScreen("[CustomerServiceController]"), "call popup.ui.basic_16_9(Clone) OnClickButton");
		Do(() => OnScreen("Your ticket was sent."), "wait 1", "call EmailText set_text player@example.com", "call DescriptionText set_text \"The store did not open.\"", "call customerservice_16_9(Clone) OnSubmitClicked");
		JsonObject ticket = _game.Server.Transactions.SupportTickets(AccountId).Single();
		Assert.Equal(new[] { "player@example.com", "The store did not open.", "1289" }, new[] { (string)ticket["email"], (string)ticket["issue"], (string)ticket["language"] });
		Do(() => !OnScreen("[CustomerServiceController]"), "call popup.ui.basic_16_9(Clone) OnClickButton");

		// Art: a credits row holds two name labels.
		UnityEngine.Transform row = GameSession.Art<CreditsUIHub>(CreditsUIHub.UIKey).itemTemplate.transform;
		for (int i = row.childCount; i < 2; i++)
		{
			new UnityEngine.GameObject("name" + i).AddComponent<UILabel>().transform.SetParent(row);
		}
		Do(() => OnScreen("[OptionsUIController]"), "call watchtower.ui_16_9(Clone) OnOptionsClick");
		Do(() => OnScreen("label=\"Games Maintainers\"") && OnScreen("label=\"Content\""), "call options_16_9(Clone) OnAboutClicked");
		Do(() => OnScreen("Signed in with Google Play"), "call credits_16_9(Clone) OnCloseClick");
		Do(() => OnScreen("Sign out of Google Play?"), "call options_16_9(Clone) OnGooglePlayButtonClicked");
		Do(() => !OnScreen("[GenericConfirmController]"), "call genericconfirmation_16_9(Clone) HandleCancel", "call options_16_9(Clone) OnBackClicked");
		Assert.True(GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated());
		// Signed out, the game relaunches through its boot, where Play Games asks for the account again;
		// declined, the hub is reached signed out, and the hub's name signs in (and relaunches) again.
		string account = AccountId;
		UnityEngine.GameObject hub = _game.Find("watchtower.ui_16_9(Clone)");
		Do(() => OnScreen("[OptionsUIController]"), "call watchtower.ui_16_9(Clone) OnOptionsClick");
		Do(() => OnScreen("Sign out of Google Play?"), "call options_16_9(Clone) OnGooglePlayButtonClicked");
		_game.Run("call genericconfirmation_16_9(Clone) HandleOk");
		Assert.True(_game.RunUntil(() => _game.Find("PlayGamesSignIn") != null, 60f));
		Do(() => OnScreen("Sign-in failed"), "call PlayGamesSignIn OnCancel");
		_game.Run("call genericconfirmation_16_9(Clone) HandleCancel");
		Assert.True(_game.RunUntil(() => _game.InHub() && _game.Find("watchtower.ui_16_9(Clone)") != hub, 60f));
		Do(() => OnScreen("[OptionsUIController]") && !OnScreen("Signed in with Google Play"), "call watchtower.ui_16_9(Clone) OnOptionsClick");
		hub = _game.Find("watchtower.ui_16_9(Clone)");
		Do(() => _game.Find("PlayGamesSignIn") != null, "call options_16_9(Clone) OnBackClicked", "call watchtower.ui_16_9(Clone) OnUserNameClick");
		_game.Run("call PlayGamesSignIn OnSignIn");
		Assert.True(_game.RunUntil(() => _game.InHub() && _game.Find("watchtower.ui_16_9(Clone)") != hub, 60f));
		Assert.True(GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated());
		Assert.Equal(account, AccountId);
		// Signed out, the achievements' social platform starts Play Games' sign-in and reports its answer.
		GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
		bool signedIn = false;
		SocialPlatformManagerFactory.CreateSocialPlatformManager().Authenticate(null, ok => signedIn = ok);
		Do(() => signedIn, "call PlayGamesSignIn OnSignIn");

		sound = _game.App.GetSoundManager().SoundEnabled;
		Do(() => KTPlay.IsShowing && !_game.App.GetSoundManager().SoundEnabled, "call watchtower.ui_16_9(Clone) OnPressKTPlay");
		KTPlay.Dismiss();
		Assert.Equal(sound, _game.App.GetSoundManager().SoundEnabled);
		Do(() => OnScreen("NativeShareButton(Clone)"), "call watchtower.ui_16_9(Clone) OnHeroesClick");
		Do(() => _game.Find("NativeShareButton(Clone)").GetComponent<NativeShare>().Shared.Count == 1, "call NativeShareButton(Clone) OnShareClicked");
	}

	/// <summary>The options' quality button moves to the next supported quality, which QualitySettingsManager applies to the scene.</summary>
	[Fact]
	public void OptionsQualityIsAppliedToTheScene()
	{
		QualitySettingsManager quality = _game.App.GetQualitySettingsManager();
		string before = quality.QualitySettingsLevel;
		Do(() => OnScreen("[OptionsUIController]"), "call watchtower.ui_16_9(Clone) OnOptionsClick");
		Do(() => quality.QualitySettingsLevel != before, "call options_16_9(Clone) OnQualityClicked");
		Assert.Contains(quality.QualitySettingsLevel, quality.GetSupportedQualityLevels());
		Assert.Equal(quality.GetCurrentQualitySetting().ShaderLOD, UnityEngine.Shader.globalMaximumLOD);
		Do(() => true, "call options_16_9(Clone) OnBackClicked");
	}

	[Fact]
	public void FpsCounterOverlayIsShown()
	{
		Assert.Contains("fps.counter", _game.Run("screen"));
	}
}
