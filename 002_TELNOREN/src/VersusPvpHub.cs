/*
 * Fills the PvP side of the versus screen from the match entry for the chosen battle instance:
 * opponent name, defender portraits, defender power, trophy and PvP currency rewards, and the
 * leader passed to the enemy team info panel. ShowEnemyInfo and HideEnemyInfo swap between the
 * main panel and that info panel with slide and fade tweens. If no match entry is found, Setup
 * leaves the labels empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VersusPvpHub : MonoBehaviour
{
	[SerializeField] private UILabel PlayerName;

	[SerializeField] private UILabel TeamSynergy;

	[SerializeField] private UIWidget[] EnemyPositions;

	[SerializeField] private UILabel EnemyTeamPower;

	[SerializeField] private UILabel EnemyTrophiesCount;

	[SerializeField] private UILabel TrophiesRewardCount;

	[SerializeField] private UILabel pvpCurrencyRewardCount;

	[SerializeField] private UIWidget MainPvpScreen;

	[SerializeField] private VersusEnemyTeamInfoHub EnemyTeamInfoHub;

	private RalveRen _app;

	private PvpUIController _pvpController;

	private string _battleId;

	public void OnInformationClicked()
	{
		AffinityWheelPopup.Show();
	}

	public void Setup(RalveRen app, VersusUIHub.VersusScreenParams param, Action<int> setRecommendedScore)
	{
		_app = app;
		_pvpController = _app.GetPvpUIController();
		_battleId = param.pvpBattleInstanceID;
		TeamSynergy.text = string.Empty;
		EnemyTeamInfoHub.Setup(_app);
		// Starts with the info panel faded out and the main panel shown.
		HideEnemyInfo();
		PlayerName.text = string.Empty;
		EnemyTeamPower.text = string.Empty;
		if (_pvpController.GetMatchEntry(_battleId, out IPvpMatchEntry matchEntry))
		{
			PlayerName.text = matchEntry.GetOpponentName();
			List<CharacterInstance> defenderCharacterData = matchEntry.GetBattleInstance().DefenderCharacterData;
			int shownCount = Mathf.Min(defenderCharacterData.Count, EnemyPositions.Length);
			ProtoDBManager protoDB = _app.GetProtoDB();
			for (int i = 0; i < shownCount; i++)
			{
				string protoID = defenderCharacterData[i].ProtoID;
				// The first defender, who is also passed as the leader below, gets the larger 95
				// portrait and the rest use 70. Defenders beyond the EnemyPositions count are not
				// shown.
				Helpers.AddCharacterUItoComponent(defenderCharacterData, protoDB, EnemyPositions[i], protoID, 0, false, false, (i != 0) ? Helpers.ElementFragmentSize._70 : Helpers.ElementFragmentSize._95);
			}
			int enemyPower = matchEntry.GetBattleInstance().DefenderSuperteamData.GetPower(matchEntry.GetBattleInstance().DefenderCharacterData);
			EnemyTeamPower.text = _app.GetLocalizationManager().T("tf_versus_pvp_exp", "1", name, "2", enemyPower.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));
			if (setRecommendedScore != null)
			{
				// The defender's team power is reported through the same callback the PvE hub uses
				// for its recommended score.
				setRecommendedScore(enemyPower);
			}
			EnemyTrophiesCount.text = matchEntry.GetOpponentTrophies().ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
			if (matchEntry.GetRewards().Exists((Reward currency) => currency.ID == Currency.VictoryPointsProto))
			{
				Reward reward = matchEntry.GetRewards().Find((Reward currency) => currency.ID == Currency.VictoryPointsProto);
				// The trophy amount goes to ToStringPlusMinus as its absolute value, whereas the
				// PvP currency amount below is passed unchanged.
				TrophiesRewardCount.text = _pvpController.ToStringPlusMinus(Mathf.Abs(reward.Amount));
			}
			else
			{
				// A missing reward displays 0 and only logs a warning.
				TrophiesRewardCount.text = "0";
				LoggingManager.LogWarning("PvpMatchesElementHub: (Setup) There is not victory points in the rewards for the battle " + matchEntry.GetBattleInstance().ID);
			}
			if (matchEntry.GetRewards().Exists((Reward currency) => currency.ID == Currency.PvPProto))
			{
				Reward pvpReward = matchEntry.GetRewards().Find((Reward currency) => currency.ID == Currency.PvPProto);
				pvpCurrencyRewardCount.text = _pvpController.ToStringPlusMinus(pvpReward.Amount);
			}
			else
			{
				pvpCurrencyRewardCount.text = "0";
				LoggingManager.LogWarning("PvpMatchesElementHub: (Setup) There is not pvp currency in the rewards for the battle " + matchEntry.GetBattleInstance().ID);
			}
			if (defenderCharacterData[0] != null)
			{
				EnemyTeamInfoHub.SetLeader(defenderCharacterData[0]);
			}
		}
	}

	public void ShowEnemyInfo()
	{
		EnemyTeamInfoHub.gameObject.SetActive(true);
		// Playing, resetting and playing again restarts the slide from its starting position even
		// if the tween had already run.
		EnemyTeamInfoHub.tweenFromRight.PlayForward();
		EnemyTeamInfoHub.tweenFromRight.ResetToBeginning();
		EnemyTeamInfoHub.tweenFromRight.PlayForward();
		TweenAlpha.Begin(EnemyTeamInfoHub.gameObject, 0.01f, 1f);
		// The info panel becomes opaque almost at once while the main panel fades out over 0.15
		// seconds.
		TweenAlpha.Begin(MainPvpScreen.gameObject, 0.15f, 0f);
	}

	public void HideEnemyInfo(bool tweenLeft = false)
	{
		if (MainPvpScreen != null)
		{
			TweenAlpha.Begin(MainPvpScreen.gameObject, 0.01f, 1f);
			MainPvpScreen.GetComponent<TweenPosition>().PlayForward();
			MainPvpScreen.GetComponent<TweenPosition>().ResetToBeginning();
			MainPvpScreen.GetComponent<TweenPosition>().PlayForward();
		}
		// With tweenLeft, the info panel slides out through the left tween played in reverse and
		// fades over 0.2 seconds; otherwise it only fades over 0.125 seconds, which is how Setup
		// hides it.
		if (tweenLeft)
		{
			TweenAlpha.Begin(EnemyTeamInfoHub.gameObject, 0.2f, 0f);
			EnemyTeamInfoHub.tweenFromLeft.PlayReverse();
			EnemyTeamInfoHub.tweenFromLeft.ResetToBeginning();
			EnemyTeamInfoHub.tweenFromLeft.PlayReverse();
		}
		else
		{
			TweenAlpha.Begin(EnemyTeamInfoHub.gameObject, 0.125f, 0f);
		}
	}

	public void Teardown()
	{
	}
}
