using System;
using System.Collections.Generic;
using Xenon;

/// <summary>
/// Real-money purchases through the platform's billing plug-in (Xenon.AndroidIAPManager). The
/// plug-in answers through AppProxy.IAPPluginCallback, which turns each answer into an event named
/// by the answer ("billingSupported", "queryInventorySucceeded", "purchaseSucceeded", ...) with its
/// data as text. A product is offered only once the store has priced it; a purchase the store
/// reports as paid is sent to the server (StoreController/PurchaseProduct with the receipt), and
/// only the server's answer grants the rewards. Without billing on the device nothing is priced
/// and nothing can be bought.
/// </summary>
public class PurchaseManager : IEventListener
{
	#region Constants

	public static readonly string BillingSupportedEvent = "billingSupported";
	public static readonly string BillingNotSupportedEvent = "billingNotSupported";
	public static readonly string QueryInventorySucceededEvent = "queryInventorySucceeded";
	public static readonly string QueryInventoryFailedEvent = "queryInventoryFailed";
	public static readonly string PurchaseSucceededEvent = "purchaseSucceeded";
	public static readonly string PurchaseFailedEvent = "purchaseFailed";
	public static readonly string PurchaseCancelledEvent = "purchaseCancelled";

	private static readonly string[] PluginEvents = new string[]
	{
		BillingSupportedEvent, BillingNotSupportedEvent,
		QueryInventorySucceededEvent, QueryInventoryFailedEvent,
		PurchaseSucceededEvent, PurchaseFailedEvent, PurchaseCancelledEvent
	};

	public static readonly string ServerStoreController = "StoreController";
	public static readonly string ServerPurchaseProduct = "PurchaseProduct";

	private static readonly string CallbackObject = "AppProxy";
	private static readonly string CallbackMethod = "IAPPluginCallback";

	#endregion

	#region Private types

	/// <summary>
	/// The purchase waiting on the store or the server.
	/// </summary>
	private class PendingPurchase
	{
		public StoreManagerV2.StoreOffer offer;
		public Action<List<Reward>, StoreManagerV2.StoreOffer> onSuccess;
		public Action<string, StoreManagerV2.StoreOffer> onFailed;
	}

	#endregion

	#region Private fields

	private Profile _profile;
	private EventManager _eventManager;
	private TrackingManager _tracking;
	private string _userName;
	private AbstractIAPManager _iap;
	private List<PurchaseItem> _catalog = new List<PurchaseItem>();
	private List<PurchaseItem> _products = new List<PurchaseItem>();
	private List<Action> _productDataCallbacks = new List<Action>();
	private PendingPurchase _pending;

	#endregion

	#region Properties

	/// <summary>
	/// True once the device's billing service is known to work.
	/// </summary>
	public bool IsSetup { get; private set; }

	/// <summary>
	/// True while a purchase waits on the store or the server.
	/// </summary>
	public bool IsPurchasePending { get { return _pending != null; } }

	#endregion

	public PurchaseManager()
	{
	}

	#region Life cycle

	public void Setup(Profile profile, EventManager eventManager, TrackingManager tracking, string userName)
	{
		_profile = profile;
		_eventManager = eventManager;
		_tracking = tracking;
		_userName = userName;
		IsSetup = false;
		_catalog.Clear();
		_products.Clear();
		_productDataCallbacks.Clear();
		_pending = null;
		for (int i = 0; i < PluginEvents.Length; i++)
		{
			_eventManager.AddListener(this, PluginEvents[i]);
		}
	}

	public void Teardown()
	{
		if (_eventManager != null)
		{
			for (int i = 0; i < PluginEvents.Length; i++)
			{
				_eventManager.DetachListener(this, PluginEvents[i]);
			}
		}
		if (_iap != null)
		{
			_iap.Destroy();
			_iap = null;
		}
		IsSetup = false;
		_pending = null;
		_productDataCallbacks.Clear();
		_products.Clear();
		_catalog.Clear();
		_tracking = null;
		_eventManager = null;
		_profile = null;
	}

	#endregion

	#region Products

	/// <summary>
	/// The products the store has priced; empty until it has answered, and without billing.
	/// </summary>
	public List<PurchaseItem> GetProducts()
	{
		return _products;
	}

	/// <summary>
	/// The priced product with the store id, or null.
	/// </summary>
	public PurchaseItem GetProduct(string identifier)
	{
		return _products.Find(x => x.identifier == identifier);
	}

	/// <summary>
	/// Asks the store to price the catalog; the callback runs when it has answered, or at once when
	/// there is no billing. Pending store transactions are finished first when asked.
	/// </summary>
	public void RequestProductData(List<PurchaseItem> catalog, Action callback, bool finishPendingTransaction)
	{
		_catalog = new List<PurchaseItem>(catalog);
		EnsureBilling();
		if (!IsSetup || _catalog.Count == 0)
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}

