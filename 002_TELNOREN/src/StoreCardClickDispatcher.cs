using UnityEngine;

/// <summary>
/// Initially create for the RandomizedOffers, but can be used to implement any store card functionality
/// Created just to destroy the chain of dependencies in the instatiated prefabs causing MissingReference errors.
/// </summary>
public class StoreCardClickDispatcher : MonoBehaviour
{
    [SerializeField]
    private CurrencyButton currencyButton;
    [SerializeField]
    private StoreCardHub storeCardController;
    
    /// <summary>
    /// Determine who the click should be dispatched to, based on the click action in the offer
    /// </summary>
    public void OnClick()
    {
        var offer = storeCardController.Offer;

        // Clicks on a missing offer or an expired timed offer are ignored.
        if (offer != null && (!offer.expires || ServerTime.Now < offer.endTime))
        {
            switch (offer.clickAction)
            {
                case StoreManagerV2.ClickAction.Purchase:
                    // Runs the button's own onClick delegates, so purchasing follows the same path
                    // as a direct button press.
                    EventDelegate.Execute(currencyButton.button.onClick);
                    break;

                case StoreManagerV2.ClickAction.GachaInfo:
                    var currentState = RalveRen.Instance.GetGameStateManager().GetCurrentState();
                    // check to see whether we are running from the watchtower
                    if (currentState.Name == WatchtowerState.StateKey)
                    {
                        // this will open the gacha drop table directly from the watchtower
                        GachaDropInfoHub.Show(storeCardController.Offer.id);
                    }
                    else
                    {
                        // in this case we are in the event store as the current state but we need a scroll update so we need to call the 
                        // regular store manager
                        EventDelegate.Execute(currencyButton.button.onClick);
                    }
                    break;
            }
        }
    }
}
