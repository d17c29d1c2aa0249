/*
 * Fills one opponent row from a PvpUIController.Matches entry: name, level, PlayerVp, enemy power,
 * leader portrait and, for matches not yet won, the battle button with its cost plus the
 * victory-point and PvP-currency rewards. Won matches show the won text instead of that section.
 * PvpHub calls Setup while building the Matches tab, SetupFTUE on the first row while that
 * tutorial flag is unseen, and Teardown before destroying the row.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvpMatchesElementHub : MonoBehaviour, PvpHub.IPvpViewElement
{
	[SerializeField]
	private UIWidget heroPicker;

	[SerializeField]
	private UILabel playerName;

	[SerializeField]
	private UILabel playerLevel;

	[SerializeField]
	private UILabel wonText;

	[SerializeField]
	private UIWidget victorySection;

	[SerializeField]
	private UILabel vpCount;

	[SerializeField]
	private UILabel enemyPowerScore;

	[SerializeField]
	private UILabel vpRewardCount;

	[SerializeField]
	private UILabel pvpCurrencyRewardCount;

	[SerializeField]
	private CurrencyButton playButton;

	[SerializeField]
	private InspectTooltipHub Inspect;

	private PvpUIController.Matches _matchData;

	private LocalizationManager _loc;

	private PvpUIController _controller;

	public void Setup(RalveRen app, object param)
	{
		// param is expected to be a Matches entry; its fields are read below without a null check.
		_matchData = param as PvpUIController.Matches;
		_loc = app.GetLocalizationManager();
		_controller = app.GetPvpUIController();

		playerName.text = _matchData.CharacterName;
		playerLevel.text = _loc.T("tf_herolevel_levelbar", "value", _matchData.CharacterLevel.ToString(Files.StandardNumberFormat,  LocalizationManager.currentCulture));
        vpCount.text = _matchData.PlayerVp.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);

        IPvpMatchEntry matchEntry;
        // Enemy power comes from the defender data of the controller's match entry; when no entry
        // exists for the battle id the power label keeps its previous text.
        if (_controller.GetMatchEntry(_matchData.BattleId, out matchEntry))
        {
            int enemyPower = matchEntry.GetBattleInstance().DefenderSuperteamData.GetPower(matchEntry.GetBattleInstance().DefenderCharacterData); 
            enemyPowerScore.text = enemyPower.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        }
		Helpers.AddCharacterUItoComponent(new List<CharacterInstance> { _matchData.CharacterLeader }, app.GetProtoDB(), heroPicker, _matchData.CharacterLeader.ProtoID, _matchData.CharacterRank, false, false, Helpers.ElementFragmentSize._70);

		// The won label and the victory section are set from the same flag, so exactly one of them
		// is active.
		wonText.gameObject.SetActive(_matchData.BattleWon);
		victorySection.gameObject.SetActive(!_matchData.BattleWon);

		if (!_matchData.BattleWon)
		{
			playButton.UpdateCurrency(_matchData.Cost, _loc.T("tf_battle"), string.Empty, string.Empty, -1, false);

			// Each reward label shows the first reward with the matching currency id, formatted by
			// ToStringPlusMinus; a missing reward shows 0 and logs a warning.
			if (_matchData.Rewards.Exists((Reward currency) => currency.ID == Currency.VictoryPointsProto))
			{
				Reward vp = _matchData.Rewards.Find((Reward currency) => currency.ID == Currency.VictoryPointsProto);

				vpRewardCount.text = _controller.ToStringPlusMinus(vp.Amount);
			}
			else
			{
				vpRewardCount.text = "0";
				LoggingManager.LogWarning("PvpMatchesElementHub: (Setup) There is not victory points in the rewards for the battle " + _matchData.BattleId);
			}

			if (_matchData.Rewards.Exists((Reward currency) => currency.ID == Currency.PvPProto))
			{
				Reward pvp = _matchData.Rewards.Find((Reward currency) => currency.ID == Currency.PvPProto);

				pvpCurrencyRewardCount.text = _controller.ToStringPlusMinus(pvp.Amount);
			}
			else
			{
				pvpCurrencyRewardCount.text = "0";
				LoggingManager.LogWarning("PvpMatchesElementHub: (Setup) There is not pvp currency in the rewards for the battle " + _matchData.BattleId);
			}
		}
	}

	public void Teardown()
	{
        _loc = null;
        _matchData = null;
        _controller = null;
	}

	public void PlayBattle()
	{
		_controller.Play(_matchData.BattleId);
	}

	public void InspectPlayer()
	{
        // Gives the tooltip a callback that asks the controller to inspect this opponent.
        Inspect.Setup(_matchData.CharacterName, _matchData.UserId, "pvp_opponents_inspect",
            new System.Action(() =>
            {
                _controller.InspectPlayer(_matchData);
            }));
	}

	public void SetupFTUE()
	{
		// AddMissingComponent reuses an existing UIHighlight, so a second call adds no duplicate
		// component.
		UIHighlight uiHighlight = NGUITools.AddMissingComponent<UIHighlight>(heroPicker.gameObject);
		uiHighlight.highlightName = "InspectIcon";
	}
}
