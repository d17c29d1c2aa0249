/*
 * Handles the store screen: it buys the first energy offer that has an IAP package ID, and it
 * clicks a random store tab. Neither method changes the tool's state. PurchaseEnergy returns
 * Complete once the purchase call is made, without waiting for its outcome.
 */
using System.Collections.Generic;

public class StoreSmokeState : ISmokeToolState {

    public StoreSmokeState(SmokeTool smokeTool) : base(smokeTool) {
    }

    public override TransitionStatus PurchaseEnergy() {
        StoreManagerV2 store = RalveRen.Instance.GetStoreManagerV2();
        List<StoreManagerV2.StoreOffer> products = store.GetProductsByType(StoreProductType.Energy);

        for(int i = 0; i < products.Count; i++) {
            StoreManagerV2.StoreOffer offer = products[i];

            if(offer.iapPackageId != null) {
                store.PurchaseOffer(offer);
                return TransitionStatus.Complete;
            }
        }
        return TransitionStatus.Failed;
    }
    
    public override TransitionStatus GoToRandomStoreTab() {
        ButtonTab[] buttons = UnityEngine.Object.FindObjectsOfType<ButtonTab>();
        if (buttons.Length > 0) {
            // The integer Range excludes its maximum, so any index from 0 to Length-1 can be
            // chosen.
            int tabIndex = UnityEngine.Random.Range(0, buttons.Length);
            buttons[tabIndex].HandleClick();
            return TransitionStatus.Complete;
        }
        
        return TransitionStatus.Failed;
    }
}
