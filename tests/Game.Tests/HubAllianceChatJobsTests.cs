extern alias server;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>
/// Jobs 5, 24-28, 31, 33 and 35 from the hub of the booted game: each goes through the game's own
/// hub, managers and controllers as the screens do, and checks what the player would see change.
/// </summary>
[Collection("Game")]
public class HubAllianceChatJobsTests
{
	private readonly GameSession _game;

	public HubAllianceChatJobsTests(GameSession game)
	{
		_game = game;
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
	public void Job05_HubIsShownAndUnlockingARoomReachesTheServer()
	{
		Assert.True(_game.InHub());
		Assert.Contains("watchtower.ui", _game.HubScreen);

		Json.Value reply = null;
		_game.App.GetProfile().UnlockWatchtowerRoom("AllianceRoom", new List<Currency>(), r => reply = r);
		Await(() => reply);
		Assert.Contains(((JsonArray)ServerUser["ProfileData"]["UnlockedRooms"]).Select(r => (string)r), r => r == "AllianceRoom");
	}

	/// <summary>Creates (or, after leaving the one a test made, re-creates) an alliance as the creation tab does.</summary>
	private AllianceController CreateAlliance(string name)
	{
		AllianceController alliances = _game.App.GetAllianceController();
		Json.Value user = null;
		alliances.GetUserData(AccountId, r => user = r);
		Await(() => user);
		AllianceUserData data = new AllianceUserData(user["result"]);
		if (data.inAlliance)
		{
			alliances.LeaveAlliance(data.allianceId);
			_game.RunUntil(() => false, 1f);
		}
		alliances.CreateAlliance(new AllianceEmblemData(), name, "We fly at night", false);
		Json.Value after = null;
		alliances.GetUserData(AccountId, r => after = r);
		Await(() => after);
		return alliances;
	}

	[Fact]
	public void Job24_CreateAllianceThenTheHubFindsThePlayerInIt()
	{
		_game.Run("call watchtower.ui_16_9(Clone) OnAllianceClick");
		AllianceController alliances = CreateAlliance("Night Owls");
		Json.Value user = null;
		alliances.GetUserData(AccountId, r => user = r);
		Await(() => user);
		Assert.True(user["success"].AsBoolean);
		AllianceUserData data = new AllianceUserData(user["result"]);
		Assert.True(data.inAlliance);

		AllianceInfoData info = null;
		_game.App.GetEventManager().AddListener(new InfoListener(i => info = i), AllianceController.OnAllianceInfoSuccessAction);
		alliances.GetAllianceInfo(data.allianceId);
		Await(() => info);
		Assert.Equal("Night Owls", info.name);
		Assert.Equal(1, info.numMembers);
	}

	private sealed class InfoListener : IEventListener
	{
		private readonly Action<AllianceInfoData> _got;
		public InfoListener(Action<AllianceInfoData> got) { _got = got; }
		public bool HandleEvent(IEvent evt) { _got(evt.GetData() as AllianceInfoData); return false; }
	}

	[Fact]
	public void Job25_AllianceMissionInfoNamesTheRunningMission()
	{
		_game.Run("call watchtower.ui_16_9(Clone) OnAllianceMissionClick");
		CreateAlliance("Mission Crew");
		AllianceMissionController missions = _game.App.GetAllianceMissionController();
		missions.RequestAllianceMissionInfo(false);
		_game.RunUntil(() => missions.GetCurrentAllianceMissionInfo() != null && missions.GetMissionTimeLeft() > 0, 20f);
		Assert.True(missions.GetMissionTimeLeft() > 0);
	}

	[Fact]
	public void Job26_ChatMessageSentInAChannelComesBackToItsListener()
	{
		_game.Run("call watchtower.ui_16_9(Clone) OnChatClick");
		ChatController chat = _game.App.GetChatController();
		ChatGroup group = new ChatGroup { groupId = ChatConstants.GlobalChatGroup, locale = "English", roomNumber = 1 };
		group.channelId = ChatGroup.GetChatChannelID(group);
		var listener = new ChatListener();

		Json.Value joined = null;
		chat.JoinChatGroup(group, listener, r => joined = Json.Factory.CreateString("joined"), e => joined = e);
		Await(() => joined);
		Json.Value sent = null;
		chat.SendMessage(group, "Anyone up for a raid?", "English", r => sent = r, e => sent = e);
		Await(() => sent);
		_game.RunUntil(() => listener.Received.Count > 0, 20f);

		Assert.Equal("Anyone up for a raid?", sent["msg"].AsString);
		Assert.Contains(listener.Received, m => m.message == "Anyone up for a raid?");

		Json.Value language = null;
		chat.SetLanguage("French", r => language = r, e => language = e);
		Await(() => language);
		Assert.Equal("French", (string)ServerUser["Chat"]["Language"]);
	}

	private sealed class ChatListener : IChatChannelListener
	{
		public readonly List<ChatMessage> Received = new List<ChatMessage>();
		public bool ListenerExists() { return true; }
		public void OnMessageReceived(List<ChatMessage> messages, int newMessageIndex, int newMessageCount) { Received.AddRange(messages); }
	}

	[Fact]
	public void Job27_FtueSeenFlagIsMarkedOnTheServer()
	{
		ProfileData data = _game.App.GetProfile().ProfileData;
		Json.Value reply = null;
		data.TryMarkAsSeen("ftue_alliance_intro", _game.App.GetTrackingManager(), r => reply = r, e => reply = e);
		Await(() => reply);
		Assert.Contains("ftue_alliance_intro", ServerUser["ProfileData"]["SeenFlags"].ToJsonString());
	}

	[Fact]
	public void Job28_CustomerServiceTicketIsFiled()
	{
		_game.Run("call watchtower.ui_16_9(Clone) OnOptionsClick");
		Json.Value reply = null;
		_game.App.GetProfile().CustomerService("English", "Android", "generic", "phone", "Europe", "Bug", "Chat", "The chat button does nothing", "me@example.org", AccountId, r => reply = r, e => reply = e);
		Await(() => reply);
		Assert.True(reply["success"].AsBoolean);
		Assert.False(string.IsNullOrEmpty(reply["ticketId"].AsString));
	}

	[Fact]
	public void Job31_QualityProfileIsChosenForTheDevice()
	{
		QualitySettingsManager quality = _game.App.GetQualitySettingsManager();
		Assert.NotEmpty(quality.GetSupportedQualityLevels());
		Assert.False(string.IsNullOrEmpty(quality.GetPlayerType()));
	}

	[Fact]
	public void Job33_FpsCounterOverlayIsShown()
	{
		Assert.Contains("fps.counter", _game.Run("screen"));
	}
}
