namespace Xenon
{
	/// <summary>
	/// Base of the platform billing managers. The platform's billing plug-in answers through a
	/// Unity message to the callback object and method given here, with a JSON text holding the
	/// "event" and its "data"; the product ids are those the game will ask about, when the platform
	/// wants them up front.
	/// </summary>
	public abstract class AbstractIAPManager : IIAPManager
	{
		#region Properties

		public string CallbackClass { get; private set; }

		public string CallbackMethod { get; private set; }

		public string[] ProductIdentifiers { get; private set; }

		#endregion

		public AbstractIAPManager(string callbackClass, string callbackMethod, string[] productIdentifiers)
		{
			CallbackClass = callbackClass;
			CallbackMethod = callbackMethod;
			ProductIdentifiers = productIdentifiers ?? new string[0];
		}

		#region IIAPManager

		public abstract void PurchaseProduct(string sku, string userName);
		public abstract void RequestProductData(string[] productIdentifiers);
		public abstract bool AreInAppPurchasesSupported();
		public abstract bool AreSubscriptionsSupported();
		public abstract void ConsumeProduct(string purchaseData);
		public abstract void ConsumeAllPurchasedProducts();
		public abstract bool GetLocalizedPrices(string productIdentifier, out string localizedPrice, out string currencyLocale, out float price);
		public abstract void FinishPendingTransactions();
		public abstract void RestoreAllTransactions();
		public abstract bool HasPurchasedProduct(string productIdentifier);
		public abstract void Destroy();
		public abstract void RefreshReceipt();

		#endregion
	}
}
