/*
 * Fills one mission row in the missions list. Setup reads the mission's prototype and the player's
 * mission instance, then fills in the text, reward icons and progress. It then puts the row in one
 * of three states: completed (faded, greyed and not clickable), collectable (a gold button that
 * queues a collect event) or in progress (a button that queues a more-info event). Tier, sort
 * order and completion are exposed for the list's sort. Teardown nulls the app so a pending
 * collect click does nothing.
 */
using UnityEngine;

public class MissionsItemHub : MonoBehaviour
{
	[SerializeField]
	private UIProgressBar progressBar;

	[SerializeField]
	private UIWidget progressBarThumb;

	[SerializeField]
	private UILabel progressLabel;

	[SerializeField]
	private UISprite progressForeground;

	public UILabel title;

	public UILabel description;

	[SerializeField]
	private UIButton actionButton;

	[SerializeField]
	private UIButton infoButton;

	[SerializeField]
	private UISprite actionButtonSprite;

	[SerializeField]
	private UILabel actionButtonLabel;

	[SerializeField]
	private SmartUITexture flavorTexture;

	[SerializeField]
	private UISprite cellBGLeft;

	[SerializeField]
	private UIWidgetContainer[] rewardPositions;

	private string _missionProtoID;

	private RalveRen _app;

	private int _tier;

	private int _sortOrder;

	private bool _completed;

	private readonly string GoldButtonSpriteName = "button_special";

	public int Tier => _tier;

	public int SortOrder => _sortOrder;

	public bool IsComplete => _completed;

