/*
 * Shows one reward tier on the survival map. Setup labels the tier number and highlights the tier
 * that the next cleared node would reach. It then fills a scrollable grid with that tier's
 * rewards, which come from the survival rewards manager for the current server time. If the tier
 * is already cleared, the row is dimmed.
 */
using UnityEngine;
using System.Collections.Generic;

public class SurvivalModeMapRewardUIController : MonoBehaviour
{
	#region Public Members
	public UILabel					numberLabel;

	public UIScrollView				rewardScrollView;
	
	public UIGrid					rewardGrid;

	public TweenPosition			introTween;

	public UISprite					BGSprite;
	
	public UIWidget					body;

	public UILabel					threatsClearedLabel;
	#endregion		


	#region Private Members
	RalveRen 			_app;

	List<Reward> rewardList;

	List<ItemRewardIconHub> rewardIconList;

	int _rewardTier;
	#endregion
		
	void Awake()
	{

	}
	
	public void Setup(RalveRen app, int index, bool cleared)
	{
		_app = app;
	
		// The index serves as both the reward tier and the number of threats cleared, with the
		// singular label only for 1.
		numberLabel.text = "" + index;

		_rewardTier = index;

		if (index == 1)
		{
			threatsClearedLabel.text = _app.GetLocalizationManager().T("tf_survival_mode_map_threats_cleared_singular");
		}
		else
		{
			threatsClearedLabel.text = _app.GetLocalizationManager().T("tf_survival_mode_map_threats_cleared_plural");
		}

		// Reward preview for "next tier" should have this special background color.
		SurvivalModeManager survivalModeManager = _app.GetSurvivalModeManager();
		// For example, with 2 nodes cleared, tier 3 gets the special background and the gold
		// gradient.
		if (survivalModeManager.NumNodesCleared + 1 == _rewardTier)
		{
			BGSprite.spriteName = "cell_store_special";

			Color startColor = new Color(255f/255f, 251/255f, 189f/255f);
			Color endColor   = new Color(255f/255f, 209f/255f, 84f/255f);

			numberLabel.applyGradient = true;
			numberLabel.gradientTop = startColor;
			numberLabel.gradientBottom = endColor;
		}
		
		// Must run before the cleared block, which walks the rewardIconList built here.
		PopulateRewards();

		if(cleared)
		{
			body.alpha = .5f;

			for(int i = 0; i < rewardIconList.Count; i++)
			{
				rewardIconList[i].SetEnableState(false);
			}
		}

		
	}

	public void PopulateRewards()
	{
		SurvivalRewardsManager rewardsManager = _app.GetSurvivalRewardsManager();
		rewardList = rewardsManager.GetRewardsForTier(_rewardTier, _app.GetNetworkManager().CurrentServerTimeUtc);

		// Replaced on each call, so only icons from the latest call are tracked and disabled.
		rewardIconList = new List<ItemRewardIconHub>();

		for (int i = 0; i < rewardList.Count; ++i)
		{
			Reward curReward = rewardList[i];
			ItemRewardIconHub itemHub = Helpers.CreateItemUIElementForReward(_app, curReward, rewardGrid, rewardGrid, Helpers.ElementFragmentSize._95, false, false, ItemRewardIconHub.DecoratorDisplayMask.ALL);

			// Icons are built at size 95, then shrunk to 70 percent.
			itemHub.transform.localScale = new Vector3(.7f, .7f);
			
			
			// Lets a drag on an icon scroll the reward view instead of stopping at the icon.
			UIDragScrollView dragScrollView = itemHub.gameObject.AddComponent<UIDragScrollView>();
			dragScrollView.scrollView = rewardScrollView;
			
			rewardIconList.Add(itemHub);
			
		}

		
		rewardGrid.Reposition();
		
	}
}
