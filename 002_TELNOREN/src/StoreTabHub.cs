/*
 * One store tab. It lists the offers of a single product type as cards in a scrolling grid, with
 * an optional refresh section for randomized offers. StoreHub calls Show to set up the card
 * manager and refresh section, build the cards and, if set, swap the top bar currencies. It calls
 * Hide to tear these down and clear the grid. Refresh filters offers and can scroll a named
 * product's card into view.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreTabHub : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    protected StoreProductType storeProductType;

    [SerializeField]
    protected string visibleName;

    [Header("Elements")]
    [SerializeField]
    protected UIGrid cardGrid;

    [SerializeField]
    protected UIScrollView cardScrollView;

    [Header("Cards")]
    [SerializeField]
    protected StoreCellManager cardManager;

    [Header("Refresh Section")]
    [SerializeField]
    protected RefreshSectionStoreManager RefreshSection;

    [Header("Currency")]
    [SerializeField]
    protected List<string> topBarCurrency;

    protected StoreManagerV2 _storeManager = null;

    public StoreProductType ProductType {
        get { return storeProductType; }
    }

    protected void Awake()
    {
        // These replace the serialized references with the first UIGrid and UIScrollView found in
        // the children.
        cardGrid = GetComponentInChildren<UIGrid>();
        cardScrollView = GetComponentInChildren<UIScrollView>();
    }

    /// <summary>
    /// Returns the localized name this tab should be displayed as.
    /// </summary>
    public string GetTabName() {
        var localization = RalveRen.Instance.GetLocalizationManager();
        return localization.T(visibleName);
    }

    public void Hide()
    {
        Teardown();
        FrameworkHelpers.ClearChildrenUnderRootObject(cardGrid.transform);
    }

    /// <summary>
    /// Show must run before Refresh or ForceRebuild, because it stores the store manager they read.
    /// </summary>
    public void Show(StoreManagerV2 storeManager, string productName, UITopBarHub topbar = null)
    {
        // Log to tracking manager
        RalveRen.Instance.GetTrackingManager().TrackUINavigationEntered( "store", visibleName );

        _storeManager = storeManager;

        // Setup Cell manager
        cardManager.Setup();

		if (RefreshSection != null)
		{
			RefreshSection.Setup(storeManager, RalveRen.Instance, storeProductType);
		}
        Refresh(productName);

        // An empty currency list keeps the top bar's existing currencies.
        if (topbar != null && topBarCurrency.Count > 0)
        {
            topbar.RebuildCurrencies(RalveRen.Instance, new UITopBarHub.UITopBarParams
            {
                currencies = topBarCurrency
            });
        }
    }

    public void ForceRebuild()
    {
        FrameworkHelpers.ClearChildrenUnderRootObject(cardGrid.transform);
        Refresh(string.Empty);
    }

    /// <summary>
    /// Rebuilds the cards. Each product is replaced by its best valid offer, and the offer is kept
    /// if it does not expire or its end time is still ahead of server time. Randomized offers go to
    /// the refresh section when one exists. Any other kept offer becomes a card unless it is out of
    /// stock.
    /// </summary>
    protected virtual void Refresh(string productName)
    {
        StoreManagerV2 storeManager = _storeManager;
        List<StoreManagerV2.StoreOffer> productList = storeManager.GetProductsByType(storeProductType);

        int scrollToCardIndex = -1;

        cardManager.Clear();

		if (RefreshSection != null)
		{
			RefreshSection.Clear();
		}

        for (int i = 0; i < productList.Count; i++)
        {
            var offer = storeManager.GetBestValidOffer(productList[i]);
            if (!offer.expires || !(ServerTime.Now >= offer.endTime))
            {
                if (RefreshSection != null && offer.randomized)
                {
                    RefreshSection.AddCard(offer);
                }
                else if (!storeManager.isOfferOutOfStock(offer))
                {
                    cardManager.AddCard(cardGrid, offer);
                    // The match is against the product's id, not the chosen offer's id. The index
                    // recorded is that of the last container after adding the card.
                    if (productName == productList[i].id)
                    {
                        scrollToCardIndex = cardManager.NumContainers - 1;
                    }
                }
            }
        }

        cardGrid.Reposition();
        cardScrollView.ResetPosition();

        // The content is anchored top-left when it scrolls horizontally or a refresh section is
        // present, and centered otherwise. The position is reset again after the pivot changes.
        if (cardScrollView.shouldMoveHorizontally || RefreshSection != null)
        {
            cardScrollView.contentPivot = UIWidget.Pivot.TopLeft;
        }
        else
        {
            cardScrollView.contentPivot = UIWidget.Pivot.Center;
        }

        cardScrollView.ResetPosition();

        if (scrollToCardIndex >= 0)
        {
            // The view scrolls only if dragging is not turned off for content that fits, or if the
            // content does scroll horizontally.
            if (!cardScrollView.disableDragIfFits || cardScrollView.shouldMoveHorizontally)
            {
                Vector3 constraint = Vector3.zero;
                constraint.x += cardScrollView.panel.width * 0.5f - cardGrid.cellWidth * 0.5f;

                // This centers the target card. For example, with a panel 1000 wide, cells 200
                // wide and index 3, the constraint is 500 - 100 = 400 and the delta is -600 + 400
                // = -200, which moves the card's center from 700 to the panel's middle at 500.
                Vector3 delta = (Vector3.left * cardGrid.cellWidth * scrollToCardIndex) + constraint;

                cardScrollView.MoveRelative(delta);
                if (cardScrollView.restrictWithinPanel)
                {
                    // Pulls the content back inside the panel if the move overshot it.
                    cardScrollView.RestrictWithinBounds(true);
                }
            }
        }
    }

    /// <summary>
    /// Tears down any resources that aren't automatically cleaned up.
    /// </summary>
    public void Teardown()
    {
        cardManager.Teardown();
        if (RefreshSection != null)
        {
            RefreshSection.Teardown();
        }
    }

    /// <summary>
    /// Searches every card in every container for the offer ID. It returns the GameObject holding
    /// the card's StoreCardClickDispatcher, or null when no card matches.
    /// </summary>
    public GameObject GetButtonGameObjectByOfferId(string offerId)
    {
        for (int i = 0; i < cardManager.NumContainers; i++)
        {
            for (int j = 0; j < cardManager[i].Count; j++)
            {
                var card = cardManager[i][j];
                if (card.Offer.id == offerId)
                {
                    return card.GetComponentInChildren<StoreCardClickDispatcher>().gameObject;
                }
            }
        }
        return null;
    }
}
