using System;
using System.Collections.Generic;
using UnityEngine;

namespace Xenon
{
/// <summary>
/// Android implementation of AbstractIAPManager that forwards shop requests to the static Java
/// billing plugin class.
/// </summary>
public class AndroidIAPManager : AbstractIAPManager
{
    public static readonly string AndroidPlatformPackage = "com.mivalin.xenon";

    public static readonly string AndroidIAPPluginClass = "inappbilling.IabPlugin";

    AndroidJavaClass _iabPlugin;

    /// <summary>
    /// Read once, when the class is first touched, so RalveRen and its global config must already
    /// exist before any AndroidIAPManager is used.
    /// </summary>
    private static readonly string _androidBase64PublicKey
        = RalveRen.Instance.GetGlobalConfig().Base64PublicKey;

    public AndroidIAPManager(string callbackClass, String callbackMethod) : 
        base(callbackClass, callbackMethod, null)
    {
        // The Java class name is the package and plugin class joined by a dot:
        // "com.mivalin.xenon.inappbilling.IabPlugin".
        this._iabPlugin = new AndroidJavaClass (AndroidPlatformPackage + "." + AndroidIAPPluginClass);
        if (_iabPlugin != null) {
            // init receives the public key plus the callback class and method, so results from the
            // Java side come back through that named Unity callback.
            _iabPlugin.CallStatic("init", _androidBase64PublicKey, callbackClass, callbackMethod);
        }
    }

    public override void PurchaseProduct(string sku, string userName)
    {
        PurchaseManager purchaseManager = RalveRen.Instance.GetPurchaseManager();
        if (purchaseManager != null)
        {
            // Nothing is sent to the store unless the purchase manager reports setup; if the
            // purchase manager is null the call does nothing at all, with no popup.
            if (purchaseManager.IsSetup == true)
            {
                // The second argument joins user name and SKU with a dot, e.g. user "ana" buying
                // "gems_100" sends "ana.gems_100".
                _iabPlugin.CallStatic("purchaseProduct", sku, (string.Format("{0}.{1}", userName, sku)));
            }
            else
            {
                LocalizationManager lm = RalveRen.Instance.GetLocalizationManager();
                // The IAB manager is not setup, present player with log in option.
                GenericConfirmController.ShowPopup(
                    lm.T ("tf_purchase_failed"),
                    lm.T ("tf_android_please_login"),
                    popup =>
                        {
                            popup.Close ();
                            // Closes the popup before relaunching with social sign-in, so the
                            // relaunch does not start with the dialog still open.
                            RalveRen.Instance.GetNetworkManager ().ReLaunchWithSocialAuth ();
                        },
                    lm.T ("tf_continue"),
                    popup => PopupManager.ClosePopup (popup),
                    lm.T ("tf_android_quit_cancel_button"),
                    true, UILayerEnums.AndroidDialogLayer);
            }
        }
    }

    public override void RequestProductData(string[] productIdentifiers)
    {
        // SKUs go to the plugin as one comma-joined string, e.g. ["a","b"] becomes "a,b"; an empty
        // array sends "".
        string skus = string.Join(",", productIdentifiers);

        AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
        // The plugin call is posted to the Android activity's UI thread rather than made from the
        // Unity thread; the query, consume and finish calls below all follow this pattern.
        jo.Call("runOnUiThread", new AndroidJavaRunnable(() => {

            _iabPlugin.CallStatic("queryInventory", skus);
        }));
    }

    private Boolean AreInAppPurchasesEnabled()
    {
		return true;
    }

    public override Boolean AreInAppPurchasesSupported()
    {
        return _iabPlugin.CallStatic<Boolean>("areInAppPurchasesSupported");
    }

    public override Boolean AreSubscriptionsSupported()
    {
        Boolean areSubscriptionsSupported = false;

        // Subscriptions count as supported only when the plugin reports support and
        // AreInAppPurchasesEnabled also returns true.
        areSubscriptionsSupported = (_iabPlugin.CallStatic<Boolean>("areSubscriptionsSupported") &&
                AreInAppPurchasesEnabled());

        return areSubscriptionsSupported;
    }

    public override void ConsumeProduct(string purchaseData)
    {
        AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("runOnUiThread", new AndroidJavaRunnable(() => {

            _iabPlugin.CallStatic("consumeProduct", purchaseData);
        }));
    }

    public override void ConsumeAllPurchasedProducts()
    {
        AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("runOnUiThread", new AndroidJavaRunnable(() => {

            _iabPlugin.CallStatic("consumeAllPurchasedProducts");
        }));
    }

    public override bool GetLocalizedPrices(string productIdentifier, out string localizedPrice, out string currencyLocale, out float price)
    {
        // Every out value is filled with an empty or zero value and true is returned, whatever the
        // product identifier.
        localizedPrice = String.Empty;
        currencyLocale = String.Empty;
        price = 0.0F;

        return true;
    }

    public override void FinishPendingTransactions()
    {
        AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("runOnUiThread", new AndroidJavaRunnable(() => {
            _iabPlugin.CallStatic("finishPendingTransactions");
        }));
    }

    public override void RestoreAllTransactions()
    {
    }

