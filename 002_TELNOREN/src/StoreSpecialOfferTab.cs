/// <summary>
/// Store tab for special offers. Refresh rebuilds a card for each product of the tab's type that
/// has offers, with no expiry or stock filtering. A purchased card is used when the special offer
/// manager reports the best valid offer as bought, and a purchasable card otherwise. It then
/// repositions the grid and resets the scroll view. DisableButtons turns off the pay button on
/// every card the card manager holds.
/// </summary>
public class StoreSpecialOfferTab : StoreTab
{
	protected override void Refresh(string productName) {
		if (this != null) {
			var products = _storeManager.GetProductsByType(storeProductType);
			cardManager.Clear();
			
			foreach (StoreManager.StoreProduct p in products) {
				if (p.Offers.Length > 0) {
					StoreManager.StoreProductOffer loot = _storeManager.GetBestValidOffer(p);
					StoreManager.StoreProductOffer lootBad = _storeManager.GetWorstValidOffer(p);
					
					var specialOfferManager = RalveRen.Instance.GetProfile().SpecialOfferManager;
					if (specialOfferManager.SpecialOfferHasBeenPurchased(loot)) {
						cardManager.AddPurchasedCard(cardGrid, loot, p);
					} else {
						cardManager.AddCard(cardGrid, loot, _purchaseItemController, lootBad);
					}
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
			
			cardScrollView.ResetPosition();
		}
	}

	public void DisableButtons() {
		for (int i = 0; i < cardManager.NumContainers; ++i) {
			for (int j = 0; j < cardManager[i].Count; ++j) {
				cardManager[i][j].SetPayButtonState(false);
			}
		}
	}
}
