/*
 * Fills one leaderboard reward row with a localized title and, for each of the first two rewards,
 * an icon and an "x" amount; rewards after the second are not shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllianceLeaderboardRewardHub : MonoBehaviour
{
	[SerializeField]
	private UIWidgetContainer Icon0;

	[SerializeField]
	private UIWidgetContainer Icon1;

	[SerializeField]
	private UILabel Amount0;

	[SerializeField]
	private UILabel Amount1;

	[SerializeField]
	private UILabel Title;

	public void Setup(List<Reward> rewards, string title, RalveRen app)
	{
		Title.text = app.GetLocalizationManager().T(title);

		DebugUtils.Assert(rewards != null, "AllianceLeaderboardRewardHub: list of rewards is null");
		DebugUtils.Assert(rewards.Count > 0, "AllianceLeaderboardRewardHub: list of rewards is empty");

		// The assertions report an empty list, and this check keeps the first slot empty in that
		// case.
		if (rewards.Count > 0)
		{
			Reward r = rewards[0];

			Helpers.CreateItemUIElementForReward(
				app, r, Icon0, Icon0,
				Helpers.ElementFragmentSize._95,
				false, false, ItemRewardIconHub.DecoratorDisplayMask.LEVEL);

			Amount0.text = "x" + FrameworkUIHelpers.LocalizePrice(app.GetLocalizationManager(), r.Amount);
		}

		if (rewards.Count > 1)
		{
			Reward r = rewards[1];

			Helpers.CreateItemUIElementForReward(
				app, r, Icon1, Icon1,
				Helpers.ElementFragmentSize._95,
				false, false, ItemRewardIconHub.DecoratorDisplayMask.LEVEL);

			Amount1.text = "x" + FrameworkUIHelpers.LocalizePrice(app.GetLocalizationManager(), r.Amount);
		}
		else
		{
			Amount1.text = string.Empty;
		}
	}
}