    public override Boolean HasPurchasedProduct(string productIdentifier)
    {
        // Always reports the product as not purchased, for any identifier.
        Boolean hasPurchasedProduct = false;

        return hasPurchasedProduct;
    }

    public override void Destroy()
    {
        // Unbinds the plugin's billing service; call this only after the constructor has created
        // the plugin class.
        _iabPlugin.CallStatic("unbindService");
    }

    public override void RefreshReceipt()
    {
    }
};
}

/// <summary>
/// Class containing information about an item which fulfills the required fulfillment for a purchase.
/// This is a component of PurchaseItem.
/// </summary>
public class FulfillmentItem 
{
    /// <summary>
    /// Default constructor 
    /// </summary>
    public FulfillmentItem()
    {}
    
    /// <summary>
    /// Initialization method for filling an FulfillmentItem from a JSON value.
    /// </summary>
    public void Init(Json.Value v)
    {
        // Each field keeps its current value when the JSON does not supply it, since that value is
        // passed in as the default.
        category = Helpers.GetJsonValue (v, "category", category);
        type = Helpers.GetJsonValue (v, "type", type);
        quantity = Helpers.GetJsonValue (v, "quantity", quantity);
    }

    /// <summary>
    /// The game item category
    /// </summary>
    public string category { get; set; }

    /// <summary>
    /// The game item type
    /// </summary>
    public string type { get; set; }

    /// <summary>
    /// The game item quantity
    /// </summary>
    public string quantity { get; set; }
}

/// <summary>
/// Base Item purchase class which stores all in game items purchasable by the user.
/// </summary>
public class PurchaseItem
{
    /// <summary>
    /// Default Constructor
    /// </summary>
    public PurchaseItem()
    {}

    /// <summary>
    /// Init with the specified identifier.
    /// </summary>
    /// <param name="iapIdentifier">Iap identifier.</param>
    public void Init(string iapIdentifier)
    {
        identifier = iapIdentifier;
    }

    /// <summary>
    /// Init with the specified json value.
    /// </summary>
    /// <param name="v">Json value used to create class.</param>
    public void Init(Json.Value v)
    {
        // As in FulfillmentItem, each property keeps its current value unless the JSON supplies a
        // new one, so a record set by Init(string) keeps its identifier.
        identifier = Helpers.GetJsonValue (v, "identifier", identifier);
        title = Helpers.GetJsonValue (v, "title", title);
        description = Helpers.GetJsonValue (v, "description", description);
        price = Helpers.GetJsonValue (v, "price", price);
        type = Helpers.GetJsonValue (v, "type", type);

        purchased = Helpers.GetJsonValue (v, "purchased", purchased);
        purchaseTime = Helpers.GetJsonValue (v, "purchaseTime", purchaseTime);
        orderId = Helpers.GetJsonValue (v, "orderId", orderId);

        // The list is replaced only when "fulfillmentItems" is a non-null array; otherwise any
        // earlier list stays as it was, and it stays null if none was ever set.
        if (v["fulfillmentItems"] != null && !v["fulfillmentItems"].IsNull && v["fulfillmentItems"].IsArray)
        {
            fulfillmentItems = new List<FulfillmentItem> ();
            // Entries are added in array order, one FulfillmentItem for each element.
            v["fulfillmentItems"].ForeachArray((index, value) => {
                // Create the fulfillment item and attempt to initialise the Json into an FulfillmentItem.
                FulfillmentItem fulfillmentItem = new FulfillmentItem();

                fulfillmentItem.Init (value);
                fulfillmentItems.Add (fulfillmentItem);
            });
        }
    }

    /// <summary>
    /// Gets or sets the identifier, which relates to the iap in the dashboard.
    /// </summary>
    /// <value>The identifier.</value>
    public string identifier { get; set; }

    /// <summary>
    /// Gets or sets the title of the item. This will need to be localised.
    /// </summary>
    /// <value>Title to be displayed.</value>
    public string title { get; set; }

    /// <summary>
    /// Gets or sets the description for the IAP this must be localised.
    /// </summary>
    /// <value>The description.</value>
    public string description { get; set; }

    /// <summary>
    /// Gets or sets the price of the item.  Only used internally.
    /// </summary>
    /// <value>The numerical value for the price.</value>
    public float price { get; set; }

    /// <summary>
    /// Gets or sets the localized price.
    /// </summary>
    /// <value>The value formatted for the relevant currency locale.</value>
    public string localizedPrice { get; set; }

    /// <summary>
    /// Gets or sets the currency locale as provided by the store.
    /// </summary>
    /// <value>The value returned from the store for the currency locale.</value>
    public string currencyLocale { get; set; }

    /// <summary>
    /// Gets or sets the type of the purchase (single / subscription).  
    /// </summary>
    /// <value>The type.</value>
    public string type { get; set; }

    /// <summary>
    /// True if item has already been purchased
    /// </summary>
    public bool purchased { get; set; }

    /// <summary>
    /// A fulfillment table, attached to subscriptions and used
    /// to verify whether additional fulfillment is required on a purchase.
    /// </summary>
    public List<FulfillmentItem> fulfillmentItems { get; set; }

    /// <summary>
    /// The time of purchase.
    /// </summary>
    public long purchaseTime { get; set; }
    
    /// <summary>
    /// The order identifier.
    /// </summary>
    public string orderId { get; set; }
};
