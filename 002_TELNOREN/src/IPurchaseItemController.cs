/// <summary>
/// Contract for a component that takes a store offer and starts buying it.
/// </summary>
public interface IPurchaseItemController
{
    void PurchaseOffer(StoreManager.StoreProductOffer offer);
}
