/*
 * Holds the store: products read from a catalog text asset, indexed by id and by StoreProductType,
 * and offers fetched from the server and attached to those products. ReloadCatalogData must finish
 * before RefreshOffers or LoadIAPCatalog, since offers whose catalogId names no loaded product are
 * dropped. Each refresh rebuilds every product's Offers array and the featured list, and
 * LoadIAPCatalog then builds the in-app catalog for the purchase manager. PurchaseOffer checks
 * local currency, sends a server transaction and queues StorePurchasedSuccessful, while
 * OnPurchaseSuccessful tracks the granted rewards and picks the reward or hero screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Store manager.
/// </summary>
public class StoreManager
{
    /// <summary>
    /// Enum that dictates the behavior of the element when it is pressed.
    /// </summary>
    public enum ClickAction
    {
        /// <summary>
        /// For non-hero rewards, OnPurchaseSuccessful always shows the rewards screen when the
        /// offer uses this value; with any other value it does so only outside the watchtower
        /// state.
        /// </summary>
        Purchase,
        GachaInfo,
    }

    /// <summary>
    /// Sorts offers offer priority.
    /// </summary>
    public class OfferSorter : IComparer<StoreProductOffer>
    {
        /// <summary>
        /// Ascending priority, so the lowest number ends at Offers[0] after OnRefreshOffers;
        /// Array.Sort is unstable, so equal priorities keep no set order.
        /// </summary>
        public int Compare(StoreProductOffer x, StoreProductOffer y)
        {
            return x.priority.CompareTo(y.priority);
        }

    }

    /// <summary>
    /// Product. Has offers associated.
    /// </summary>
    [DataSource("StoreProduct", "Data/Tuning/StoreCatalog.txt", "id")]
    [ValidateAssetManifestElement("spriteName", false)]
    [ValidateAssetManifestElement("spriteGlow", false)]
    [ValidateAssetManifestElement("spriteBackground", false)]
    [ValidateLocStringElement("StoreDescriptions", "title", false)]
    [ValidateLocStringElement("StoreDescriptions", "description", false)]
    public class StoreProduct
    {
        /// <summary>
        /// Each string passes its current value to Helpers.GetJsonValue as the fallback, while type
        /// falls back to StoreProductType.None; ReloadCatalogData then sets type again from the
        /// same JSON key.
        /// </summary>
        public virtual void Init(Json.Value v)
        {
            id = Helpers.GetJsonValue<string>(v, "id", id);
            title = Helpers.GetJsonValue<string>(v, "title", title);
            description = Helpers.GetJsonValue<string>(v, "description", description);
            type = Json.Converter.AsEnum<StoreProductType>(v["type"], StoreProductType.None);
            spriteName = Helpers.GetJsonValue<string>(v, "spriteName", spriteName);
            spriteGlow = Helpers.GetJsonValue<string>(v, "spriteGlow", spriteGlow);
            spriteBackground = Helpers.GetJsonValue<string>(v, "spriteBackground", spriteBackground);
            moreInfo = Helpers.GetJsonValue<string>(v, "moreInfo", moreInfo);
        }

        public string id { get; set; }

        public string title { get; set; }

        public string description { get; set; }

        public StoreProductType type { get; set; }

        public string spriteName { get; set; }

        public string spriteGlow { get; set; }

        public string spriteBackground { get; set; }

        public string moreInfo { get; set; }

        /// <summary>
        /// Gets the list of offers for this product.
        /// </summary>
        public StoreProductOffer[] Offers { get; set; }
    }

    /// <summary>
    /// Offer. Has limited life and cost.
    /// </summary>
    [ValidationJsonInitializer("Init", false)]
    [DataSource("StoreOffer", "Data/Tuning/Offers.txt", "id")]
    [ValidateBoolean("featured", false)]
    [ValidateDataSourceReference("StoreProduct", "catalogId", false)]
    public class StoreProductOffer
    {
        /// <summary>
        /// Create a copy values.
        /// </summary>
        public static StoreProductOffer Duplicate(StoreProductOffer p)
        {
            // All properties are copied across; cost goes through CostManager.Cost.Duplicate,
            // while Product is the same StoreProduct reference, so both offers attach to one
            // catalog product.
            StoreProductOffer n = new StoreProductOffer()
            {
                id = p.id,
                catalogId = p.catalogId,
                startTime = p.startTime,
                endTime = p.endTime,
                clickAction = p.clickAction,
                purchaseLimit = p.purchaseLimit,
                marketing = p.marketing,
                featured = p.featured,
                cost = CostManager.Cost.Duplicate(p.cost),
                iapPackageId = p.iapPackageId,
                priority = p.priority,
                badge = p.badge,
                specialOfferId = p.specialOfferId,
                specialOfferExpireWarning = p.specialOfferExpireWarning,
                specialOfferViewCooldown = p.specialOfferViewCooldown,
                lootTable1 = p.lootTable1,
                lootTable2 = p.lootTable2,
                lootTable3 = p.lootTable3,
                lootTable1Text = p.lootTable1Text,
                lootTable2Text = p.lootTable2Text,
                lootTable3Text = p.lootTable3Text,
                lookInDescription = p.lookInDescription,
                lookInMarketing = p.lookInMarketing,
                Product = p.Product
            };

            return n;
        }

        /// <summary>
        /// Init the specified values.
        /// </summary>
        public void Init(Json.Value v)
        {
            // Most keys are read directly; catalogId goes through GetNullableLowercasedString, and
            // OnRefreshOffers skips an offer whose catalogId comes out null or matches no product
            // id.
            id = v["id"].AsString;
            catalogId = FrameworkHelpers.GetNullableLowercasedString(v["catalogId"].AsString);
            startTime = v["startTime"].AsLong;
            endTime = v["endTime"].AsLong;
            clickAction = Json.Converter.AsEnum<ClickAction>(v["clickAction"]);
            purchaseLimit = v["purchaseLimit"].AsInt;
            marketing = v["marketing"].AsString;
            featured = v["featured"].AsBoolean;
            iapPackageId = v["iapPackageId"].AsString;
            priority = v["priority"].AsInt;
            lootTable1 = v["lootTable1"].AsString;
            lootTable2 = v["lootTable2"].AsString;
            lootTable3 = v["lootTable3"].AsString;
            lootTable1Text = v["lootTable1Text"].AsString;
            lootTable2Text = v["lootTable2Text"].AsString;
            lootTable3Text = v["lootTable3Text"].AsString;
            lookInDescription = v["lookInDescription"].AsString;
            lookInMarketing = v["lookInMarketing"].AsString;

            // cost is set only when the JSON holds a non-null, non-empty value; PurchaseOffer,
            // GetBestValidOffer and GetWorstValidOffer call cost.AsList() directly and so need it
            // set.
            if (v["cost"] != null && !v["cost"].IsNull && !v["cost"].IsEmpty)
            {
                cost = new CostManager.Cost();
                cost.Init(v["cost"]);
            }

            // An embedded Product is built only when present, and OnRefreshOffers replaces it with
            // the catalog product anyway.
            if (v["Product"] != null && !v["Product"].IsNull)
            {
                Product = new StoreProduct();
                Product.Init(v["Product"]);
            }

            badge = Helpers.GetJsonValue<string>(v, "badge", badge);
            // The JSON key is specialOffer; SpecialOfferManager matches this value against
            // SpecialOffer.id.
            specialOfferId = v["specialOffer"].AsString;
            specialOfferExpireWarning = v["specialOfferExpireWarning"].AsString;
            // Compared against differences of ServerTime values in
            // SpecialOfferManager.ShouldSeeAnySpecialOffer.
            specialOfferViewCooldown = v["specialOfferViewCooldown"].AsLong;
        }

        public string id { get; private set; }

        public string catalogId { get; private set; }

        /// <summary>
        /// In seconds... as per Unity time stamps
        /// </summary>
        public long startTime { get; private set; }

        /// <summary>
        /// In seconds... as per Unity time stamps
        /// </summary>
        public long endTime { get; private set; }

        public ClickAction clickAction { get; private set; }

        public int purchaseLimit { get; private set; }

        public string marketing { get; private set; }

        public bool featured { get; private set; }

        public CostManager.Cost cost { get; private set; }

        public string iapPackageId { get; private set; }

        public int priority { get; private set; }

        public string badge { get; private set; }

        public string specialOfferId { get; private set; }
        public string specialOfferExpireWarning { get; private set; }
        public long specialOfferViewCooldown { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="StoreProductOffer"/> element has purchase limit.
        /// </summary>
        public bool isPurchaseLimited
        {
            // Zero or a negative limit means unlimited; isOfferOutOfStock compares purchase counts
            // only when this is true.
            get { return purchaseLimit > 0; }
        }

        //Custom Loot Tables for preview sections
        public string lootTable1 { get; private set; }
        public string lootTable2 { get; private set; }
        public string lootTable3 { get; private set; }
        public string lootTable1Text { get; private set; }
        public string lootTable2Text { get; private set; }
        public string lootTable3Text { get; private set; }

        //Offer Look In Marketing Text and Description Override
        public string lookInDescription { get; private set; }
        public string lookInMarketing { get; private set; }

        /// <summary>
        /// Gets the duration in seconds of this offer.
        /// </summary>
        public long duration
        {
            // -1 when endTime is not after startTime, and a negative start counts as 0. For
            // example start 10 and end 100 give 90, start -5 and end 100 give 100, and start 100
            // and end 100 give -1.
            get { return endTime > startTime ? endTime - (startTime < 0 ? 0 : startTime) : -1; }
        }

        /// <summary>
        /// Finite lifetime offer?
        /// </summary>
        public bool expires
        {
            // A zero or negative endTime means the offer has no end.
            get { return endTime > 0; }
        }

        /// <summary>
        /// Subcollection within the Store.
        /// Holds link to the associated catalog product.
        /// Created dynamicaly during run time.
        /// </summary>
        public StoreProduct Product { get; set; }

        /// <summary>
        /// Determines whether this instance is an IAP.
        /// </summary>
        /// <returns><c>true</c> if this instance is an IAP; otherwise, <c>false</c>.</returns>
        public bool IsIAP()
        {
            // Any non-empty iapPackageId marks the offer as an in-app purchase;
            // RequestInAppProductData and the first-offer shortcut in GetBestValidOffer and
            // GetWorstValidOffer use this test.
            return (!string.IsNullOrEmpty(iapPackageId));
        }
    }

    private RalveRen _app;
    /// <summary>
    /// Server controller and action names passed to Profile.SendProfileTransaction.
    /// </summary>
    private static readonly string kServerController = "StoreController";
    private static readonly string kPurchaseProduct = "PurchaseProduct";
    private static readonly string kGetOffers = "GetOffers";
    private static readonly string kGetPackLookIn = "GetPackLookInById";
    /// <summary>
    /// Event name queued through the event manager after each successful server purchase.
    /// </summary>
    public static readonly string StorePurchasedSuccessful = "StorePurchasedSuccessful";
    /// <summary>
    /// Set once the catalog file has been parsed; only Teardown clears it, UnloadData does not.
    /// </summary>
    private bool _isLoaded = false;
    /// <summary>
    /// Stored by LoadIAPCatalog and read when its offer refresh completes, so a second call before
    /// the first finishes makes both completions run the later callback.
    /// </summary>
    private System.Action _onCatalogLoadedCB = null;

    /// <summary>
    /// Filled by ReloadCatalogData; a second product with the same id makes Dictionary.Add throw.
    /// </summary>
    private Dictionary<string, StoreProduct> _storeProductsById = new Dictionary<string, StoreProduct>();
    /// <summary>
    /// One list per StoreProductType value, created on each catalog load.
    /// </summary>
    private Dictionary<StoreProductType, List<StoreProduct>> _storeProductsByType = new Dictionary<StoreProductType, List<StoreProduct>>();
    /// <summary>
    /// Featured offers from the last refresh, in server order; cleared at the start of each
    /// refresh.
    /// </summary>
    private List<StoreProductOffer> _featuredOffers = new List<StoreProductOffer>();
    /// <summary>
    /// In-app items rebuilt by every RequestInAppProductData call.
    /// </summary>
    private List<PurchaseItem> _catalog = new List<PurchaseItem>();

    public bool IsLoaded()
    {
        return _isLoaded;
    }

    /// <summary>
    /// Setup the controller.
    /// </summary>
    public void Setup(RalveRen app)
    {
        _app = app;
        // The registration is undone in Teardown.
        _app.AddManagedContainer<StoreManager>();
    }

    /// <summary>
    /// Teardown the controller.
    /// </summary>
    public void Teardown()
    {
        // Data is unloaded first; the container is removed only when Setup ran, and _isLoaded
        // drops even if the catalog never finished loading.
        UnloadData();

        if (_app != null)
        {
            _app.RemoveManagedContainer<StoreManager>();
            _app = null;
        }

        _isLoaded = false;
    }

    /// <summary>
    /// Reads StoreCatelog.txt and stores the products in a dictionary to be easily accessed.
    /// </summary>
    public bool ReloadCatalogData(System.Action onComplete)
    {
        // Returns true at once; parsing happens in the callback once the asset has loaded, so
        // _isLoaded and onComplete come later.
        ReadCatalogFileFromDisk((catalogFileContents) =>
        {
            foreach (StoreProductType productType in Enum.GetValues(typeof(StoreProductType)))
            {
                // Add throws if the type lists already exist, so UnloadData (as
                // PhaseStoreLoad.Teardown calls it) must clear them before another reload.
                _storeProductsByType.Add(productType, new List<StoreProduct>());
            }

            Json.Value root = Json.Parser.Parse(catalogFileContents);
            root.ForeachArray((int i, Json.Value v) =>
            {
                // The product is then built from the same JSON, and type is written over Init's
                // value with this result.
                StoreProductType type = Json.Converter.AsEnum<StoreProductType>(v["type"], StoreProductType.None);

                object instance = null;
                StoreProduct storeProduct = new StoreProduct();
                storeProduct.Init(v);
                instance = storeProduct;

                StoreProduct product = instance as StoreProduct;
                // An empty array keeps GetOffer, GetAllOffers and the other readers working before
                // any offer refresh.
                product.Offers = new StoreProductOffer[0];
                product.type = type;
                _storeProductsById.Add(product.id, product);

                List<StoreProduct> products;
                // The null check covers a type without a list; such a product is still reachable
                // by id.
                _storeProductsByType.TryGetValue(type, out products);

                if (products != null)
                {
                    products.Add(product);
                }

            });

            // Set before onComplete so the callback already sees the store as loaded.
            _isLoaded = true;

            if (onComplete != null)
            {
                onComplete();
            }
        });

        return true;
    }

    /// <summary>
    /// Clears both product indexes but leaves _featuredOffers, _catalog and _isLoaded as they are.
    /// </summary>
    public void UnloadData()
    {
        if (_storeProductsById != null)
        {
            _storeProductsById.Clear();
        }

        if (_storeProductsByType != null)
        {
            _storeProductsByType.Clear();
        }
    }

    /// <summary>
    /// Refreshes all offers.
    /// </summary>
    public void RefreshOffers(System.Action cb)
    {
        // Requests every offer with type all. Success rebuilds the offers before cb runs; failure
        // shows a retry popup whose action calls RefreshOffers again with the same cb, so cb runs
        // only after a success.
        Profile profile = _app.GetProfile();

        Json.Builder builder = new Json.Builder();
        builder["type"] = "all";

        Action<Json.Value> success = (json) =>
        {
            OnRefreshOffers(json);

            if (cb != null)
            {
                cb();
            }
        };

        System.Action<Json.Value> fail = (v) =>
        {
            Helpers.ShowRetryErrorPopup("tf_cant_get_store_offers", () =>
            {
                RefreshOffers(cb);
            });
        };

        profile.SendProfileTransaction(kServerController, kGetOffers, builder, success, fail);
    }

    /// <summary>
    /// Gets all the products that are in the store.
    /// </summary>
    public List<StoreProduct> GetAllItems()
    {
        // Concatenates every type list; each product sits only in its own type's list, so it
        // appears once.
        List<StoreManager.StoreProduct> products = new List<StoreManager.StoreProduct>();

        foreach (var kvp in _storeProductsByType)
        {
            products.AddRange(kvp.Value);
        }

        return products;
    }

    /// <summary>
    /// Gets all the products by store product type.
    /// </summary>
    public List<StoreProduct> GetProductsByType(StoreProductType type)
    {
        // Returns a copy so callers can change it freely; a type with no list leaves products null
        // and the List copy constructor throws ArgumentNullException, so the catalog must be
        // loaded first.
        List<StoreProduct> products = null;
        _storeProductsByType.TryGetValue(type, out products);
        return new List<StoreProduct>(products);
    }

    /// <summary>
    /// Gets the product associated with the specified productID.
    /// </summary>
    public StoreProduct GetProduct(string id)
    {
        // null when the id is unknown.
        StoreProduct product = null;
        _storeProductsById.TryGetValue(id, out product);
        return product;
    }

    /// <summary>
    /// Gets the offer associated with the specified productID.
    /// </summary>
    public StoreProductOffer GetOffer(string productId, string offerId)
    {
        StoreProduct product;
        // null when either the product or an offer with that id is missing; offers are searched
        // linearly in priority order.
        if (_storeProductsById.TryGetValue(productId, out product))
        {
            for (int i = 0; i < product.Offers.Length; i++)
            {
                if (product.Offers[i].id == offerId)
                {
                    return product.Offers[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Gets all Offers in the store.
    /// </summary>
    public List<StoreProductOffer> GetAllOffers()
    {
        // Products come in dictionary order, each product's offers in priority order.
        List<StoreProductOffer> allOffers = new List<StoreProductOffer>();
        foreach (var kvp in _storeProductsById)
        {
            allOffers.AddRange(kvp.Value.Offers);
        }
        return allOffers;
    }

    /// <summary>
    /// Gets the list of Featured Products.
    /// </summary>
    public List<StoreManager.StoreProduct> GetFeaturedProducts()
    {
        // One entry per featured offer, so a product with two featured offers appears twice and a
        // product with none does not appear.
        List<StoreManager.StoreProduct> featuredProducts = new List<StoreManager.StoreProduct>();

        foreach (var fav in _featuredOffers)
        {
            featuredProducts.Add(fav.Product);
        }

        return featuredProducts;
    }

    /// <summary>
    /// Returns the badge of the first offer a product has when top banners are set to appear.
    /// </summary>
    public string GetTopBannerNameByType(StoreProductType type)
    {
        // Only each product's Offers[0], the lowest priority number after sorting, is checked; the
        // first product in load order with a non-empty badge there wins, otherwise string.Empty
        // comes back.
        string badgeText = string.Empty;
        List<StoreProduct> storeProducts = GetProductsByType(type);
        for (int i = 0; i < storeProducts.Count; i++)
        {
            StoreProduct product = storeProducts[i];
            if (product.type == type && product.Offers.Length > 0 && !string.IsNullOrEmpty(product.Offers[0].badge))
            {
                badgeText = product.Offers[0].badge;
                break;
            }
        }
        return badgeText;
    }

    /// <summary>
    /// Gets the Featured Product count by type.
    /// </summary>
    /// <returns>The featured products by type count.</returns>
    public int GetFeaturedProductsByTypeCount(StoreProductType type)
    {
        // Counts featured offers rather than distinct products, because GetFeaturedProducts
        // repeats a product for each featured offer.
        int count = 0;

        List<StoreProduct> products = GetFeaturedProducts();

        for (int i = 0; i < products.Count; i++)
        {
            if (products[i].type == type)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Find the best valid offer for a product, the one with the lowest first cost.
    /// An IAP first offer is returned as is.
    /// </summary>
    public StoreProductOffer GetBestValidOffer(StoreProduct product)
    {
        // Only the first currency of each cost list is compared, whatever its type. With first
        // costs 50, 30 and 40 the offer costing 30 is returned; ties keep the earlier offer, and
        // later offers with an empty cost list are skipped. Offers must exist and the first offer
        // needs a cost entry before indexing, as the asserts state.
        if (product.Offers.Length > 0 && product.Offers[0].IsIAP())
        {
            return product.Offers[0];
        }

        StoreProductOffer firstOffer = null;
        int bestValue = 0;

        DebugUtils.Assert(product.Offers.Length > 0, "GetBestValidOffer Expects Offers to exist for product ", product.id);

        List<Currency> costList = product.Offers[0].cost.AsList();
        DebugUtils.Assert(costList.Count > 0, "GetBestValidOffer Expects costs to exist for product ", product.id);
        bestValue = costList[0].Value;

        firstOffer = product.Offers[0];

        for (int i = 1; i < product.Offers.Length; i++)
        {
            StoreProductOffer offer = product.Offers[i];
            costList = offer.cost.AsList();

            if (costList.Count > 0)
            {
                int findBestValue = costList[0].Value;

                if (findBestValue < bestValue)
                {
                    firstOffer = offer;
                    bestValue = findBestValue;
                }
            }
        }

        return firstOffer;
    }

    /// <summary>
    /// Find the worst valid offer for a product, the one with the highest first cost.
    /// An IAP first offer is returned as is.
    /// </summary>
    public StoreProductOffer GetWorstValidOffer(StoreProduct product)
    {
        // Mirror of GetBestValidOffer keeping the highest first cost, held here in bestValue: with
        // 50, 30 and 40 the offer costing 50 comes back.
        if (product.Offers.Length > 0 && product.Offers[0].IsIAP())
        {
            return product.Offers[0];
        }

        StoreProductOffer firstOffer = null;
        int bestValue = 0;

        DebugUtils.Assert(product.Offers.Length > 0, "GetWorstValidOffer Expects Offers to exist for product ", product.id);

        List<Currency> costList = product.Offers[0].cost.AsList();
        DebugUtils.Assert(costList.Count > 0, "GetWorstValidOffer Expects costs to exist for product ", product.id);
        bestValue = costList[0].Value;

        firstOffer = product.Offers[0];

        for (int i = 1; i < product.Offers.Length; i++)
        {
            StoreProductOffer offer = product.Offers[i];
            costList = offer.cost.AsList();

            if (costList.Count > 0)
            {
                int findBestValue = costList[0].Value;

                if (findBestValue > bestValue)
                {
                    firstOffer = offer;
                    bestValue = findBestValue;
                }
            }
        }

        return firstOffer;
    }

    /// <summary>
    /// Purchases the offer and reports the granted rewards.
    /// </summary>
    public void PurchaseOffer(StoreProductOffer offer, System.Action<List<Reward>, StoreProductOffer> success = null, System.Action<string, StoreProductOffer> fail = null)
    {
        // Fails locally with an error string when the offer has no Product or any listed currency
        // is short; once the request is sent no failure reaches fail, since null is passed as the
        // server failure handler.
        Profile profile = _app.GetProfile();
        StoreProduct product = offer.Product;

        if (product == null)
        {
            string error = "tf_store_missing_product";
            if (fail != null)
            {
                fail(error, offer);
            }
            return;
        }

        List<Currency> currencies = offer.cost.AsList();

        foreach (var currency in currencies)
        {
            if (!profile.HasEnoughCurrency(currency))
            {
                string error = "tf_store_not_enough_currency";
                if (fail != null)
                {
                    fail(error, offer);
                }
                return;
            }
        }

        Action<Json.Value> onSuccess = (v) =>
        {
            // Each element of the response array becomes one Reward; success runs before the
            // purchase event is queued.
            List<Reward> rewards = new List<Reward>();
            v.ForeachArray((i, r) =>
            {
                rewards.Add(RewardFactory.CreateFromJson(r));
            });

            if (success != null)
            {
                success(rewards, offer);
            }

            // queue the purchased event
            if (_app != null)
            {
                // _app is null after Teardown, so a response arriving later queues no event.
                _app.GetEventManager().QueueEvent(new ObjectEvent(StoreManager.StorePurchasedSuccessful, null));
            }
        };

        Json.Builder builder = new Json.Builder();
        builder["offerId"] = offer.id;

        // Costs are keyed by currency type, so two entries of the same type leave only the last
        // value in the request.
        foreach (Currency cost in offer.cost.AsList())
        {
            builder["costs"][cost.Type] = cost.Value;
        }
        profile.SendProfileTransaction(kServerController, kPurchaseProduct, builder, onSuccess, null, true);
    }

    private void ReadCatalogFileFromDisk(System.Action<string> onDone)
    {
        // Asynchronous: onDone receives the asset's text from the load callback.
        _app.GetDataManager().LoadAssetAsync<TextAsset>(Files.storeCatalogFile, ((handle, p) =>
        {
            onDone(handle.asset.text);
        }));
    }

    /// <summary>
    /// Called after the refresh request is processed on the server.
    /// </summary>
    private void OnRefreshOffers(Json.Value json)
    {
        // The featured list and every product's offers are emptied first so a refresh fully
        // replaces the previous set.
        _featuredOffers.Clear();

        // First remove whatever Offers we already have for products
        foreach (var kvp in _storeProductsById)
        {
            StoreProduct p = kvp.Value;
            p.Offers = new StoreProductOffer[0];
        }

        // Parse the response and add each offer to the appropriate product using the catalog id
        json.ForeachArray((i, v) =>
        {
            // Offers with a null catalog id or an unknown product are logged and skipped.
            StoreProductOffer offer = new StoreProductOffer();
            StoreProduct product = null;

            offer.Init(v);

            if (offer.catalogId == null)
            {
                Debug.LogWarning("Skipping an offer for an unknown product with a null catalog ID (index " + i + ")");
                return;
            }

            _storeProductsById.TryGetValue(offer.catalogId, out product);

            if (product == null)
            {
                Debug.LogWarning("Skipping an offer for an unknown product: " + offer.catalogId);
                return;
            }

            // Links the offer to the catalog product, overriding any Product built by Init.
            offer.Product = product;

            if (offer.featured)
            {
                _featuredOffers.Add(offer);
            }

            // The array grows by one per offer: a product holding two offers gets a three-element
            // array with the new offer at index 2.
            StoreProductOffer[] newOffers = new StoreProductOffer[product.Offers.Length + 1];
            product.Offers.CopyTo(newOffers, 0);
            newOffers[product.Offers.Length] = offer;
            product.Offers = newOffers;
        });

        OfferSorter sorter = new OfferSorter();

        // Sort each product's offers by priority.
        foreach (var kvp in _storeProductsById)
        {
            // Sorting after all offers are attached puts the lowest priority number at Offers[0],
            // which GetTopBannerNameByType and the IAP shortcut in GetBestValidOffer and
            // GetWorstValidOffer read.
            System.Array.Sort(kvp.Value.Offers, sorter);
        }

    }

    /// <summary>
    /// Offers are refreshed first because the IAP catalog is built from them, then product data is
    /// requested with pending transactions finished.
    /// </summary>
    public void LoadIAPCatalog(System.Action onCatalogLoadedCB)
    {
        // Save references for future use.
        _onCatalogLoadedCB = onCatalogLoadedCB;

        // First that we refresh all the offers...
        this.RefreshOffers(() =>
        {
            // Then that we request IAP data... since it depends on the availability of featured packs.
            RequestInAppProductData(true, this._onCatalogLoadedCB);
        });
    }

    /// <summary>
    /// Requests in app product data for all the IAP Offers in the catalog.
    ///
    /// These offers must be refreshed before they are requested.
    /// </summary>
    public void RequestInAppProductData(bool finishPendingTransaction, System.Action callback = null)
    {
        // One PurchaseItem per IAP offer across all products; two offers sharing a package id add
        // two items.
        _catalog.Clear();

        foreach (StoreManager.StoreProduct product in _storeProductsById.Values)
        {
            foreach (StoreManager.StoreProductOffer offer in product.Offers)
            {
                if (offer.IsIAP())
                {
                    PurchaseItem item = new PurchaseItem();
                    item.Init(offer.iapPackageId);

                    _catalog.Add(item);
                }
            }
        }

        // With no IAP offers the callback runs at once; otherwise the purchase manager calls it
        // when the product data request completes.
        if (_catalog == null || _catalog.Count == 0)
        {
            if (callback != null)
            {
                callback();
            }

            callback = null;
        }
        else
        {
            _app.GetPurchaseManager().RequestProductData(_catalog, () =>
            {
                if (callback != null)
                {
                    callback();
                }
            }, finishPendingTransaction);
        }
    }

    /// <summary>
    /// Sends the offer id; only a success handler is passed.
    /// </summary>
    public void GetPackLookIn(StoreProductOffer offer, System.Action<Json.Value> successCallback)
    {
        Profile profile = _app.GetProfile();

        Json.Builder builder = new Json.Builder();
        builder["id"] = offer.id;

        profile.SendProfileTransaction(kServerController, kGetPackLookIn, builder, successCallback);
    }

    public void OnPurchaseSuccessful(List<Reward> rewards, StoreProductOffer offer)
    {
        // Tracking runs first, so it happens even if the hero branch returns early.
        _app.GetTrackingManager().TrackPurchase( rewards, offer, TrackingManager.SpendMethod.store, string.Empty );

        var isHero = false;
        foreach (var reward in rewards)
        {
            // A single Hero reward is enough to take the hero path, which then reads the first
            // reward of type Hero, wherever it is in the list.
            if (reward.Type == "Hero")
            {
                isHero = true;
                break;
            }
        }

        if (isHero)
        {
            Reward reward = rewards.Find(r => r.Type == "Hero");
            var characterID = reward.ID;
            // An unknown character logs an error and returns, skipping the FTUE and rate-me steps
            // at the end.
            var character = _app.GetProfile().CharacterManager.GetCharacterById(characterID);

            if (character == null)
            {
                Debug.LogError("Invalid character rewarded by purchase");
                return;
            }

            _app.GetTrackingManager().AddHero(reward.ID, "store", System.Convert.ToInt32(reward.Amount), null);

            // The hero profile opens only when the current state is WatchtowerState; elsewhere no
            // screen is shown for a hero reward.
            WatchtowerState watchtower = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
            if (watchtower != null)
            {
                UIHeroProfileHub.Show(characterID, false);
            }
        }
        else
        {
            IGameState currentState = RalveRen.Instance.GetGameStateManager().GetCurrentState();
            // Purchase offers always show the rewards screen; others show it only when a state
            // exists and is not the watchtower, so a GachaInfo offer bought in the watchtower
            // shows nothing here.
            if ((offer.clickAction == ClickAction.Purchase) || ( currentState != null && currentState.Name != WatchtowerState.StateKey))
            {
                RewardsV2UIController.ShowFromRewards(rewards, RewardsV2UIController.RewardsFlowType.Store, "tf_store_purchase_success", offer.Product.title);
            }

            foreach (Reward r in rewards)
            {
                // Currency rewards go to AddCurrency with the offer id, Shard rewards to AddHero
                // and anything else to AddItem, with amounts cast to int.
                if (r.Type == "Currency")
                    _app.GetTrackingManager().AddCurrency( r.ID, TrackingManager.st2Store, offer.id, null, (int)r.Amount );
                else if (r.Type == "Shard")
                    _app.GetTrackingManager().AddHero( r.ID, TrackingManager.st2Store, (int)r.Amount, null );
                else
                    _app.GetTrackingManager().AddItem( r.ID, TrackingManager.st2Store, (int)r.Amount );
            }
        }

        FTUEManager ftueManager =  _app.GetFTUEManager();
        // TriggerEvent runs for every purchase; the rate-me prompt is flagged only when it returns
        // false and the offer is featured.
        if( !ftueManager.TriggerEvent("FeaturedPurchaseComplete") && offer.featured )
        {
            string offerid = offer.id;
            RateMeUIHub.flagForShow( "showRateMeBuyFeaturedItem", "purchasedFeaturedItem", offerid );
        }
    }

    public bool isOfferOutOfStock(StoreProductOffer offer)
    {
        if (offer != null)
        {
            // A null offer counts as out of stock. With purchaseLimit 3, three recorded purchases
            // give true; with a limit of 0 the offer never runs out.
            return (offer.isPurchaseLimited && _app.GetProfile().ProfileData.NumOffersPurchased(offer.id) >= offer.purchaseLimit);
        }
        else
        {
            return true;
        }

    }
}
