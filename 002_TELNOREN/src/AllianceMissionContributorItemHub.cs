/*
 * Fills one row of an alliance mission contributor list: the contributor's name, score, rank and
 * first reward, plus a hero portrait. The top three ranks get a special color gradient and
 * background. The stored name and id let the shared inspect tooltip open that player's profile.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllianceMissionContributorItemHub : MonoBehaviour
{
	public UILabel rankLabel;
	public UILabel nameLabel;
	public UILabel playerLevelLabel;
	public UILabel rewardAmountLabel;
	public UISprite bg;
    public UIWidgetContainer leaderPosition;
	public UIWidgetContainer rewardPosition;
	private GameObject _leaderPrefab;
    private InspectTooltipHub _inspect;
    private string _userName;
    private string _userId;

	public void Setup(AllianceContributorEntry contributor, List<Reward> rewards, InspectTooltipHub inspect)
	{
		_leaderPrefab = Resources.Load(Files.heroPrefab_70) as GameObject;
        _inspect = inspect;

		// Only the first reward is shown. Its icon is scaled to 60% and its built-in count label
		// is hidden, so the amount appears once, in this row's own "x" label with an abbreviation.
		// With no rewards, the amount label is hidden instead.
		if (rewards.Count > 0)
		{
			ItemRewardIconHub rewardIcon = Helpers.CreateItemUIElementForReward(
					RalveRen.Instance,
					rewards[0],
					rewardPosition,
					rewardPosition,
					Helpers.ElementFragmentSize._95,
					false,
					true,
					ItemRewardIconHub.DecoratorDisplayMask.ALL,
					false);
			rewardIcon.transform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
			rewardIcon.GetItemCountLabel().gameObject.SetActive(false);
			rewardAmountLabel.text = "x" + Helpers.GetNumberWithAbbreviation(rewards[0].Amount);
		}
		else
		{
            rewardAmountLabel.gameObject.SetActive(false);
		}
		nameLabel.text = contributor.Username;
        _userName = contributor.Username;
        _userId = contributor.UserId;

        playerLevelLabel.text = RalveRen.Instance.GetLocalizationManager().T("tf_alliance_contributor_score", new string[]{"score", contributor.CompletedActions.ToString()});
		rankLabel.text = contributor.Rank.ToString();

		// Any rank of 3 or below takes the top_rank palette. The gradient flag and both gradient
		// colors come from that config.
		if (contributor.Rank <= 3)
		{
			// replacing rank label colors with top rank palette
			ColorConfig config = RalveRen.Instance.GetColorManager().GetColorByName("top_rank");
			rankLabel.applyGradient = config.Gradient;
			rankLabel.gradientTop = config.MainColor;
			rankLabel.gradientBottom = config.SubColor;

			bg.spriteName = "alliance_mission_topContributor";
		}
		LoadCharacter(contributor.Leader);
	}

	/// <summary>
	/// Uses the hero prefab loaded in Setup, so Setup must run first. After reparenting, the
	/// portrait's world position is set to the anchor's position, which places it exactly on
	/// leaderPosition.
	/// </summary>
	public void LoadCharacter(CharacterInstance c)
	{
		HeroPickerItemController Setup = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_leaderPrefab, leaderPosition);
		Setup.Setup(gameObject, c, false, false, true);
		Setup.transform.parent = leaderPosition.transform;
		Setup.transform.position = Setup.transform.parent.position;
	}

	public void Teardown() { }

    /// <summary>
    /// The tooltip's action is InspectPlayer, which loads the profile by id and then opens the team
    /// inspect screen.
    /// </summary>
    public void InspectPlayerTooltip()
    {
        _inspect.Setup(_userName, _userId, "alliance_mission_contributor_inspect", new System.Action(InspectPlayer));
    }

    public void InspectPlayer()
    {
        RalveRen app = RalveRen.Instance;
        IProfileController profileController = app.GetProfile();
        profileController.PerformInspectProfile(_userId, OpenProfile);
    }

    private void OpenProfile(IProfile profile)
    {
        RalveRen app = RalveRen.Instance;
        HeroLibraryUIController uiController = app.GetHeroLibraryUIController();
        uiController.ShowSuperTeamInspect(profile);
    }
}
