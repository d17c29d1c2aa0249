/*
 * Base store tab that lists products of one StoreProductType as cards in a scrolling grid. Show
 * stores the store manager and purchase controller, sets up the card manager and calls the virtual
 * Refresh, so Refresh depends on Show having run first. ForceRebuild clears the grid's children
 * and refreshes again. Refresh keeps only products whose best valid offer has not expired and is
 * not out of stock, and can scroll so a named product sits near the centre.
 */
using UnityEngine;

public class StoreTab : MonoBehaviour
{
	[Header("Settings")]
	[SerializeField] protected StoreProductType storeProductType;
	[SerializeField] protected string visibleName;
	
	[Header("Elements")]
	[SerializeField] protected UIGrid cardGrid;
	[SerializeField] protected UIScrollView cardScrollView;
	
	[Header("Cards")]
	[SerializeField] protected StoreCellManager cardManager;
	
	protected StoreManager _storeManager;
	protected IPurchaseItemController _purchaseItemController;

	public StoreProductType ProductType { get { return storeProductType; } }
	
	/// <summary>
	/// Replaces the serialized grid and scroll view with the first ones found among the children.
	/// </summary>
	protected void Awake() {
		cardGrid = GetComponentInChildren<UIGrid>();
		cardScrollView = GetComponentInChildren<UIScrollView>();
	}

	public string GetTabName() {
		return RalveRen.Instance.GetLocalizationManager().T(visibleName);
	}

	public void Hide() {
		Teardown();
		
		FrameworkHelpers.ClearChildrenUnderRootObject(cardGrid.transform);
	}
	
	/// <summary>
	/// Returns the click dispatcher object of the first card whose catalog id matches, or null when
	/// no card matches.
	/// </summary>
	public GameObject GetButtonGameObjectByCatalogId(string catalogId) {
		for (int i = 0; i < cardManager.NumContainers; ++i) {
			for (int j = 0; j < cardManager[i].Count; ++j) {
				StoreCardController card = cardManager[i][j];
				if (card.OfferCatalogId == catalogId) {
					return card.GetComponentInChildren<StoreCardClickDispatcher>().gameObject;
				}
			}
		}
		
		return null;
	}

	public void Show(StoreManager storeManager,
	                 IPurchaseItemController purchaseItemController,
	                 string productName) {
		
		// Track entering this section of the UI for telemetry
		RalveRen.Instance.GetTrackingManager().TrackUINavigationEntered("store", visibleName);

		_storeManager = storeManager;
		_purchaseItemController = purchaseItemController;
		
		cardManager.Setup();
		Refresh(productName);
	}

	public void ForceRebuild() {
		FrameworkHelpers.ClearChildrenUnderRootObject(cardGrid.transform);
		Refresh(string.Empty);
	}
	
	protected virtual void Refresh(string productName) {
		var products = _storeManager.GetProductsByType(storeProductType);
		int focusedContainerIndex = -1;
			
		cardManager.Clear();
		
		foreach (StoreManager.StoreProduct p in products) {
			// We can't do anything with products that have no offer
			if (p.Offers.Length == 0) {
				continue;
			}

			StoreManager.StoreProductOffer loot = _storeManager.GetBestValidOffer(p);
			StoreManager.StoreProductOffer lootBad = _storeManager.GetWorstValidOffer(p);
			
			// Don't display if offer has expired.
			if (loot.expires && ServerTime.Now >= loot.endTime) {
				continue;
			}

			// Don't display offer if we are out of stock
			if (_storeManager.isOfferOutOfStock(loot)) {
				continue;
			}

			cardManager.AddCard(cardGrid, loot, _purchaseItemController, lootBad);
			
			// The container count minus one, taken right after AddCard, is the position of the
			// product that should be scrolled into view.
			if (productName == p.id) {
				focusedContainerIndex = cardManager.NumContainers - 1;
			}
		}

		cardGrid.Reposition();
		
		cardScrollView.ResetPosition();

		// Scroll view needs pivot to be left to handle resetting position correctly
		if (cardScrollView.shouldMoveHorizontally) {
			cardScrollView.contentPivot = UIWidget.Pivot.TopLeft;
		}
		else {
			cardScrollView.contentPivot = UIWidget.Pivot.Center;
		}
		
		// The position is reset again so the reset uses the pivot chosen just above.
		cardScrollView.ResetPosition();

		if (focusedContainerIndex >= 0) {
			
			// Example: with a panel 1000 wide, cells 200 wide and index 3, the offset is 500 − 100
			// = 400, and the content moves by −600 + 400 = −200 on x; it is then clamped when the
			// view restricts content within the panel.
			if(cardScrollView.disableDragIfFits == false || cardScrollView.shouldMoveHorizontally) {
				var vector3 = Vector3.zero;
				vector3.x += cardScrollView.panel.width * 0.5f - cardGrid.cellWidth * 0.5f;
				
				var relativeVector = (Vector3.left * cardGrid.cellWidth * focusedContainerIndex) + vector3;
				
				cardScrollView.MoveRelative(relativeVector);
				if (cardScrollView.restrictWithinPanel) {
					cardScrollView.RestrictWithinBounds(true);
				}
			}
		}
	}
	
	public void Teardown() {
		cardManager.Teardown();
	}
}
