/// <summary>
/// Lists only offers with a PvP cost. Unlike the base tab, it does not drop expired or out-of-stock
/// offers.
/// </summary>
public class StorePvPTab : StoreTab
{
	protected override void Refresh(string productName) {
		// Track entering this section of the UI for telemetry
		RalveRen.Instance.GetTrackingManager().TrackUINavigationEntered("store", visibleName); 
		
		var products = _storeManager.GetAllItems();
		cardManager.Clear();
				
		foreach (StoreManager.StoreProduct p in products) {
			if (p.Offers.Length == 0) {
				continue;
			}

			StoreManager.StoreProductOffer loot = _storeManager.GetBestValidOffer(p);
			StoreManager.StoreProductOffer lootBad = _storeManager.GetWorstValidOffer(p);

			if (loot.cost.PvP > 0) {
				cardManager.AddCard(cardGrid, loot, _purchaseItemController, lootBad);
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
		
		// A second reset is needed so the pivot chosen above takes effect.
		cardScrollView.ResetPosition();
	}
}
