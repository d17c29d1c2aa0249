using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>
/// Jobs 11 and 13-17 from the hub: the PvP arena, the hero library and profile, powering up,
/// ranking up and unlocking heroes, finding items, and superteams. Each goes through the screens'
/// own managers and checks the server's state (or the shown screen).
/// </summary>
[Collection("Game")]
public class HeroAndPvPJobsTests
{
	private readonly GameSession _game;

	public HeroAndPvPJobsTests(GameSession game)
	{
		_game = game;
	}

	private JsonObject User
	{
		get { return _game.Server.Accounts.Find(_game.App.GetAlvitiaNet().TransactionEngine.Identity.AccountId).User; }
	}

	private JsonObject ServerHero(string protoId)
	{
		return ((JsonArray)User["CharacterData"]["OwnedCharacters"]).OfType<JsonObject>().FirstOrDefault(c => (string)c["ProtoID"] == protoId);
	}

	/// <summary>True once the screen is shown and its transition is over (the UI takes commands again).</summary>
	private bool ScreenShown(string uiKey)
	{
		return _game.Run("screen").Contains(uiKey) && !_game.App.GetUIManager().QueueIsBusy;
	}

	/// <summary>
	/// Puts the screen's script on its prefab (prefabs are blank in the stand-in; the real one holds
	/// the script on its root), so that the shown screen runs its own code.
	/// </summary>
	private static void ScreenScript<T>(string uiKey) where T : UnityEngine.Component
	{
		string aspect = AspectRatio.GetAspectRatio().ToString().Replace("r", string.Empty);
		UnityEngine.Resources.Load<UnityEngine.GameObject>(FileUtils.MakeFilePath("Prefabs/UI", "Prefabs/UI/" + uiKey + aspect)).GetComponent<T>();
	}

	/// <summary>Waits until a screen change started by another job is over, as a player would.</summary>
	private void WaitForUI()
	{
		_game.RunUntil(() => !_game.App.GetUIManager().QueueIsBusy, 20f);
	}

	/// <summary>Job 11: the arena's match list, top 100 and league rewards come from the server.</summary>
	[Fact]
	public void PvPArenaListsMatchesTopAndRewards()
	{
		Assert.True(_game.InHub());
		WaitForUI();
		PvpHub.Show(PvpHub.PvpTabType.Matches);
		Assert.True(_game.RunUntil(() => ScreenShown(PvpHub.UIKey), 20f));
		PvPMatchManager pvp = _game.App.GetProfile().PvPMatchManager;
		long stamina = (long)User["ProfileData"]["Currencies"]["Stamina"];

		pvp.GetNewMatchData(true);
		Assert.True(_game.RunUntil(() => pvp.matchData != null && pvp.matchData.matchList.Count > 0, 20f));
		Assert.Equal(3, ((JsonArray)User["PvPMatchData"]["matches"]).Count);
		Assert.True((long)User["ProfileData"]["Currencies"]["Stamina"] < stamina);

		pvp.GetTop100();
		pvp.GetRewards();
		Assert.True(_game.RunUntil(() => pvp.top100Data != null && pvp.pvpRewards != null, 20f));
		Assert.Equal(1, pvp.PlayerRank);
		Assert.Equal(_game.App.GetProgressionDataManager().ArenaLadderData.LadderEntries.Count, pvp.pvpRewards.Count);
	}

	/// <summary>Job 13: the Heroes button opens the hero library, and a profile can be inspected.</summary>
	[Fact]
	public void HeroLibraryOpensAndProfileIsInspected()
	{
		Profile profile = _game.App.GetProfile();
		WaitForUI();
		ScreenScript<HeroLibraryHub>(HeroLibraryHub.UIKey);
		HeroLibraryHub.Show(profile);
		Assert.True(_game.RunUntil(() => ScreenShown(HeroLibraryHub.UIKey), 20f));

		IProfile inspected = null;
		profile.PerformInspectProfile(_game.App.GetAlvitiaNet().TransactionEngine.Identity.AccountId, p => inspected = p);
		Assert.True(_game.RunUntil(() => inspected != null, 20f));
		Assert.Equal(((JsonArray)User["CharacterData"]["OwnedCharacters"]).Count, inspected.CharacterManager.OwnedCharacters.Count);
	}