	/// <summary>
	/// Completion comes from the caller's flag, not from the instance. The instance is read only
	/// for incomplete missions, so a completed mission needs no live instance.
	/// </summary>
	public void Setup(RalveRen app, string missionProtoID, bool completedMission)
	{
		_app = app;
		LocalizationManager localizationManager = _app.GetLocalizationManager();
		Profile profile = _app.GetProfile();
		ProtoDBManager protoDB = _app.GetProtoDB();
		_missionProtoID = missionProtoID;
		MissionPrototype prototype = protoDB.GetPrototype<MissionPrototype>(_missionProtoID);
		MissionInstance missionByProtoID = profile.MissionManager.GetMissionByProtoID(_missionProtoID);
		_tier = prototype.Tier;
		_completed = completedMission;
		_sortOrder = prototype.SortOrder;
		title.text = localizationManager.T(prototype.Name);
		description.text = localizationManager.T(prototype.Description);
		if (!string.IsNullOrEmpty(prototype.FlavorImage))
		{
			flavorTexture.textureName = prototype.FlavorImage;
		}
		System.Collections.Generic.List<Reward> rewardsForMission = _app.GetMissionsController().GetRewardsForMission(missionProtoID);
		ItemRewardIconHub.DecoratorDisplayMask displayMask = ItemRewardIconHub.DecoratorDisplayMask.AFFINITY_AND_LEVEL;
		// Rewards beyond the available slots are not shown: 4 rewards and 3 slots show the first
		// 3.
		for (int i = 0; i < rewardsForMission.Count && i < rewardPositions.Length; i++)
		{
			Reward reward = rewardsForMission[i];
			Helpers.CreateItemUIElementForReward(_app, reward, rewardPositions[i], rewardPositions[i], Helpers.ElementFragmentSize._95, false, true, displayMask);
		}
		System.Collections.Generic.List<MissionInstance.GoalProgress> goalProgresses = new System.Collections.Generic.List<MissionInstance.GoalProgress>();
		long currentTotal = 0L;
		long targetTotal = 0L;
		// Progress sums all goals: goals of 3/5 and 5/10 give 8/15, a bar value of about 0.53 and
		// the label "8/15". The label clamps the current value to the target, so 12 against 10
		// reads "10/10". The thumb appears only once any progress exists.
		if (!IsComplete)
		{
			missionByProtoID.GetGoalProgress(protoDB, goalProgresses);
			for (int j = 0; j < goalProgresses.Count; j++)
			{
				MissionInstance.GoalProgress goalProgress = goalProgresses[j];
				currentTotal += goalProgress.current;
				targetTotal += goalProgress.target;
			}
			progressBar.value = (float)currentTotal / (float)targetTotal;
			progressLabel.text = Mathf.Min((float)currentTotal, (float)targetTotal) + "/" + targetTotal;
			progressBarThumb.gameObject.SetActive(currentTotal > 0);
		}
		if (IsComplete)
		{
			actionButtonLabel.text = localizationManager.T("tf_achievement_complete_label");
			actionButton.SetSpriteName(UIAnimationUtils.SpriteName_ButtonNormal);
			// Completed and collectable rows share the same border rule: an override border set on
			// the prototype selects its complete variant, else the default complete cell.
			cellBGLeft.spriteName = ((!string.IsNullOrEmpty(prototype.BorderImageOverride)) ? prototype.BorderCompleteImageOverride : "cell_mission_complete");
			progressLabel.text = string.Empty;
			progressBarThumb.gameObject.SetActive(false);
			actionButton.isClickEnabled = false;
			infoButton.isClickEnabled = false;
			UIWidget widget = base.gameObject.GetComponent<UIWidget>();
			if (widget != null)
			{
				widget.alpha = 0.5f;
			}
			UISprite[] childSprites = GetComponentsInChildren<UISprite>();
			for (int k = 0; k < childSprites.Length; k++)
			{
				childSprites[k].Desaturated = true;
			}
			SmartUITexture[] childTextures = GetComponentsInChildren<SmartUITexture>();
			for (int l = 0; l < childTextures.Length; l++)
			{
				childTextures[l].Desaturated = true;
			}
			flavorTexture.Desaturated = true;
		}
		else if (currentTotal >= targetTotal)
		{
			actionButtonLabel.text = localizationManager.T("tf_achievement_collect_label");
			actionButtonSprite.spriteName = GoldButtonSpriteName;
			actionButton.normalSprite = GoldButtonSpriteName;
			actionButton.hoverSprite = GoldButtonSpriteName;
			cellBGLeft.spriteName = ((!string.IsNullOrEmpty(prototype.BorderImageOverride)) ? prototype.BorderCompleteImageOverride : "cell_mission_complete");
			EventDelegate.Add(actionButton.onClick, delegate
			{
				if (_app != null)
				{
					_app.GetEventManager().QueueEvent(new ObjectEvent(MissionsUC.MissionCollectEventName, _missionProtoID));
				}
			}, true);
		}
		else
		{
			actionButtonLabel.text = localizationManager.T("tf_achievement_in_progress_label");
			actionButton.SetSpriteName(UIAnimationUtils.SpriteName_ButtonNormal);
			cellBGLeft.spriteName = ((!string.IsNullOrEmpty(prototype.BorderImageOverride)) ? prototype.BorderImageOverride : "cell_mission");
			if (!string.IsNullOrEmpty(prototype.FillBarProgressOverride))
			{
				progressForeground.spriteName = prototype.FillBarProgressOverride;
			}
			EventDelegate.Add(actionButton.onClick, delegate
			{
				OnGetMoreInfo();
			});
		}
		// With the tutorial enabled, the tutorial mission's action button gets a highlight named
		// "CollectButton".
		if (_app.GetGlobalConfig().enableFTUE && missionProtoID == FTUEManager.FTUEMissionProtoID)
		{
			actionButton.gameObject.AddComponent<UIHighlight>().highlightName = "CollectButton";
		}
	}

	public void Teardown()
	{
		_app = null;
	}

	public void OnGetMoreInfo()
	{
		_app.GetEventManager().QueueEvent(new ObjectEvent(MissionsUC.MissionGetMoreInfoEventName, _missionProtoID));
	}
}
