/*
 * In-app purchase manager contract covering support checks, product data requests, purchasing,
 * consuming, restoring and finishing transactions, receipt refresh and Destroy. GetLocalizedPrices
 * returns a bool and hands back the localized price, currency locale and numeric price through out
 * parameters.
 */
namespace Xenon
{
    public interface IIAPManager
    {
        void PurchaseProduct(string sku, string userName);
        void RequestProductData(string[] productIdentifiers);
        bool AreInAppPurchasesSupported();
        bool AreSubscriptionsSupported();
        void ConsumeProduct(string purchaseData);
        void ConsumeAllPurchasedProducts();
        bool GetLocalizedPrices(string productIdentifier, out string localizedPrice, out string currencyLocale, out float price);
        void FinishPendingTransactions();
        void RestoreAllTransactions();
        bool HasPurchasedProduct(string productIdentifier);
        void Destroy();
        void RefreshReceipt();
    }
}
