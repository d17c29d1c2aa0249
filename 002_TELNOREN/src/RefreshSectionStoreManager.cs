using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages the randomized offers we get for every different hub
/// </summary>
public class RefreshSectionStoreManager : MonoBehaviour
{
    public UILabel CoolDownTimer;

    public StoreCardHub[] Cards = new StoreCardHub[4];
    
    private StoreManagerV2 _storeManager;
    private LocalizationManager _loc;
    private RalveRen _app;
    private long _lengthOfRollOver;
    private long _currentRollOver;
    private StoreProductType _storeProductType;
 
    /// <summary>
    /// Once the player clicks refresh we ask the store manager to ask to the backend for a new set of offers
    /// </summary>
    public void OnRefreshClicked()
    {
        if (_storeManager.canRefresh())
        {
            var cost = new List<Currency>();

            var randomizedCost = _storeManager.GetRefreshRandomizedCost(_storeProductType.ToString());

            //If there is no fee associated to the refresh we don't show the popup
            if (randomizedCost.Value != 0)
            {
                cost.Add(randomizedCost);
                GenericPurchaseController.ShowPopup( _loc.T("tf_refresh_randomized_offer_title"),
                    _loc.T("tf_refresh_randomized_offer_desk"),
                    "refresh_offers",
                    cost,
                    (popup) =>
                    {
                        // The popup is closed before the refresh request, so the refresh runs with
                        // the confirmation already dismissed.
                        popup.Close();
                        _storeManager.RefreshRandomizedOffers(_storeProductType.ToString());
                    },
                    _loc.T("tf_refresh"), PopupManager.ClosePopup, _loc.T("tf_cancel"));
            }
            else
            {
                LoggingManager.LogError("RefreshSectionStoreManager: No cost for the refresh");
            }
        }
    }

    /// <summary>
    /// Add a new card to the list, this cards gets activated and setup
    /// </summary>
    /// <param name="goodOffer"></param>
    public void AddCard(StoreManagerV2.StoreOffer goodOffer)
    {
        // Fills the first inactive slot. If all slots are active, the offer is dropped with no
        // signal.
        for (int i = 0; i < Cards.Length; i++)
        {
            var card = Cards[i];
            if (!card.gameObject.activeSelf)
            {
                card.gameObject.SetActive(true);
                card.SetupCard(goodOffer);
                break;
            }
        }
    }

    /// <summary>
    /// Clean all the cards before starting a new set of offers
    /// </summary>
    public void Clear()
    {
        foreach (var card in Cards)
        {
            card.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Setup the controller
    /// </summary>
    /// <param name="storeManager"></param>
    /// <param name="app"></param>
    public void Setup(StoreManagerV2 storeManager, RalveRen app, StoreProductType storeProductType)
    {
        _storeManager = storeManager;
        _loc = app.GetLocalizationManager();
        _app = app;
        // The config value is in hours and is turned into seconds. A zero value would make the
        // division in Update fail.
        _lengthOfRollOver = 3600 * _app.GetGlobalConfig().StoreSocialTabRollOver;
        _storeProductType = storeProductType;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Update the counter that tells the player how much time until the next roll-over happens
    /// </summary>
    void Update()
    {
        // _loc is only set between Setup and Teardown, so Update does nothing outside that window.
        if (_loc != null)
        {
            long currentTimeSec = _app.GetNetworkManager().CurrentServerTimeUtc;
            // This is the index of the current roll-over period, not a timestamp. For example,
            // with StoreSocialTabRollOver = 4 the period is 14400 s, and time 30000 gives period
            // 2.
            long nextRollOverTimestamp = currentTimeSec/_lengthOfRollOver;

            // _currentRollOver starts at 0, so the first frame after Setup usually counts as a
            // roll-over and refreshes the offers once.
            if (_currentRollOver != nextRollOverTimestamp)
            {
                RollOverHappened();
                _currentRollOver = nextRollOverTimestamp;
            } 

            // This gives the seconds until the next period starts. In the example, (2 + 1) * 14400
            // - 30000 = 13200.
            long remainingTime = ((nextRollOverTimestamp + 1) * _lengthOfRollOver) - currentTimeSec;

            CoolDownTimer.text = _loc.T("tf_refresh_randomized_time_left_pattern",
                "time", TimeHelpers.FormatTimeRemaining(_loc, remainingTime));
        }
    }

    /// <summary>
    /// When the cooldown meter finishes we need to generate a new set of offers and clean the component
    /// </summary>
    private void RollOverHappened()
    {
        _storeManager.RefreshOffers(() =>
        {
            if (_app != null)
            {
                _app.GetEventManager().TriggerEvent(new ObjectEvent(StoreManagerV2.StorePurchasedSuccessful));
            }
            
        });
    }

    public void Teardown()
    {
        _storeManager = null;
        _loc = null;
        _app = null;
        // Clear runs after the references are nulled, so it must not depend on them.
        Clear();
    }
}
