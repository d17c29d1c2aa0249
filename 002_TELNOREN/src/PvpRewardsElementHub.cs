/*
 * Fills one row of the PvP rewards list from a PvpUIController.PvpRewards passed as the untyped
 * Setup parameter: league icon and name, victory points, leaderboard rank, and the PvP currency
 * and shard rewards for that league. Setup caches the app's localization manager and PvP
 * controller, and compares the row's Index with the player's current league to decide on the
 * highlight. Teardown drops all three references. Setup only hides widgets or swaps the background
 * sprite and never restores them, so a row reused for other data keeps whatever an earlier Setup
 * hid.
 */
using UnityEngine;

public class PvpRewardsElementHub : MonoBehaviour, PvpHub.IPvpViewElement {
	[SerializeField] private UISprite leagueIcon = null;
	[SerializeField] private UILabel leagueName = null;
	[SerializeField] private UILabel vpCount = null;
	[SerializeField] private UILabel leaderboardPositionText = null;
	[SerializeField] private UISprite leaderboardPositionIcon = null;
	[SerializeField] private UIWidgetContainer shardPosition;
	[SerializeField] private UILabel pvpShardRewardCount = null;
	[SerializeField] private UILabel pvpCurrencyRewardCount = null;
	[SerializeField] private UISprite rowBg = null;
	[SerializeField] private UILabel yourLeagueText = null;
	[SerializeField] private UIWidget Ranks;
	[SerializeField] private UIWidget Trophies;
	[SerializeField] private UIWidgetContainer currencyPosition;

	private PvpUIController.PvpRewards _rewardData;
	private LocalizationManager _loc;
	private PvpUIController _controller;

	#region IPvpViewElement implementation


	public void Setup(RalveRen app, object param) {
		// param must be a PvpRewards; otherwise 'as' yields null and the first field read below
		// throws.
		_rewardData = param as PvpUIController.PvpRewards;
		_loc = app.GetLocalizationManager();
		_controller = app.GetPvpUIController();
		
        vpCount.text = _rewardData.PlayerVp.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
		leagueIcon.spriteName = _rewardData.LeagueIcon;
		
		leagueName.text = _loc.T(_rewardData.LeagueName);
		

		leaderboardPositionIcon.spriteName = "rank_" + _rewardData.LeaderboardPlayerRank + "_pvp";
		leaderboardPositionText.text = _rewardData.LeaderboardPlayerRank.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);

		// The rank and VP labels are filled above, and the whole group is then hidden when the
		// value is zero or negative, so a rank of 0 shows neither the icon nor the number.
		if (_rewardData.LeaderboardPlayerRank <= 0) {
			Ranks.gameObject.SetActive(false);
		}

		if (_rewardData.PlayerVp.Value <= 0) {
			Trophies.gameObject.SetActive(false);
		}

		// Only the row whose Index equals the player's current league gets the selected background
		// and the "your league" text; every other row hides that label.
		if(_controller.GetCurrentLeaderboardLeague() == _rewardData.Index) {
			rowBg.spriteName = "container_selected_pvp";
			yourLeagueText.text = _loc.T("tf_pvp_yourleague");
		} else {
			yourLeagueText.gameObject.SetActive(false);
		}

		// Exists and Find use the same predicate, so the first reward with the PvP currency ID is
		// the one shown, as "x" plus the formatted amount (250 gives "x250" under a plain number
		// format). Without one, the count reads "0" and a warning is logged.
		if(_rewardData.Rewards.Exists(currency => currency.ID == Currency.PvPProto )) { 
			Reward pvpCurrency = _rewardData.Rewards.Find(currency => currency.ID == Currency.PvPProto);

			pvpCurrencyRewardCount.text = _controller.ToStringMultiply(pvpCurrency.Amount);

			Helpers.CreateItemUIElementForReward(app, pvpCurrency, currencyPosition, null, Helpers.ElementFragmentSize._95);
		} else {
			pvpCurrencyRewardCount.text = "0";
			LoggingManager.LogWarning("PvpRewardsElementHub: (Setup) There is not pvp points in the rewards for the rank " + _rewardData.LeaderboardPlayerRank);
		}

		// Shards are matched by Type "Shard" rather than by ID; when there are none, the count
		// label is blanked rather than set to "0" and no icon is created.
		if(_rewardData.Rewards.Exists( shard => shard.Type == "Shard")) {
			Reward pvpShard = _rewardData.Rewards.Find(shard => shard.Type == "Shard");

			pvpShardRewardCount.text = _controller.ToStringMultiply(pvpShard.Amount);

			Helpers.CreateItemUIElementForReward(app, pvpShard, null,  shardPosition, Helpers.ElementFragmentSize._52);
		} else {
			pvpShardRewardCount.text = string.Empty;
		}
	}

	public void Teardown() {
		_loc = null;
		_rewardData = null;
		_controller = null;
	}

	#endregion

}
