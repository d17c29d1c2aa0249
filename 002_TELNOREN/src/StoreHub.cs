using System.Collections.Generic;
using Json;
using System;
using System.Linq;
using UnityEngine;

public class StoreHub : UIElement, IEventListener
{
    // Serialized Attributes
    [SerializeField]
    private UIButton backButton;
    
    /// <summary>
    /// Set in OnEnter and cleared in OnExit, so it is only valid while the store is entered.
    /// </summary>
    private StoreManagerV2 _storeManager = null;

    private List<StoreTabHub> _tabs = new List<StoreTabHub>();

    /// <summary>
    /// The JSON passed to OnEnter. LoadCategory writes the shown tab's product type back into it
    /// and blanks the reward keys.
    /// </summary>
    private Json.Value _args = null;

    private StoreTabHub _currentTab = null;

    private UITopBarHub _topbarHub = null;

    /// <summary>
    /// Keyed by product type. Two ButtonTabs in the scene with the same ProductType would make
    /// Dictionary.Add throw in Init.
    /// </summary>
    private Dictionary<StoreProductType, ButtonTab> _buttonTabs = new Dictionary<StoreProductType, ButtonTab>();

    private StoreHubParams _data = null;

    /// <summary>
    /// Used both to open this UI and, in OnBack, to go back past it.
    /// </summary>
    private static readonly string UIKey = "store";

    // Displays this UI with the given params.
    public static void Show(StoreProductType productType = StoreProductType.None)
    {
        RalveRen.Instance.GetURLHandler().HandleURL(
            "ui://show" + 
            "?uikey=" + UIKey + 
            "&uirollback=safe" + 
            "&uitransition=" + UITransitionManager.Transition.FadeOutInViaBlack +
            "&uilayer=" + UILayerEnums.StorePopupLayer +
            "&productType=" + productType +
            "&uicommandmode=" + "alwaysadd" );
    }

    /// <summary>
    /// Passes the reward's type, ID and rank. Init later turns them into a product type through the
    /// store manager's GetTab.
    /// </summary>
    public static void Show( Reward reward )
    {
        RalveRen.Instance.GetURLHandler().HandleURL(
            "ui://show" + 
            "?uikey=" + UIKey + 
            "&uirollback=safe" + 
            "&uitransition=" + UITransitionManager.Transition.FadeOutInViaBlack +
            "&uilayer=" + UILayerEnums.StorePopupLayer +
            "&rewardType=" + reward.Type + 
            "&rewardId=" + reward.ID +
            "&rewardRank=" + reward.Rank +
            "&uicommandmode=" + "alwaysadd" );
    }

    /// <summary>
    /// Unlike the other two overloads, this URL carries no `uicommandmode` parameter.
    /// </summary>
    public static void Show( string productName )
    {
        RalveRen.Instance.GetURLHandler().HandleURL(
            "ui://show" +
            "?uikey=" + UIKey +
            "&uirollback=safe" +
            "&uitransition=" + UITransitionManager.Transition.FadeOutInViaBlack +
            "&uilayer=" + UILayerEnums.StorePopupLayer +
            "&productName=" + productName );
    }

    // A structure used to store and parse the data necessary to spawn this ui.
    private class StoreHubParams
    {
        public string productName = string.Empty;
        public StoreProductType productType = StoreProductType.None;
        public string rewardType = string.Empty;
        public string rewardId = string.Empty;
        public int rewardRank = 0;

        /// <summary>
        /// Every field keeps its default when its key is missing, and all defaults stay when `args`
        /// is null.
        /// </summary>
        public StoreHubParams(Json.Value args)
        {
            if( args == null )
            {
                return;
            }

            if(!args["productType"].IsNull )
            {
                productType = args["productType"].AsEnum<StoreProductType>();
            }
            if(!args["productName"].IsNull )
            {
                productName = args["productName"].AsString;
            }
            if(!args["rewardType"].IsNull )
            {
                rewardType = args["rewardType"].AsString;
            }
            if(!args["rewardId"].IsNull )
            {
                rewardId = args["rewardId"].AsString;
            }
            if(!args["rewardRank"].IsNull )
            {
                rewardRank = args["rewardRank"].AsInt;
            }
        }
    }