		if (finishPendingTransaction)
		{
			_iap.FinishPendingTransactions();
		}
		if (callback != null)
		{
			_productDataCallbacks.Add(callback);
		}
		_iap.RequestProductData(_catalog.ConvertAll(x => x.identifier).ToArray());
	}

	#endregion

	#region Purchase

	/// <summary>
	/// Buys a real-money offer. Without billing the plug-in manager offers the player to sign in
	/// again and nothing is bought; a second purchase while one is under way fails at once.
	/// </summary>
	public void PurchaseProduct(StoreManagerV2.StoreOffer offer, Action<List<Reward>, StoreManagerV2.StoreOffer> onSuccess, Action<string, StoreManagerV2.StoreOffer> onFailed)
	{
		EnsureBilling();
		if (!IsSetup)
		{
			_iap.PurchaseProduct(offer.iapPackageId, _userName);
			return;
		}
		if (_pending != null)
		{
			if (onFailed != null)
			{
				onFailed("tf_purchase_failed_please_retry", offer);
			}
			return;
		}

		_pending = new PendingPurchase() { offer = offer, onSuccess = onSuccess, onFailed = onFailed };
		if (_tracking != null)
		{
			_tracking.TrackInProgressPurchase(offer);
		}
		_iap.PurchaseProduct(offer.iapPackageId, _userName);
	}

	#endregion

	#region IEventListener

	public bool HandleEvent(IEvent evt)
	{
		string name = evt.GetName();
		string data = evt.GetData() as string;

		if (name == BillingSupportedEvent)
		{
			IsSetup = true;
		}
		else if (name == BillingNotSupportedEvent)
		{
			IsSetup = false;
			FinishProductData();
		}
		else if (name == QueryInventorySucceededEvent)
		{
			ReadProducts(data);
			FinishProductData();
		}
		else if (name == QueryInventoryFailedEvent)
		{
			FinishProductData();
		}
		else if (name == PurchaseSucceededEvent)
		{
			VerifyPurchase(data);
		}
		else if (name == PurchaseFailedEvent || name == PurchaseCancelledEvent)
		{
			FailPending("tf_purchase_failed_please_retry");
		}
		return false;
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Makes the plug-in manager on first need (the billing key comes with the global config, which
	/// has arrived by then) and asks whether billing works.
	/// </summary>
	private void EnsureBilling()
	{
		if (_iap != null)
		{
			return;
		}
		_iap = new AndroidIAPManager(CallbackObject, CallbackMethod);
		IsSetup = _iap.AreInAppPurchasesSupported();
	}

	/// <summary>
	/// Reads the store's answer: an array of {"productId", "price" (text), "price_currency_code",
	/// "price_amount_micros", "title", "description", "type"}. Only products of the catalog are
	/// kept.
	/// </summary>
	private void ReadProducts(string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			return;
		}
		Json.Value details;
		try
		{
			details = Json.Parser.Parse(data);
		}
		catch (Exception ex)
		{
			LoggingManager.LogError("PurchaseManager: unreadable product data: " + ex.Message);
			return;
		}

		details.ForeachArray((int i, Json.Value d) =>
		{
			string id = d["productId"].AsString;
			PurchaseItem catalogItem = _catalog.Find(x => x.identifier == id);
			if (catalogItem == null)
			{
				return;
			}
			PurchaseItem item = GetProduct(id);
			if (item == null)
			{
				item = new PurchaseItem();
				item.Init(id);
				_products.Add(item);
			}
			item.title = d["title"].AsString;
			item.description = d["description"].AsString;
			item.type = d["type"].AsString;
			item.localizedPrice = d["price"].AsString;
			item.currencyLocale = d["price_currency_code"].AsString;
			item.price = d["price_amount_micros"].AsLong / 1000000f;
		});
	}

	private void FinishProductData()
	{
		List<Action> callbacks = new List<Action>(_productDataCallbacks);
		_productDataCallbacks.Clear();
		for (int i = 0; i < callbacks.Count; i++)
		{
			callbacks[i]();
		}
	}

	/// <summary>
	/// The store says the pending purchase is paid ({"purchaseData": the store's receipt text,
	/// "signature"}): the server checks the receipt and grants the rewards, and only then is the
	/// purchase consumed on the store.
	/// </summary>
	private void VerifyPurchase(string data)
	{
		PendingPurchase pending = _pending;
		if (pending == null || _profile == null)
		{
			return;
		}

		Json.Value paid = Json.Factory.Null;
		try
		{
			paid = Json.Parser.Parse(data ?? "{}");
		}
		catch (Exception)
		{
			paid = Json.Factory.Null;
		}
		string receipt = paid["purchaseData"].AsString;
		string signature = paid["signature"].AsString;
		if (string.IsNullOrEmpty(receipt))
		{
			FailPending("tf_purchase_failed_please_retry");
			return;
		}

		if (_tracking != null)
		{
			_tracking.TrackPendingReceiptVerification(pending.offer);
		}

		Json.Builder request = new Json.Builder();
		request["offerId"] = pending.offer.id;
		request["receipt"] = receipt;
		request["signature"] = signature ?? string.Empty;
		_profile.SendProfileTransaction(ServerStoreController, ServerPurchaseProduct, request, (Json.Value result) =>
		{
			_iap.ConsumeProduct(receipt);
			List<Reward> rewards = new List<Reward>();
			result.ForeachArray((int i, Json.Value r) => rewards.Add(RewardFactory.CreateFromJson(r)));

			PurchaseItem product = GetProduct(pending.offer.iapPackageId);
			if (_tracking != null && product != null)
			{
				_tracking.TrackRevenue(product.identifier, product.currencyLocale, product.price, receipt);
			}

			_pending = null;
			if (pending.onSuccess != null)
			{
				pending.onSuccess(rewards, pending.offer);
			}
		}, (Json.Value error) =>
		{
			FailPending("tf_purchase_failed_please_retry");
		}, true);
	}

	private void FailPending(string errorKey)
	{
		PendingPurchase pending = _pending;
		_pending = null;
		if (pending != null && pending.onFailed != null)
		{
			pending.onFailed(errorKey, pending.offer);
		}
	}

	#endregion
}