	/// <summary>Job 14: XP items level a hero; a gear piece and a move's skill level go up.</summary>
	[Fact]
	public void HeroIsPoweredUpWithXPItemsGearAndSkills()
	{
		Profile profile = _game.App.GetProfile();
		var items = new Dictionary<string, XpItemData> { ["proto_xpitem_medium"] = new XpItemData { ProtoId = "proto_xpitem_medium", TotalCount = 2, ShoppingCartCount = 1 } };
		bool leveled = false, geared = false, upgraded = false;

		profile.PerformApplyXPItemsToHero("hero_striker", items, new List<Currency>(), v => leveled = true);
		Assert.True(_game.RunUntil(() => leveled, 20f));
		Assert.True((long)ServerHero("proto_hero_striker")["Level"] > 1);
		Assert.Equal(1L, (long)User["InventoryData"]["XPItems"]["proto_xpitem_medium"]);

		profile.PerformCharacterGearPieceLevelUp("hero_striker", "proto_gear_armor", v => geared = true);
		Assert.True(_game.RunUntil(() => geared, 20f));
		Assert.Equal(1L, (long)ServerHero("proto_hero_striker")["Gear"]["proto_gear_armor"]);

		profile.PerformCharacterMoveUpgrade("hero_vanguard", "vanguard_strike", 1, false, v => upgraded = true);
		Assert.True(_game.RunUntil(() => upgraded, 20f));
		Assert.Equal(1L, (long)ServerHero("proto_hero_vanguard")["MoveUpgrades"][0]["CommonLevel"]);
	}

	/// <summary>
	/// Job 15: shards and matter rank up an owned hero; a hero without enough shards is not unlocked
	/// (the unlock itself needs the hero's model in the asset manifest, which has no art here).
	/// </summary>
	[Fact]
	public void HeroIsRankedUpAndALockedHeroStaysLocked()
	{
		HeroRankUpController rankUp = _game.App.GetHeroRankUpController();
		Assert.False(rankUp.CanUnlockCharacter("proto_hero_warden", _game.App.GetProfile()));

		rankUp.PerformRankUp("proto_hero_vanguard");
		Assert.True(_game.RunUntil(() => (long)ServerHero("proto_hero_vanguard")["Rank"] == 2, 20f));
		Assert.Equal(0L, (long)User["InventoryData"]["Shards"]["proto_shard_vanguard"]);
		Assert.True(_game.RunUntil(() => _game.App.GetProfile().CharacterManager.GetCharacterByProtoId("proto_hero_vanguard").Rank == 2, 20f));
		Assert.Null(ServerHero("proto_hero_warden"));
	}

	/// <summary>Job 16: the find screen opens for a shard, whose sources come from the find table.</summary>
	[Fact]
	public void FindShowsWhereToGetAShard()
	{
		UserFindDataEntry found = _game.App.GetFindDataManager().FindShard("proto_shard_warden", 10);
		Assert.True(found.HasFindData);

		WaitForUI();
		ScreenScript<FindFrameHub>(FindFrameHub.UIKey);
		FindFrameHub.Show(new FindFrameHubParam { findType = "Shard", findId = "proto_shard_warden", findCharId = "proto_hero_warden" });
		Assert.True(_game.RunUntil(() => ScreenShown(FindFrameHub.UIKey), 20f));
	}

	/// <summary>Job 17: a hero put into the second superteam is kept by the server.</summary>
	[Fact]
	public void SuperteamIsBuilt()
	{
		WaitForUI();
		((WatchtowerState)_game.App.GetGameStateManager().GetCurrentState()).GoToUI(SuperteamUI2Controller.UIKey);
		Assert.True(_game.RunUntil(() => ScreenShown(SuperteamUI2Controller.UIKey), 20f));
		SuperteamManager teams = _game.App.GetProfile().SuperteamManager;
		bool done = false;
		teams.UpdateLocalCopy();
		teams.AddCharacterToSuperteam(1, 0, "hero_mystic");
		teams.UpdateSuperteams(() => done = true);
		Assert.True(_game.RunUntil(() => done, 20f));
		JsonArray second = (JsonArray)((JsonArray)User["SuperteamData"]["Teams"])[1];
		Assert.Contains(second.OfType<JsonObject>(), s => (string)s["characterId"] == "hero_mystic");
	}
}
