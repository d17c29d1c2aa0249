using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// <para>
/// This is a UIElement for displaying a store pack and its rewards. In addition to
/// requiring pack json data to be pre-downloaded, the state of the profile is a
/// factor if you are to make use of functions that rely on offer state, such as
/// buttons.
/// </para>
/// 
/// <para>
/// Just like other UIElements, this element can be pushed onto the stack with a URL
/// that includes following UI key.
///     gachaDropInfo
///
/// The element can also be pushed into code like any other UIElement push. The only
/// parameter is the product ID string, which is used to look up the store offer.
/// </para>
/// 
/// <para>
/// Notes:<br></br>
/// This controller should not be used before the _offer json objects have been reliably
/// populated, which is true after the first store request.
/// </para>
/// </summary>
public class GachaDropInfoHub : UIElement, IEventListener
{

    ////////////////////////////////////////////////////////////////////////
    #region Inspector
    ////////////////////////////////////////////////////////////////////////

    public UILabel BundleLabel;                     // Title label.
    public UILabel DescriptionLabel;                // A sentence breifly describing the store pack.
    public UILabel TextLabel;                       // Flower text that describes the pack but may otherwise be left blank.
    public UILabel TimeLabel;
    public UILabel SalesTextLabel;
    public UIWidget[] RewardsPanels;                // The panel containing all rewards.
    public UILabel[] RewardsLabels;                                         // The panel containing labels for all rewards collections.
    public UIButton Backbutton;
    public CurrencyButton buyButton;                // Buy now button.
    public UILabel SoldOutLabel;
    public UIScrollView ScrollView;

    #endregion

    ////////////////////////////////////////////////////////////////////////
    #region Properties
    ////////////////////////////////////////////////////////////////////////

    private RalveRen _app;
    private StoreManagerV2 _storeManager;
    private StoreManagerV2.StoreOffer _offer;   // The main pack currently being
                                                // displayed, selected from the URL
                                                // that launched the popup. 
    private GachaInfoParams _data;
    #endregion

    ////////////////////////////////////////////////////////////////////////
    #region Look-In Additions
    ////////////////////////////////////////////////////////////////////////

    public GameObject lookInPanel;     // New look-in specification: This is the main panel for all of the reward panels.
    public GameObject[] PanelType;
    public List<Reward>[] subLootTables;
    #endregion

    public static readonly string UIKey = "gachaDropInfo";

