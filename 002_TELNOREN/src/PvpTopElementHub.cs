/*
 * Fills one row of the PvP top-players leaderboard from a PvpUIController.LeaderboardRank passed
 * to Setup: the name, the localized level, victory points, the league, the rank icon and number,
 * and a leader-hero portrait. Setup caches the localization manager and the PvP controller. The
 * row is highlighted when its rank equals the player's current leaderboard rank. InspectPlayer
 * opens an inspect tooltip whose action asks the controller to load that user's profile, so it
 * depends on the references that Setup stores and Teardown clears.
 */
using UnityEngine;
using System.Collections.Generic;


public class PvpTopElementHub : MonoBehaviour, PvpHub.IPvpViewElement {

	[SerializeField] private UIWidget heroPicker = null;
	[SerializeField] private UILabel playerName = null;
	[SerializeField] private UILabel playerLevel = null;
	[SerializeField] private UISprite leagueIcon = null;
	[SerializeField] private UILabel leagueName = null;
	[SerializeField] private UILabel vpCount = null;
	[SerializeField] private UILabel leaderboardPositionText = null;
	[SerializeField] private UISprite leaderboardPositionIcon = null;
	[SerializeField] private UISprite rowBg = null;
    [SerializeField] private InspectTooltipHub Inspect = null;
	
	private PvpUIController.LeaderboardRank _leaderboardRankData;
	private LocalizationManager _loc;
	private PvpUIController _controller;

	#region IPvpViewElement implementation
	
	public void Setup(RalveRen app, object param) {
		// param must be a LeaderboardRank; otherwise 'as' yields null and the name assignment
		// below throws.
		_leaderboardRankData = param as PvpUIController.LeaderboardRank;
		_loc = app.GetLocalizationManager();
		_controller = app.GetPvpUIController();
		
		playerName.text = _leaderboardRankData.CharacterName;
		// The level number is formatted first and then substituted for the "value" placeholder of
		// the localized level-bar text.
		playerLevel.text = _loc.T("tf_herolevel_levelbar", "value", _leaderboardRankData.CharacterLevel.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));
        vpCount.text = _leaderboardRankData.PlayerVp.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
		// With no leader prototype ID, no portrait is added and heroPicker keeps whatever it
		// already holds.
		if(_leaderboardRankData.CharacterLeaderProtoId != null) {
			Helpers.AddSimpleCharacterUItoComponent(	new List<CharacterInstance.SimpleCharacterInstance>() {_leaderboardRankData.CharacterLeader}, 
			                                        app.GetProtoDB(), 
			                                        heroPicker, 
			                                        _leaderboardRankData.CharacterLeaderProtoId, 
			                                        _leaderboardRankData.CharacterRank, false, 
			                                        Helpers.ElementFragmentSize._70);
		}
		leagueIcon.spriteName = _leaderboardRankData.LeagueIcon;
		leagueName.text = _loc.T(_leaderboardRankData.LeagueName);

		leaderboardPositionIcon.spriteName = _controller.GetRankIcon(_leaderboardRankData.LeaderboardPlayerRank);
		leaderboardPositionText.text = _leaderboardRankData.LeaderboardPlayerRank.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
		
		// Only the background sprite is set here; a row that does not match keeps its current
		// sprite.
		if(_controller.GetCurrentLeaderboardRank() == _leaderboardRankData.LeaderboardPlayerRank) {
			rowBg.spriteName = "container_selected_pvp";
		}
	}
	
	public void Teardown() {
		_loc = null;
		_leaderboardRankData = null;
		_controller = null;
	}
	#endregion

    public void InspectPlayer() {
		// The lambda reads _leaderboardRankData and _controller when the tooltip invokes it, not
		// when it is created, so it needs Setup to have run and Teardown not to have run yet.
		Inspect.Setup(_leaderboardRankData.CharacterName , _leaderboardRankData.UserId , "pvp_topHeroes_inspect" , () => {
			_controller.InspectPlayer(_leaderboardRankData.UserId);
        });
	}

}
