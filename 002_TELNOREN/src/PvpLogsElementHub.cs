/*
 * Fills one battle-log row from a PvpUIController.Logs entry: opponent name, level and leader
 * portrait, won or lost text, a timer from the battle time and the victory-point change. Lost
 * battles offer a revenge button priced at the entry's cost unless revenge was already won or
 * failed. Teardown drops the held references, so PlayBattle and InspectPlayer work only between
 * Setup and Teardown.
 */
using System.Collections.Generic;
using UnityEngine;

public class PvpLogsElementHub : MonoBehaviour, PvpHub.IPvpViewElement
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
	private UILabel vpCount;

	[SerializeField]
	private UILabel timerText;

	[SerializeField]
	private UILabel revengeText;

	[SerializeField]
	private CurrencyButton playButton;

	[SerializeField]
	private InspectTooltipHub Inspect;

	private PvpUIController.Logs _logsData;

	private LocalizationManager _loc;

	private PvpUIController _controller;

	public void Setup(RalveRen app, object param)
	{
		// param is expected to be a Logs entry; its fields are read below without a null check.
		_logsData = param as PvpUIController.Logs;
		_loc = app.GetLocalizationManager();
		_controller = app.GetPvpUIController();

		playerName.text = _logsData.CharacterName; 
		playerLevel.text = _loc.T("tf_herolevel_levelbar", "value", _logsData.CharacterLevel.ToString(Files.StandardNumberFormat,  LocalizationManager.currentCulture));
		Helpers.AddCharacterUItoComponent(new List<CharacterInstance> { _logsData.CharacterLeader }, app.GetProtoDB(), heroPicker, _logsData.CharacterLeader.ProtoID, _logsData.CharacterRank, false, false, Helpers.ElementFragmentSize._70);

		wonText.text = _loc.T(_logsData.BattleWon ? "tf_pvp_won" : "tf_pvp_lost");

		if (!_logsData.BattleWon)
		{
			// Once revenge has succeeded or failed, the result text replaces the revenge button.
			bool avengedOrFailed = _logsData.BattleAvenged || _logsData.BattleRevengeFailed;

			revengeText.gameObject.SetActive(avengedOrFailed);
			playButton.gameObject.SetActive(!avengedOrFailed);

			if (avengedOrFailed)
			{
				revengeText.text = _loc.T(_logsData.BattleAvenged ? "tf_pvp_avenged" : "tf_pvp_revenge_failed");
			}
			else
			{
				playButton.UpdateCurrency(_logsData.Cost, _loc.T("tf_revenge"), string.Empty, string.Empty, -1, false);
			}
		}
		else
		{
			revengeText.gameObject.SetActive(false);
			playButton.gameObject.SetActive(false);
		}

		timerText.text = _controller.GetTimeLeft(_loc, _logsData.BattleFoughtTime);

		// Shows the first victory-point reward's amount through ToStringPlusMinus; without one the
		// label reads 0 and a warning is logged.
		if (_logsData.Rewards.Exists((Reward currency) => currency.ID == Currency.VictoryPointsProto))
		{
			Reward vp = _logsData.Rewards.Find((Reward currency) => currency.ID == Currency.VictoryPointsProto);

			vpCount.text = _controller.ToStringPlusMinus(vp.Amount);
		}
		else
		{
			vpCount.text = "0";
			LoggingManager.LogWarning("PvpMatchesElementHub: (Setup) There is not victory points in the rewards for the battle " + _logsData.BattleId);
		}
	}

	public void Teardown()
	{
        _loc = null;
        _logsData = null;
        _controller = null;
	}

	public void PlayBattle()
	{
		_controller.Play(_logsData.BattleId);
	}

	public void InspectPlayer()
	{
        // Gives the tooltip a callback that asks the controller to inspect this log's opponent.
        Inspect.Setup(_logsData.CharacterName, _logsData.UserId, "pvp_battleLog_inspect",
            new System.Action(() =>
            {
                _controller.InspectPlayer(_logsData);
            }));
	}
}