    public static void Show(string productID)
    {
        URLHandler urlHandler = RalveRen.Instance.GetURLHandler();

        // ORDER MATTERS HERE! UIKey must be first or else router will consider productID the first arg.
        //                                                       ex) ui://show?productID=premium1&uikey=popupLookInOfferA
        string url = string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}&productID={3}", UIKey, UITransitionManager.Transition.FadeOutInViaBlack, UILayerEnums.StorePopupLayer, productID);
        urlHandler.HandleURL(url);
    }

    private EventManager _eventManager;
    private List<UIWidget> cards = new List<UIWidget>();

    ////////////////////////////////////////////////////////////////////////
    #region UIElement Callbacks
    ////////////////////////////////////////////////////////////////////////

    // Populate Offer state and update UI wtih popup's looot data.
    protected override void OnEnter(int direction, object param)
    {
        _app = RalveRen.Instance;
        _storeManager = _app.GetStoreManagerV2();

        Json.Value json = param as Json.Value;
        // A null param is allowed and gives an empty productID. Any non-Json object fails the
        // assert and is likewise treated as having no arguments.
        DebugUtils.Assert(param == null || json != null, "Only a json object may be passed to the store Look-in controller.");
        _data = new GachaInfoParams(json);

        // Populate _offer state.
        _offer = _storeManager.GetOffer(_data.productID);
        if (_offer == null)
        {
            return;
        }

        // The top bar starts with no currencies. populateRewards rebuilds it once the look-in data
        // says which currencies the rewards and cost use.
        UITopBarHub.UITopBarParams topBarParams = new UITopBarHub.UITopBarParams() { currencies = new List<string>() };

        // Update buy-button state.
        if (buyButton != null && _offer != null)
        {
            // This call and the label code below it dereference _offer; a product ID that finds no
            // offer returns early above.
            UpdateCurrencyButton();
        }

        // Reset gacha purchasing tracker
        _app.GetGachaPurchaseController().waitingOnTransaction = false;

        _topbarHub = UITopBarHub.Show(topBarParams);
        _topbarHub.gameObject.name += " (Gacha Info)";

        // Update UI wtih popup's loot data.
        LocalizationManager loc = _app.GetLocalizationManager();
        SetLabel(loc, BundleLabel, _offer.title);
        SetLabel(loc, DescriptionLabel, _offer.description);
        SetLabel(loc, TextLabel, _offer.lookInDescription);

        // Need this otherwise the scrollview starts at the bottom on the US version
        if (ScrollView != null)
        {
            ScrollView.ResetPosition();
        }

        SetLabel(loc, SalesTextLabel, _offer.lookInMarketing);

        // Only three loot-table titles exist; if RewardsLabels has more than three entries,
        // indexing lootTableTitles past 2 throws. Each label lines up by index with
        // lootTable1Text..lootTable3Text.
        string[] lootTableTitles = new string[3] { _offer.lootTable1Text, _offer.lootTable2Text, _offer.lootTable3Text };
        for (int i = 0; i < RewardsLabels.Length; ++i)
        {
            if (string.IsNullOrEmpty(lootTableTitles[i]))
            {
                RewardsLabels[i].gameObject.SetActive(false);
            }
            else
            {
                SetLabel(loc, RewardsLabels[i], lootTableTitles[i]);
            }
        }

        // Start Limited Time Offer Countdown
        if (EndTime > 0)
        {
            TimeLabel.gameObject.SetActive(true);
            StartTimer(loc);
        }
        else
        {
            TimeLabel.gameObject.SetActive(false);
        }

        // Show "Sold Out" if the item has an Sold Out flag
        int numPurchases = _app.GetProfile().ProfileData.NumOffersPurchased(_offer.id);
        // Purchase count is checked against the limit only when the offer is limited; count equal
        // to the limit already counts as sold out.
        if (_offer.isPurchaseLimited && numPurchases >= _offer.purchaseLimit)
        {
            buyButton.SetVisible(false);
            SoldOutLabel.gameObject.SetActive(true);
            SetLabel(loc, SoldOutLabel, "tf_store_out_of_stock");
        }
        else if (IsSpecialOfferAndUnavailable()) 
        {
            buyButton.SetVisible(false);
            SoldOutLabel.gameObject.SetActive(true);
            SetLabel(loc, SoldOutLabel, "tf_store_out_of_stock");
        }

        // FTUE - Trigger FTUE if we need to
        FTUEManager ftueManager = _app.GetFTUEManager();
        if (_app.GetGlobalConfig().enableFTUE)
        {
            // If the first FTUE event does not trigger, the home variant is tried instead.
            if(!ftueManager.TriggerEvent("FirstGachaPurchase"))
            {
                ftueManager.TriggerEvent("FirstGachaPurchaseHome");
            }
        }

        // Hide giftparty floater if present
        FloatersUIController floaters = FindObjectOfType<FloatersUIController>();
        if (floaters != null)
        {
            floaters.HideAll();
        }

        // Hide Look-in panels
        lookInPanel.SetActive(false);

        // Make the webrequest to get pack Look-in data if any.
        _storeManager.GetPackLookIn(_offer, populateRewards);

        _eventManager = _app.GetEventManager();
        if (_eventManager != null)
        {
            // Currency changes and profile reloads both reprice the buy button through
            // HandleEvent.
            _eventManager.AddListener(this, Profile.CurrencyChangedEventName);
            _eventManager.AddListener(this, Profile.ProfileLoadedEventName);
        }
    }


    protected override void OnExit(int direction)
    {
        base.OnExit(direction);

        if (_eventManager != null)
        {
            _eventManager.DetachListener(this, Profile.CurrencyChangedEventName);
            _eventManager.DetachListener(this, Profile.ProfileLoadedEventName);
        }

        // Re-show giftparty floater
        FloatersUIController floaters = FindObjectOfType<FloatersUIController>();
        if (floaters != null)
        {
            floaters.ShowAll();
        }

        // Tear-down top bar.
        if (_topbarHub != null)
        {
            _topbarHub.Remove();
            _topbarHub = null;
        }
    }

    #endregion

    ////////////////////////////////////////////////////////////////////////
    #region UI
    ////////////////////////////////////////////////////////////////////////

    private UITopBarHub _topbarHub;

    private long EndTime
    {
        get
        {
            // Read again on every access, so a special-offer expiry overrides the offer's own
            // endTime whenever the store manager reports one.
            return RalveRen.Instance.GetStoreManagerV2().GetSpecialOfferExpireTimestamp(_offer, _offer.endTime);
        }
    }

    private void StartTimer(LocalizationManager loc)
    {
        if (_timerCoroutine == null)
        {
            _timerCoroutine = StartCoroutine(ProcessTimer(loc));
        }
    }

    private void StopTimer()
    {
        if (_timerCoroutine != null)
        {
            StopCoroutine(_timerCoroutine);
            _timerCoroutine = null;
        }
    }

    private Coroutine _timerCoroutine;

    private System.Collections.IEnumerator ProcessTimer(LocalizationManager loc)
    {
        long remaining = 0L;
        long last = 0L;
        // The end time is read once when the timer starts; later changes to it are not seen by
        // this loop.
        long endTime = EndTime;
        do
        {
            remaining = endTime - ServerTime.Now;
            if (TimeLabel != null)
            {
                // The label is re-localized only when the remaining value changes, not every
                // frame.
                if (last != remaining)
                {
                    TimeLabel.text =
                        loc.T("tf_store_sale_timer",
                            "remaining", TimeHelpers.FormatTimeRemaining(loc, remaining > 0 ? remaining : 0));
                }
            }
            last = remaining;

            // One step per frame. The loop runs at least once, so an already expired offer still
            // shows 0 before the expired text.
            yield return null;
        } while (remaining > 0);

        TimeLabel.text = loc.T("tf_store_sale_expired");
        // On expiry only the button is hidden; OnPurchaseClicked checks the time again itself.
        buyButton.SetVisible(false);
    }

    #endregion

    ////////////////////////////////////////////////////////////////////////
    #region Logic
    ////////////////////////////////////////////////////////////////////////

    public void OnPurchaseClicked()
    {
        int numPurchases = _app.GetProfile().ProfileData.NumOffersPurchased(_offer.id);
        long timeUntilNow = EndTime - ServerTime.Now;
        // This repeats the sold-out, expiry and special-offer checks, so a click that arrives
        // after any of them changes starts no purchase.
        bool enabledByServer = ((!_offer.isPurchaseLimited || numPurchases < _offer.purchaseLimit) && (EndTime <= 0L || timeUntilNow > 0L) && !IsSpecialOfferAndUnavailable());

        if (enabledByServer)
        {
            _app.GetGachaPurchaseController().PurchaseOffer(_offer);
        }
    }

    private void UpdateCurrencyButton()
    {
        if (_offer.IsIAP())
        {
            PurchaseManager purchaseManager = _app.GetPurchaseManager();
            // The IAP price comes from store product data when that is loaded. If it is not
            // loaded, the offer's cost list is used; if there is no cost either, product data is
            // requested and the lookup is tried again in the callback.
            PurchaseItem thisItem = purchaseManager.GetProducts().Find(x => x.identifier == _offer.iapPackageId);

            if (thisItem != null)
            {
                buyButton.UpdatePremiumCurrency(thisItem, _app.GetLocalizationManager().T("store_buy"));
            }
            else
            {
                if (_offer != null && _offer.cost != null)
                {
                    // Get localized cost if available.
                    buyButton.UpdateCurrency(_offer.cost.AsList(), _app.GetLocalizationManager().T("store_buy"), TrackingManager.st1Economy, _offer.iapPackageId);
                }
                else
                {
                    _app.GetStoreManagerV2().RequestInAppProductData(false, () =>
                    {
                        thisItem = purchaseManager.GetProducts().Find(x => x.identifier == _offer.iapPackageId);
                        if (thisItem != null)
                        {
                            buyButton.UpdatePremiumCurrency(thisItem, RalveRen.Instance.GetLocalizationManager().T("store_buy"));
                        }
                        else if (_offer != null && _offer.cost != null)
                        {
                            // Get localized cost if available.
                            buyButton.UpdateCurrency(_offer.cost.AsList(), RalveRen.Instance.GetLocalizationManager().T("store_buy"), TrackingManager.st1Economy, _offer.iapPackageId);
                        }
                    });
                }
            }
        }
        else if (_offer.cost != null)
        {
            if(_app.GetGlobalConfig().enableFTUE)
            {
                Profile profile = _app.GetProfile();
                if(!profile.ProfileData.HasSeen(FTUESeenFlags.FTUEStore))
                {
                    // While the store FTUE has not been seen, the cost is made free. This changes
                    // the shared _offer.cost object, not a copy.
                    _offer.cost.MakeFree();
                }
            }

            // Get localized cost if available, otherwise, list of cost
            buyButton.UpdateCurrency(
                _offer.cost.AsList(), 
                _app.GetLocalizationManager().T("store_buy"),
                TrackingManager.st1Economy,
                _offer.id
                );
        }
    }

    public bool HandleEvent(IEvent evt)
    {
        if (evt.GetName().Equals(Profile.CurrencyChangedEventName) || 
            evt.GetName().Equals(Profile.ProfileLoadedEventName))
        {
            // Update buy-button state.
            UpdateCurrencyButton();
        }
        // Returns false in all cases, including the events it handles.
        return false;
    }

    public override void OnBack()
    {
        // revert to the last ui
        var url = string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}", UIKey, UITransitionManager.Transition.FadeOutInViaBlack);
        _app.GetURLHandler().HandleURL(url);
    }

    #endregion

    public void populateRewards(Json.Value json)
    {
        // subLootTables will be an array of array of rewards.
        subLootTables = new List<Reward>[json.Size];



        List<string> newTopBarCurrencies = new List<string>();

        for (int i = 0; i < subLootTables.Length; ++i)
        {
            subLootTables[i] = new List<Reward>();
        }

        json.ForeachArray((int lootTableNum, Json.Value lootTable) =>
                          {
                              // This is going one "loot table", a particular panel we need to populate.
                              lootTable.ForeachArray((int i, Json.Value val) =>
                                                     {
                                                         Reward reward = RewardFactory.CreateFromJson(val);
                                                         subLootTables[lootTableNum].Add(reward);

                                                         // Only rewards whose Type is "Currency" feed the top
                                                         // bar, capped at CurrencyNumSoftMax. Duplicate
                                                         // currencies are not filtered here, so two rewards
                                                         // of the same currency take two slots.
                                                         if (reward.Type == "Currency" && newTopBarCurrencies.Count < UITopBarHub.CurrencyNumSoftMax )
                                                         {
                                                             newTopBarCurrencies.Add(CostManager.GetCurrencyFromCurrencyProto(reward.ID));
                                                         }
                                                     });
                          });

        if (_topbarHub != null)
        {
            if (_offer != null && _offer.cost != null)
            {
                var costs = _offer.cost.AsList();
                for (int i = 0; i < costs.Count; ++i)
                {
                    // Cost currencies are added after the reward currencies, skipping duplicates
                    // and ignoring the soft max, so the top bar can end up longer than
                    // CurrencyNumSoftMax.
                    if( ! newTopBarCurrencies.Contains(costs[i].Type))
                    {
                        newTopBarCurrencies.Add(costs[i].Type);
                    }
                }
            }

            UITopBarHub.UITopBarParams topBarParams = new UITopBarHub.UITopBarParams() { currencies = newTopBarCurrencies };
            _topbarHub.RebuildCurrencies(_app, topBarParams);
        }



        if (lookInPanel != null) // Currently triggercrowns will use different panels.
        {
            lookInPanel.SetActive(true);
            // FindNumTypes counts only non-empty tables, and grids are filled with the non-empty
            // tables in order, skipping empty ones.
            int numTypes = FindNumTypes();
            DebugUtils.Assert(numTypes != 0, "Look-in information missing for catalogID: " + _offer.catalogId);
            if (numTypes > 0)
            {
                GameObject panel = switchToPanel(numTypes);
                List<UIScrollView> scrollViews = null;
                if (panel != null)
                {
                    scrollViews = GetScrollViews(panel, numTypes);
                }
                else
                {
                    return;
                }

                List<UIGrid> grids = null;
                if (scrollViews != null)
                {
                    grids = GetGrids(scrollViews, numTypes);
                }
                else
                {
                    return;
                }

                for (int i = 0, t = 0; i < grids.Count; ++i, ++t)
                {
                    while (t < subLootTables.Length && subLootTables[t].Count == 0) ++t;
                    if (grids[i] != null && t < subLootTables.Length)
                    {
                        PopulateGridWithRewards(grids[i], subLootTables[t]);
                    }
                }
                resetScrollViews(scrollViews);
                DisableCountLabel(cards);
            }
        }
    }

    public int FindNumTypes()
    {
        int numTypes = 0;
        for (int i = 0; i < subLootTables.Length; ++i)
        {
            if (subLootTables[i].Count > 0)
            {
                ++numTypes;
            }
        }
        return numTypes;
    }

    public void DisableCountLabel(List<UIWidget> cards)
    {
        for (int i = 0; i < cards.Count; ++i)
        {
            UILabel[] labels = cards[i].gameObject.GetComponentsInChildren<UILabel>();
            foreach (UILabel label in labels)
            {
                // Only child labels named exactly "Count" are hidden.
                if (label != null && label.name == "Count")
                {
                    label.gameObject.SetActive(false);
                }
            }
        }
    }

    public void PopulateGridWithRewards(UIGrid grid, List<Reward> lootTable)
    {
        for (int i = 0; i < lootTable.Count; ++i)
        {
            Reward r = lootTable[i];
            ItemRewardIconHub itemIcon = Helpers.CreateItemUIElementForReward(_app, r, grid, grid, Helpers.ElementFragmentSize._95, false);
            if (itemIcon != null)
            {
                // Card sprites are collected so DisableCountLabel can hide their "Count" labels
                // once every grid is filled.
                cards.Add(itemIcon.GetComponentInChildren<UISprite>() as UIWidget);
            }
        }
    }

    public GameObject switchToPanel(int type)
    {
        // PanelType is indexed by count minus one: a count of 1 uses PanelType[0], 3 uses
        // PanelType[2]. A count above PanelType.Length throws.
        GameObject panel = PanelType[type - 1];

        if (panel != null)
        {
            panel.SetActive(true);
        }
        return panel;
    }

    public List<UIGrid> GetGrids(List<UIScrollView> scrollViews, int numTypes)
    {
        List<UIGrid> grids = new List<UIGrid>();

        for (int i = 0; i < scrollViews.Count; ++i)
        {
            Transform grid = scrollViews[i].transform.Find("Grid");
            if (grid != null)
            {
                UIGrid foundGrid = grid.GetComponent<UIGrid>();
                if (foundGrid != null)
                {
                    grids.Add(foundGrid);
                }
            }
        }
        // An empty result is returned as null instead of an empty list. The caller checks for null
        // and stops.
        return grids.Count == 0 ? null : grids;
    }

    public List<UIScrollView> GetScrollViews(GameObject panel, int numTypes)
    {
        List<UIScrollView> scrollViews = new List<UIScrollView>();

        for (int i = 0; i < numTypes; ++i)
        {
            // Panel children must be named "Rewards1", "Rewards2", ... each holding
            // "RewardPanel1", "RewardPanel2", ... with the same number. A missing child is
            // skipped, so later scroll views shift down one index.
            string name = "Rewards" + (i + 1).ToString();
            Transform rewards = panel.transform.Find(name);
            if (rewards != null)
            {
                string scrollViewName = "RewardPanel" + (i + 1).ToString();
                Transform scrollView = rewards.transform.Find(scrollViewName);
                if (scrollView != null)
                {
                    UIScrollView foundScrollView = scrollView.GetComponent<UIScrollView>();
                    if (foundScrollView != null)
                    {
                        scrollViews.Add(foundScrollView);
                    }
                }
            }
        }
        return scrollViews.Count == 0 ? null : scrollViews;
    }

    public void resetScrollViews(List<UIScrollView> views)
    {
        for (int i = 0; i < views.Count; ++i)
        {
            views[i].ResetPosition();
        }
    }

    public void SetLabel(LocalizationManager loc, UILabel l, string text)
    {
        if (l != null)
        {
            if (!string.IsNullOrEmpty(text))
            {
                l.gameObject.SetActive(true);
                string locText = loc.T(text);
                l.text = locText;
            }
            else
            {
                l.gameObject.SetActive(false);
            }
        }
    }

    public bool IsSpecialOfferAndUnavailable()
    {
        // Only offers with a specialOfferId can be unavailable this way; for any other offer this
        // is always false.
        return !string.IsNullOrEmpty(_offer.specialOfferId) && !_app.GetStoreManagerV2().IsSpecialOfferAvailable(_offer);
    }

    private class GachaInfoParams
    {
        public string productID = string.Empty;

        public GachaInfoParams(Json.Value args)
        {
            // A null argument object leaves productID empty.
            if (args == null) return;

            if (!args["productID"].IsNull)
                productID = args["productID"].AsString;
        }
    }
}