    protected override void OnEnter(int direction, System.Object param)
    {
        _args = param as Json.Value;
        // `param` must be null or a Json.Value. A null param leaves `_args` null.
        DebugUtils.Assert(param == null || _args != null, "Only a json object may be passed to the store controller.");

        _storeManager = RalveRen.Instance.GetStoreManagerV2();

        // Turned off while the store is open and set back to true in OnExit.
        RalveRen.Instance.CheckBackgroundRelaunch = false;
        RalveRen.Instance.GetFadeToColor().FadeIn(Color.black, 0.1f);

        _data = new StoreHubParams(_args);

        // Refresh the offers
        _storeManager.RefreshOffers(OnOffersRefreshed);

        // Create the top bar
        UITopBarHub.UITopBarParams topBarParams = new UITopBarHub.UITopBarParams
        {
            currencies = new List<string>
            {
                Currency.AutoResolveTicket,
                Currency.Tempus,
                Currency.HeroPoints,
                Currency.PvP,
                Currency.Energy,
                Currency.Stamina
            }
        };

        _topbarHub = UITopBarHub.Show(topBarParams);

        // Rename the topbar for debugging
        _topbarHub.gameObject.name += " (Store)";

        if (!_storeManager.SeenStoreToday)
        {
            _storeManager.SendSeenStoreToday();
        }

        // The floaters are hidden while the store is open and shown again in OnExit.
        FloatersUIController floatersUIController = FindObjectOfType<FloatersUIController>();
        if (floatersUIController != null)
        {
            floatersUIController.HideAll();
        }

        // Paired with DetachListener in OnExit. Without that, purchase events would reach a store
        // that has exited.
        RalveRen.Instance.GetEventManager().AddListener(this, StoreManagerV2.StorePurchasedSuccessful);
    }

    private void OnOffersRefreshed()
    {
        // Unity's overloaded equality makes a destroyed object compare equal to null, so this
        // catches a callback that arrives after the object is gone.
        if (this == null)
        {
            // Not valid anymore.  Just leave
            return;
        }

        if( !IsEntered )
        {
            // We are already not using this
            return;
        }

        _storeManager.RequestInAppProductData( false, () =>
        {
            // The product data request is also asynchronous, so both checks are repeated before
            // building the tabs.
            if( this == null || !IsEntered )
            {
                return;
            }
            Init( _data );
        });
    }

    /// <summary>
    /// Decides which tab to open and builds the tab and button lookups. A reward sets the product
    /// type first, and a product name checked afterwards overrides it. For example, with a reward
    /// and a product name whose offer is also in the special tab, the Special tab opens.
    /// </summary>
    private void Init(StoreHubParams data)
    {
        StoreTabHub chosenTab = null;

        // Does the arg modify the product type?
        if (!string.IsNullOrEmpty(data.rewardType) && !string.IsNullOrEmpty(data.rewardId))
        {
            var reward = new Reward();
            reward.ID = data.rewardId;
            reward.Type = data.rewardType;
            reward.Rank = data.rewardRank;
            data.productType = _storeManager.GetTab(reward);
        }

        if ( !string.IsNullOrEmpty( data.productName ) )
        {
            StoreManagerV2.StoreOffer offer = _storeManager.GetProduct( data.productName );
            if(offer.alsoInSpecialTab)
            {
                data.productType = StoreProductType.Special;
            }
            else
            {
                data.productType = offer.type;
            }
        }

        // Find all the tabs
        _tabs.Clear();
        // Every tab found is deactivated. LoadCategory reactivates only the chosen one. If several
        // tabs share the product type, the last one found is chosen.
        StoreTabHub[] allTab = GetComponentsInChildren<StoreTabHub>();
        for (int i = 0, iMax = allTab.Length; i < iMax; i++)
        {
            StoreTabHub tab = allTab[i];

            // Let us enable the tabs when we're ready
            tab.gameObject.SetActive(false);

            if (data.productType == tab.ProductType)
            {
                chosenTab = tab;
            }
            _tabs.Add(tab);
        }

        //find all the button tab to turn them on to off
        _buttonTabs.Clear();
        // Searches the whole scene, not only this object's children.
        ButtonTab[] btnTabs = FindObjectsOfType<ButtonTab>();
        for( int i = 0, iMax = btnTabs.Length; i < iMax; i ++ )
        {
            ButtonTab btnTab = btnTabs[i];
            _buttonTabs.Add(btnTab.ProductType, btnTab);
        }

        // If product type was specific, go to its specific category immediately
        // Otherwise, load the first category
        if (chosenTab != null)
        {
            LoadCategory(chosenTab, data.productName);
        }
        else
        {
            // Falls back to the first tab found, so at least one StoreTabHub child is required.
            LoadCategory(_tabs[0], data.productName);
        }

        FTUEManager ftueManager = RalveRen.Instance.GetFTUEManager();

        // Looks for a fixed offer's card only in the tab just shown. If it is there, a highlight
        // is added to its clickable object and the FirstStoreView FTUE event is fired.
        var targetCard = _currentTab.GetButtonGameObjectByOfferId("proto_loottable_store_premiumhc_001");
        if (targetCard != null)
        {
            var highlight = targetCard.AddComponent<UIHighlight>();
            highlight.highlightName = "FirstPurchaseHighlight";
            ftueManager.TriggerEvent("FirstStoreView");
        }
    }

