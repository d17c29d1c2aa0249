/*
 * Inbox detail row that lists a message's rewards in a grid and labels them as claimed or
 * unclaimed. Setup clears earlier widgets, adds one per reward of a valid type, and returns true
 * whenever the list is non-empty, even if no reward was valid. OnUpdate refreshes the header from
 * the stored message each time it runs, and Teardown drops both the message and the widgets.
 */
using UnityEngine;

public class InboxDetailRewards : InboxDetailItem
{
    [SerializeField]
    private UIGrid rewardsGrid = null;
    [SerializeField]
    private UIScrollView rewardsScrollView = null;
    [SerializeField]
    private UILabel rewardsHeader = null;

    private InboxMessage _data = null;

    public override bool Setup(RalveRen app, InboxDisplayFormatManager.Format format, InboxMessage data)
    {
        _data = data;

        TeardownRewards();
        var rewards = data.GetRewardsList(format.Field);
        if (rewards != null && rewards.Count > 0)
        {
            for (int i = 0; i < rewards.Count; ++i)
            {
                if (Reward.IsValidRewardType(rewards[i].Type))
                {
                    // add the reward widget
                    Helpers.CreateItemUIElementForReward(app, rewards[i],
                        rewardsGrid, rewardsGrid,
                        Helpers.ElementFragmentSize._95, false,
                        true, ItemRewardIconHub.DecoratorDisplayMask.ALL);
                }
            }

            // The grid layout and scroll position are reset after all widgets are added.
            rewardsGrid.Reposition();
            rewardsScrollView.ResetPosition();
            return true;
        }
        return false;
    }

    public override void Teardown()
    {
        _data = null;
        
        TeardownRewards();
    }

    private void TeardownRewards()
    {
        // Teardown UI stuff
        FrameworkHelpers.ClearChildrenUnderRootObject(rewardsGrid.transform);
    }

    public override void OnUpdate(RalveRen app)
    {
        if (app != null && _data != null)
        {
            rewardsHeader.text = app.GetLocalizationManager().T(_data != null && _data.WasClaimed ? "tf_rewards_header_claimed" : "tf_rewards_header_unclaimed");
        }
    }
}
