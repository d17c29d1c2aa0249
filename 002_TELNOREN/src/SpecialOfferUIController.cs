/*
 * Popup that shows the store's special offers through an embedded StoreTabHub and counts down to
 * the first active offer's expiry. Setup shows the tab and registers a repeating task with the app
 * that calls UpdateTimer; Teardown closes the popup and cancels that task. When no active offers
 * remain, UpdateTimer and the purchase-success callback close the popup. The purchase callbacks
 * refresh the offers and rebuild the tab only while this Unity object still exists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SpecialOfferUIController : PopupBehaviour
{
    // Constants
    public static readonly string UIKey = "watchtower.specialOfferPopup";

    // Settings
    public StoreTabHub tab;
    public UILabel timerLabel;

    // References
    RalveRen _app;

    // Variables
    int _updateTask = -1;

    protected override void Setup(IPopupData _data, bool _permanent)
    {
        _app = RalveRen.Instance;
        tab.Show(_app.GetStoreManagerV2(), string.Empty, null);
        _updateTask = _app.AddTask(() => { UpdateTimer(); }, 1, true);
        // Calls UpdateTimer once right away so the label is filled before the first task run.
        UpdateTimer();
    }

    protected override void Teardown()
    {
        Close();
        
        if (_updateTask != -1)
        {
            _app.CancelTask(_updateTask);
            _updateTask = -1;
        }
        
        _app = null;
    }
    
    public static void Show(int importance = 10, string uiGroupIdentifier = null)
    {
        RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, null, 145, importance, null, false, uiGroupIdentifier, false);
    }

    public void UpdateTimer()
    {
        // Get the first special offer and update the global timer
        var offers = RalveRen.Instance.GetStoreManagerV2().GetActiveSpecialOffers();

        if (offers.Count > 0)
        {
            SpecialOffer offer = offers[0];
            long timeNow = ServerTime.Now;
            // Remaining time is clamped at zero. With an expiry of 1000 and a current time of
            // 1060, 0 is formatted rather than -60.
            long timeLeft = (offer.expireTimestamp - timeNow) > 0 ? (offer.expireTimestamp - timeNow) : 0;
            
            timerLabel.text = TimeHelpers.FormatTimeRemaining(RalveRen.Instance.GetLocalizationManager(), timeLeft);
        }
        else
        {
            // With no active offers left, the popup closes itself.
            OnBackClicked();
        }
    }

    public void OnBackClicked()
    {
        tab.Hide();
        Close();
    }

    private void DisablePurchaseButtons()
    {
    }

    public void PurchaseOffer(StoreManagerV2.StoreOffer offer)
    {
        DisablePurchaseButtons();
        _app.GetStoreManagerV2().PurchaseOffer(offer);
    }

    void OnPurchaseSuccessful(List<Reward> rewards, StoreManagerV2.StoreOffer offer)
    {
        // The cast uses Unity's object equality, which reports a destroyed component as null, so
        // the UI is refreshed only while the popup still exists.
        if ((UnityEngine.Object)this != null)
        {
            var offers = _app.GetStoreManagerV2().GetActiveSpecialOffers();
            if (offers.Count <= 0)
            {
                OnBackClicked();
            }
            else
            {
                OnOffersChanged();
            }
        }

        // The store manager is told about the purchase whether or not the popup still exists.
        _app.GetStoreManagerV2().OnPurchaseSuccessful(rewards, offer);
    }

    void OnPurchaseFailed(string errMsg, StoreManagerV2.StoreOffer offer = null)
    {
        // Only IAP offers are reported to tracking as invalid purchases, and a null offer skips
        // the check.
        if (offer != null && offer.IsIAP())
        {
            _app.GetTrackingManager().TrackInvalidPurchase(offer);
        }

        if ((UnityEngine.Object)this != null)
        {
            OnOffersChanged();
        }

        LocalizationManager lm = _app.GetLocalizationManager();
        // The error message is used as a localization key for the body of the failure popup.
        Helpers.QueueBasicPopup(lm.T("tf_purchase_failed"), lm.T(errMsg), null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer, 0f);
    }

    void OnOffersChanged()
    {
        _app.GetStoreManagerV2().RefreshOffers(() => {
            tab.ForceRebuild();
        });
    }
}
