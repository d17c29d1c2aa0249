/*
 * Runs the store screen: OnEnter reads optional Json arguments naming a product type or a product
 * name, shows a currency top bar, hides floaters and asks the store manager to refresh offers.
 * Once offers and in-app product data arrive, Init gathers the child StoreTab components and the
 * scene's ButtonTab components, sets badges and opens the requested tab or the first one.
 * Purchases go through the purchase manager for in-app offers, or through the store manager after
 * a currency check, and any failure shows a popup and reloads the current tab after offers
 * refresh. OnExit undoes the enter steps and tears down every tab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Parameters: productType, productName
/// </summary>
public class StoreUIController : UIElement, IEventListener, IPurchaseItemController
{    
    /// <summary>
    /// LAZY ADDING PARAMS!
    /// </summary>
    private class StoreUIControllerParams
    {
        /// <summary>
        /// Defaults for when args is null or lacks a key: None and an empty name mean no specific
        /// tab or product was requested.
        /// </summary>
        public StoreProductType productType = StoreProductType.None;
        public string productName = string.Empty;
        
        public StoreUIControllerParams(Json.Value args)
        {
            if (args == null)
            {
                return;
            }

            // Each field changes only when its key is present and not null.
            if (!args["productType"].IsNull)
            {
                productType = Json.Converter.AsEnum<StoreProductType>(args["productType"]);
            }

            if (!args["productName"].IsNull)
            {
                productName = args["productName"].AsString;
            }
        }
    }

    #region Fields
    private static readonly string UIKey = "store";
    private StoreManager _storeManager;
    /// <summary>
    /// Holds the same Json object passed to OnEnter; LoadCategory writes the open tab's type back
    /// into it.
    /// </summary>
    private Json.Value _args;
    private StoreTab _currentTab;
    private List<StoreTab> _tabs = new List<StoreTab>();
    /// <summary>
    /// Filled in Init with Add, so product types must be unique among the scene's ButtonTabs, since
    /// Add throws on a duplicate.
    /// </summary>
    private Dictionary<StoreProductType, ButtonTab> _buttonTabs = new Dictionary<StoreProductType, ButtonTab>();
    private UITopBarHub _topbarHub;
    private StoreUIControllerParams _data;
    #endregion
    
    #region Methods
    /// <summary>
    /// For IEventListener
    /// </summary>
    /// <param name="evt">Evt.</param>
    public bool HandleEvent(IEvent evt)
    {
        // Returns false for every event, so nothing is handled here.
        return false;
    }
    
    public static void Show(StoreProductType productType = StoreProductType.None)
    {
        // The enum is written by name into the productType query parameter, for example None when
        // no tab is requested.
        RalveRen.Instance.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}&productType={3}",
                                                                UIKey,
                                                                UITransitionManager.Transition.FadeOutInViaBlack,
                                                                UILayerEnums.StorePopupLayer,
                                                                productType));
    }
    
    public static void Show(string productName)
    {
        // Like the other overload, but names a product; Init looks up that product's type to
        // choose the tab.
        RalveRen.Instance.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}&productName={3}",
                                                                UIKey,
                                                                UITransitionManager.Transition.FadeOutInViaBlack,
                                                                UILayerEnums.StorePopupLayer,
                                                                productName));
    }
    
    protected override void OnEnter(int direction, object param)
    {           
        _args = param as Json.Value;
        // A non-Json param becomes null through the as cast; the assertion catches that case while
        // still allowing no param at all.
        DebugUtils.Assert(param == null || _args != null, "Only a json object may be passed to the store controller.");
       
        _storeManager = RalveRen.Instance.GetStoreManager();

        // Cleared here and set back to true in OnExit, so the flag is off only while the store is
        // entered.
        RalveRen.Instance.CheckBackgroundRelaunch = false;

        // Fix for undesired blue flash when fading out of the store.
        RalveRen.Instance.GetFadeToColor().FadeIn(Color.black, .1f , null);

        // Parsed here and kept in a field because Init runs later from a callback.
        _data = new StoreUIControllerParams(_args);

        // Init is not called here; it is chained through OnOffersRefreshed and then
        // RequestInAppProductData, so tabs are built only after both finish.
        _storeManager.RefreshOffers(OnOffersRefreshed);

        var topBarParams = new UITopBarHub.UITopBarParams
        {
            currencies = new List<string> { Currency.AutoResolveTicket, Currency.Tempus, Currency.HeroPoints, Currency.PvP, Currency.Energy, Currency.Stamina }
        };

        // Removed again in OnExit unless that exit is terminating.
        _topbarHub = UITopBarHub.Show(topBarParams);

        // for debugging
        _topbarHub.gameObject.name += " (Store)";

        FloatersUIController floatersController = UnityEngine.Object.FindObjectOfType<FloatersUIController>();

        if (floatersController != null)
        {
            // Floaters stay hidden while the store is open and are shown again in OnExit.
            floatersController.HideAll();
        }
    }
    
    private void OnOffersRefreshed()
    {
        // If _this was unloaded, don't initialize store UI. Killing Facepunch.
        if (this == null)
        {
            // Unity's overloaded equality reports a destroyed object as null, so a callback that
            // arrives after this component is destroyed stops here.
            return;
        }

        // Make sure we haven't exited the store before Init is called. Killing Facepunch.
        if (!IsEntered)
        {
            // The refresh can finish after the player has left; without this check Init would
            // build tabs on a screen that has exited.
            return;
        }

        // Init receives _data, the params parsed in OnEnter.
        _storeManager.RequestInAppProductData(false, () => { Init(_data); });
    }

    protected override void OnExit(int direction, bool terminating)
    {        
        // A terminating exit skips removing the top bar; otherwise it is removed and the reference
        // cleared.
        if (!terminating && _topbarHub != null)
        {
            _topbarHub.Remove();
            _topbarHub = null;
        }

        RalveRen.Instance.CheckBackgroundRelaunch = true;
        
        _currentTab = null;
        _buttonTabs.Clear();

        FloatersUIController floatersController = UnityEngine.Object.FindObjectOfType<FloatersUIController>();

        if (floatersController != null)
        {
            floatersController.ShowAll();
        }

        // Each tab tears down its own content before the list is emptied, so the next Init starts
        // from a fresh list.
        for (int i = 0; i < _tabs.Count; i++)
        {
            _tabs[i].Teardown();
        }
        _tabs.Clear();
        
        // After exit this is null; OnPurchaseSuccessful checks for that and logs a warning instead
        // of forwarding.
        _storeManager = null;
    }
    
    public void SwitchCategory(StoreProductType productType)
    {
        for (int i = 0, l = _tabs.Count; i < l; ++i)
        {            
            StoreTab tab = _tabs[i];
            if (tab.ProductType == productType)
            {
                // Only the first tab with a matching type loads, with no product targeted; if none
                // matches, nothing changes.
                LoadCategory(tab, string.Empty);
                break;
            }
        }
    }
    
    public void PurchaseOffer(StoreManager.StoreProductOffer offer)
    {
        if (offer.IsIAP())
        {
            var purchaseManager = RalveRen.Instance.GetPurchaseManager();
            // In-app offers skip the local currency check and use the same success and failure
            // callbacks.
            purchaseManager.PurchaseProduct(offer, OnPurchaseSuccessful, OnPurchaseFailed);
        }
        else
        {    
            RalveRen app = RalveRen.Instance;
            if(!app.GetProfile().HasEnoughCurrencies(offer.cost.AsList()))
            {
                string errMsg = "tf_store_not_enough_currency";
                // On a shortfall the failure path runs with a localization key and no offer, so no
                // invalid-purchase tracking happens.
                OnPurchaseFailed(errMsg);
                return;
            }
            
            _storeManager.PurchaseOffer(offer, OnPurchaseSuccessful, OnPurchaseFailed);
        }
    }
    #endregion
    
    #region Helpers
    private void Init(StoreUIControllerParams data)
    {        
        StoreTab activeTab = null;

        if (!string.IsNullOrEmpty(data.productName))
        {
            StoreManager.StoreProduct product = _storeManager.GetProduct(data.productName);
            // A named product's own type replaces any requested type, so the product decides which
            // tab opens.
            data.productType = product.type;
        }
                
        _tabs.Clear();

        StoreTab[] tabs = GetComponentsInChildren<StoreTab>();
        for (int i = 0, l = tabs.Length; i < l; ++i)
        {            
            StoreTab tab = tabs[i];
            // Every child tab starts inactive; LoadCategory activates only the chosen one.
            tab.gameObject.SetActive(false);
            
            // When several tabs share the type, the last one found in the loop wins.
            if (data.productType == tab.ProductType)
            {
                activeTab = tab;
            }
            
            _tabs.Add(tab);
        }
        
        _buttonTabs.Clear();
        
        // ButtonTabs are searched among all active scene objects, not only this controller's
        // children.
        ButtonTab[] buttonTabs = GameObject.FindObjectsOfType<ButtonTab>();
        for (int i = 0, l = buttonTabs.Length; i < l; ++i)
        {
            ButtonTab tab = buttonTabs[i];
            _buttonTabs.Add(tab.ProductType, tab);
        }
        
        LoadBadgeCounts();
        
        // Load active tab or first tab
        if (activeTab != null)
        {
            LoadCategory(activeTab, data.productName);
        }
        else
        {
            // With no matching tab the first child tab opens, so at least one StoreTab child is
            // needed.
            LoadCategory(_tabs[0], data.productName);   
        }
        
        FTUEManager ftueManager = RalveRen.Instance.GetFTUEManager();
        // If the open tab shows this catalog entry, it gets a highlight component and the
        // first-store-view tutorial event fires; this check runs on every Init.
        GameObject premiumTopBox = _currentTab.GetButtonGameObjectByCatalogId("proto_loottable_store_premiumhc_001");
        if (premiumTopBox != null)
        {
            UIHighlight uiHighlight = premiumTopBox.AddComponent<UIHighlight>();
            uiHighlight.highlightName = "FirstPurchaseHighlight";
            ftueManager.TriggerEvent("FirstStoreView");
        }
    }

    private void LoadBadgeCounts()
    {
        LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
        
        for (int i = 0; i < _tabs.Count; i++)
        {   
            StoreTab tab = _tabs[i];

            ButtonTab buttonTab;
            if (_buttonTabs.TryGetValue(tab.ProductType, out buttonTab))
            {   
                string topBannerName = _storeManager.GetTopBannerNameByType(tab.ProductType);
                string topBannerText = string.Empty;
                
                if (!string.IsNullOrEmpty(topBannerName))
                {                 
                    topBannerText = localizationManager.T(topBannerName);
                }    
                   
                // Every tab with a matching ButtonTab gets SetBadge; without a banner name the
                // text stays empty and no localization lookup is made.
                buttonTab.SetBadge(topBannerText);
            }
        }
    }
    
    private void LoadCategory(StoreTab tab, string productName)
    {
        if (_currentTab != null)
        {
            // The previous tab is hidden and deactivated before the new one shows, so only one tab
            // is active at a time.
            _currentTab.Hide();
            _currentTab.gameObject.SetActive(false);
        }

        tab.gameObject.SetActive(true);
        
        // The tab gets this controller as its purchase handler, plus the product name, which is
        // empty on later switches.
        tab.Show(_storeManager, this, productName);
        _currentTab = tab;

        ButtonTab[] buttonTabs = GameObject.FindObjectsOfType<ButtonTab>();
        for (int i=0; i<buttonTabs.Length; ++i)
        {
            ButtonTab bt = buttonTabs[i];
            // Every scene ButtonTab is toggled so only the one matching the new tab's type reads
            // as on.
            bt.On = tab.ProductType == bt.ProductType;
        }

        if (_args != null)
        {
            // Records the open tab's type in the args object this screen was entered with.
            _args["productType"] = Json.Factory.CreateString(tab.ProductType.ToString());
        }
    }
    
    public void OnPurchaseSuccessful(List<Reward> rewards, StoreManager.StoreProductOffer offer)
    {      
        if (_storeManager != null)
        {
            _storeManager.OnPurchaseSuccessful(rewards, offer);
        }
        
        else
        {
            LoggingManager.LogWarning("StoreUIController: OnPurchaseSuccessful - the storeManager is null");
        }
    }
    
    private void OnPurchaseFailed(string errMsg, StoreManager.StoreProductOffer offer=null)
    {
        RalveRen app = RalveRen.Instance;

        if( offer != null && offer.IsIAP() )
        {   
            // Only failed in-app offers are tracked; the currency shortfall path passes no offer.
            app.GetTrackingManager().TrackInvalidPurchase(offer);
        }

        // Offers are refreshed after any failure, and the current tab is reloaded once that
        // finishes.
        _storeManager.RefreshOffers(OnRefreshOffersPurchaseFailed);

        LocalizationManager localizationManager = app.GetLocalizationManager();
        // errMsg is used as a localization key for the popup body.
        Helpers.QueueBasicPopup(localizationManager.T("tf_purchase_failed"), localizationManager.T(errMsg));
    }
    
    private void OnRefreshOffersPurchaseFailed()
    {
        if (this == null)
        {
            // Same destroyed-object check as in OnOffersRefreshed, since this callback can arrive
            // after the screen is gone.
            return;
        }
        
        LoadCategory(_currentTab, string.Empty);
    }
    #endregion

    #region Overrides

    [SerializeField]
    UIButton backButton;
    
    public override void OnBack()
    {
        RalveRen app = RalveRen.Instance;

        if (IsEntered == true && app != null)
        {
            if(app.GetUIManager().QueueIsBusy)
            {
                // While the UI queue is busy, back is ignored and the button is re-enabled so the
                // player can press it again.
                backButton.isClickEnabled = true;
                return;
            }

            // Goes back one step past this screen's key with a destructive rollback and the same
            // fade used by Show.
            app.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}",
                                                        UIKey,
                                                        UITransitionManager.Transition.FadeOutInViaBlack));
        }
    }

    #endregion

    #region Button events

    public void OnStoreClose()
    {
        // The close button shares OnBack's entered and busy-queue checks.
        OnBack();
    }

    #endregion
}