    /// <summary>
    /// Switches the shown tab. Hide on the previous tab tears it down and clears its cards before
    /// the new tab is activated and built. When `tab` is already the current tab, as after a
    /// purchase, this hides, clears and rebuilds it with fresh data. The product name only tells
    /// the tab which card to scroll to.
    /// </summary>
    private void LoadCategory(StoreTabHub tab, string productName)
    {
        if (_currentTab != null)
        {
            _currentTab.Hide();

            // Disable the tab to save on overdraw.
            _currentTab.gameObject.SetActive(false);
        }

        tab.gameObject.SetActive(true);
        tab.Show(_storeManager, productName, _topbarHub);
        _currentTab = tab;

        // turn off all the tabbutton but one is on
        ButtonTab[] tabsButton = FindObjectsOfType<ButtonTab>();
        for( int i = 0, count = tabsButton.Length; i < count; i ++ )
        {
            ButtonTab btnTab = tabsButton[i];
            btnTab.On = tab.ProductType == btnTab.ProductType;
        }

        // Keeps the stored args in line with the tab now shown and drops the reward that may have
        // chosen the first tab.
        _args["productType"] = Json.Factory.CreateString(tab.ProductType.ToString());
        _args["rewardType"] = Json.Factory.CreateString(String.Empty);
        _args["rewardId"] = Json.Factory.CreateString(String.Empty);
    }

    protected override void OnExit(int direction, bool terminating)
    {
        // When terminating, the top bar is not removed here and the reference is kept.
        if (!terminating && _topbarHub != null)
        {
            _topbarHub.Remove();
            _topbarHub = null;
        }

        RalveRen.Instance.CheckBackgroundRelaunch = true;

        _currentTab = null;
        _buttonTabs.Clear();

        FloatersUIController floatersUIController = FindObjectOfType<FloatersUIController>();
        if (floatersUIController != null)
        {
            floatersUIController.ShowAll();
        }

        // Each tab releases its card and refresh-section resources before the list is emptied.
        for (int i = 0; i < _tabs.Count; i++)
        {
            _tabs[i].Teardown();
        }
        _tabs.Clear();

        RalveRen.Instance.GetEventManager().DetachListener(this, StoreManagerV2.StorePurchasedSuccessful);

        _storeManager = null;
    }

    /// <summary>
    /// Opens the first tab with the given type without a card to scroll to. A type with no tab does
    /// nothing.
    /// </summary>
    public void SwitchCategory(StoreProductType productType)
    {
        for (int i = 0, iMax = _tabs.Count; i < iMax; i++)
        {
            StoreTabHub tab = _tabs[i];
            if (tab.ProductType == productType)
            {
                LoadCategory(tab, string.Empty);
                return;
            }
        }
    }

    /// <summary>
    /// Only IAP offers are reported as invalid purchases. The offers are then refreshed, which
    /// reloads the current tab, and a popup shows the localized title with `errMsg` used as a
    /// localization key.
    /// </summary>
    private void OnPurchaseFailed(string errMsg, StoreManagerV2.StoreOffer offer = null)
    {
        RalveRen app = RalveRen.Instance;

        if (offer != null && offer.IsIAP())
        {
            app.GetTrackingManager().TrackInvalidPurchase(offer);
        }

        _storeManager.RefreshOffers(OnRefreshOffersPurchaseFailed);

        var localization = app.GetLocalizationManager();
        Helpers.QueueBasicPopup(localization.T("tf_purchase_failed"),
                                localization.T(errMsg),
                                null,
                                null,
                                true,
                                layer: UILayerEnums.ConfirmationLayer);
    }

    private void OnRefreshOffersPurchaseFailed()
    {
        // Skips the reload if the store object was destroyed before the refresh returned.
        if (this == null)
        {
            // Not valid anymore.  Just leave
            return;
        }

        LoadCategory(_currentTab, string.Empty);
    }

    // UI Event Handlers
    // Provides a convenient location to hook up functions from the inspector.
    public override void OnBack()
    {
        RalveRen app = RalveRen.Instance;
        if (IsEntered && app != null)
        {
            // While the UI queue is busy, the back button is left clickable and nothing is queued,
            // so the press can be tried again.
            if (app.GetUIManager().QueueIsBusy)
            {
                backButton.isClickEnabled = true;
                return;
            }

            // Goes back one step past this UI with destructive rollback.
            app.GetURLHandler().HandleURL(
                "ui://gobackpast" +
                "?uikey=" + UIKey + 
                "&n=1" +
                "&uirollback=destructive" +
                "&uitransition=" + UITransitionManager.Transition.FadeOutInViaBlack);
        }
    }

    public bool HandleEvent(IEvent evt)
    {
        // Only the purchase-success event is handled, by rebuilding the current tab. The method
        // returns false for every event.
        if(evt.GetName().Equals(StoreManagerV2.StorePurchasedSuccessful))
        {
            LoadCategory(_currentTab, string.Empty);
        }

        return false;
    }
}
