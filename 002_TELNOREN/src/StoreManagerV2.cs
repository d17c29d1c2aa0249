/*
 * Keeps the client-side store catalog: it fetches offers from a server controller, indexes them by
 * id and by product type, and serves tab listings, special-offer timing and purchase requests to
 * the rest of the game. Setup must run first to take the app's services, and Teardown releases
 * them. OnRefreshOffers rebuilds every index from a server reply, and purchases, IAP catalog
 * loading and paid tab refreshes all fetch offers again through RefreshOffers or
 * RefreshRandomizedOffers. Special offers loaded from the profile are matched with store offers by
 * specialOfferId to decide which are active, which can be shown again and when to schedule expiry
 * notifications.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StoreManagerV2
{
    public StoreManagerV2()
    {

    }

    /// <summary>
    /// Chosen per offer from its ClickAction JSON field; after a non-hero purchase, GachaInfo opens
    /// the gacha UI with the rewards, and Purchase shows the standard rewards screen.
    /// </summary>
    public enum ClickAction
    {
        Purchase,
        GachaInfo
    }

    //----------------
    // Server calls
    //----------------

    // Server controller
    private static readonly string kServerController = "StoreController";

    // Transaction name
    private static readonly string kPurchaseProduct = "PurchaseProduct";
    /// <summary>
    /// Transaction names sent together with kServerController through the profile's
    /// SendProfileTransaction.
    /// </summary>
    private static readonly string kGetOffers = "GetOffers";
    private static readonly string kRefreshOffers = "RefreshOffers";
    private static readonly string kGetPackLookIn = "GetPackLookInById";

    //----------------
    // Constants
    //----------------
    public static readonly string SetSeenStoreToday = "SetSeenStoreToday";
    /// <summary>
    /// Event names raised on the app's event manager. StorePurchasedSuccessful carries the reward
    /// list after a purchase, or null after a paid tab refresh. FailPurchasedRefreshedOfferEvent
    /// always carries null.
    /// </summary>
    public static readonly string StorePurchasedSuccessful = "StorePurchasedSuccessful";
    public static readonly string FailPurchasedRefreshedOfferEvent = "FailPurchasedRefreshedOfferEvent";

    //----------------
    // Public
    //----------------
    public bool SeenStoreToday { get { return _seenStoreToday; } }

    /// <summary>
    /// Is false only while a RefreshRandomizedOffers request is waiting for its reply; both of that
    /// request's callbacks clear the flag again.
    /// </summary>
    public bool canRefresh()
    {
        return !_refreshOfferInFlight;
    }

    /// <summary>
    /// Is set once ReloadRefreshesData has parsed the refresh-cost file, and cleared by Teardown.
    /// </summary>
    public bool IsLoaded()
    {
        return _isLoaded;
    }

    /// <summary>
    /// Must run before any other call, because every server call, popup and event goes through the
    /// services taken here. It also creates the special-offer list that LoadSpecialOffer fills.
    /// </summary>
    public void Setup(RalveRen app)
    {
        _app = app;

        _profile = _app.GetProfile();
        _loc = _app.GetLocalizationManager();
        _event = _app.GetEventManager();
        _globalConfig = _app.GetGlobalConfig();

        _specialOffers = new List<SpecialOffer>();
        _localNotifQueue = _app.GetLocalNofitQueue();

        _app.AddManagedContainer<StoreManagerV2>();
    }

    /// <summary>
    /// Undoes Setup. After this, _specialOffers, _profile and _loc are null, so calls that read
    /// them need a new Setup first.
    /// </summary>
    public void Teardown()
    {
        UnloadData();

        if (_app != null)
        {
            _app.RemoveManagedContainer<StoreManagerV2>();
            _app = null;
        }
        _profile = null;
        _event = null;
        _loc = null;
        _specialOffers = null;
        _isLoaded = false;
    }

    /// <summary>
    /// Empties the by-id and by-type indexes and the specials tab. Featured offers, the IAP catalog
    /// and the refresh data are left as they are.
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
        if (_specialsTab != null)
        {
            _specialsTab.Clear();
        }
    }

    /// <summary>
    /// Asks the server for every offer ("all"). The callback runs only after OnRefreshOffers has
    /// rebuilt the indexes. On error, a retry popup calls this method again with the same callback,
    /// so a caller may wait through several failed attempts.
    /// </summary>
    public void RefreshOffers(System.Action cb)
    {
        var parameters = new Json.Builder();
        parameters["type"] = "all";

        Action<Json.Value> onSuccess = (Json.Value json) =>
        {
            OnRefreshOffers(json);
            if (cb != null)
            {
                cb();
            }
        };

        Action<Json.Value> onError = (Json.Value v) =>
        {
            Helpers.ShowRetryErrorPopup("tf_cant_get_store_offers", () =>
            {
                RefreshOffers(cb);
            });
        };

        _profile.SendProfileTransaction(kServerController, kGetOffers, parameters, onSuccess, onError, false);
    }

    /// <summary>
    /// Collects offers from the per-type lists. An offer whose id was a duplicate still sits in its
    /// type list, so this can return more entries than GetAllOffers, which reads the by-id map.
    /// </summary>
    public List<StoreOffer> GetAllItems()
    {
        var result = new List<StoreOffer>();

        foreach (var kv in _storeProductsByType)
        {
            result.AddRange(kv.Value);
        }

        return result;
    }

    /// <summary>
    /// The Special tab is answered from _specialsTab, which gathers offers of any type that have
    /// alsoInSpecialTab set. Every branch returns a new list, so callers can change it without
    /// touching the cached order.
    /// </summary>
    public List<StoreOffer> GetProductsByType(StoreProductType type)
    {
        List<StoreOffer> productList = null;
        if (type == StoreProductType.Special)
        {
            return new List<StoreOffer>(_specialsTab);
        }

        _storeProductsByType.TryGetValue(type, out productList);
        if (productList == null)
        {
            return new List<StoreOffer>();
        }
        else
        {
            return new List<StoreOffer>(productList);
        }
    }

    public StoreOffer GetProduct(string id)
    {
        StoreOffer product = null;
        _storeProductsById.TryGetValue(id, out product);
        return product;
    }

    /// <summary>
    /// Picks the store tab that sells a reward. Only Currency, Shard and Material rewards are
    /// looked up in the find data. A store finding with alsoInSpecialTab returns Special at once;
    /// otherwise the last finding's offer type wins. With no find data, HeroPoints and Tempus map
    /// to Currency, and every other case stays Special.
    /// </summary>
    public StoreProductType GetTab(Reward reward)
    {
        var retVal = StoreProductType.Special;
        if (reward.Type == "Currency" || reward.Type == "Shard" || reward.Type == "Material")
        {
            UserFindDataEntry entry = _app.GetFindDataManager().FindStoreEntry(reward.ID, reward.Rank, reward.Rank);
            if (entry != null && entry.HasFindData)
            {
                foreach (IUserFindData findData in entry.FindData)
                {
                    UserFindStoreData finding = findData as UserFindStoreData;
                    if (finding == null)
                    {
                        continue;
                    }
                    if (finding.offer.alsoInSpecialTab)
                    {
                        return StoreProductType.Special;
                    }
                    else
                    {
                        retVal = finding.offer.type;
                    }
                }
            }
            else
            {
                if (reward.ID == Currency.HeroPoints || reward.ID == Currency.Tempus)
                {
                    return StoreProductType.Currency;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Only offers with an endTime above zero can expire, and they expire when the server time
    /// reaches endTime. Example: endTime 1000 with now 1000 counts as expired, and with now 999 it
    /// does not.
    /// </summary>
    public bool IsOfferExpired(StoreOffer offer)
    {
        return offer.expires && !(ServerTime.Now < offer.endTime);
    }

    public List<StoreOffer> GetAllOffers()
    {
        List<StoreOffer> offers = new List<StoreOffer>();

        foreach (KeyValuePair<string, StoreOffer> entry in _storeProductsById)
        {
            offers.Add(entry.Value);
        }

        return offers;
    }

    // Get active special offers, still purchasable
    public List<SpecialOffer> GetActiveSpecialOffers()
    {
        // Keeps a special offer when at least one store offer points to it through specialOfferId
        // and that store offer's id is not yet in its Purchases. The grace period extends the
        // deadline: expire 100, now 110, grace 20 gives timeLeft 10, so the offer is still active.
        // The Contains check adds each special offer only once.
        List<StoreOffer> offers = GetAllOffers();
        List<SpecialOffer> specialOffers = new List<SpecialOffer>();

        long nowTimestamp = ServerTime.Now;

        // Add relevant special offers
        for (int i = 0; i < _specialOffers.Count; ++i)
        {
            for (int j = 0; j < offers.Count; ++j)
            {
                StoreOffer offer = offers[j];
                SpecialOffer specialOffer = _specialOffers[i];
                if (offer.specialOfferId == specialOffer.id &&
                    !specialOffer.Purchases.Contains(offer.id))
                {
                    long timeLeft = (specialOffer.expireTimestamp - nowTimestamp) + _globalConfig.specialOfferExpireGracePeriod;
                    if (timeLeft >= 0 && !specialOffers.Contains(specialOffer))
                    {
                        specialOffers.Add(specialOffer);
                    }
                }
            }
        }

        return specialOffers;
    }

    // Check if any special offers are still purchasable
    public bool ShouldSeeAnySpecialOffer(bool respectCooldown = false)
    {
        // Without respectCooldown, this is just whether any special offer is active. With it,
        // every unpurchased matching store offer of every active special offer must be past its
        // view cooldown, and the expiry is checked without the grace period. So one offer still in
        // cooldown, or one special offer kept alive only by grace, makes the result false.
        List<StoreOffer> offers = GetAllOffers();
        List<SpecialOffer> specialOffers = GetActiveSpecialOffers();

        long nowTimestamp = ServerTime.Now;
        int specialOfferCount = specialOffers.Count;
        bool shouldSeeAnyOffer = specialOfferCount > 0;

        if (respectCooldown)
        {
            for (int i = 0; i < specialOfferCount; ++i)
            {
                SpecialOffer offer = specialOffers[i];

                List<StoreOffer> matchingOffers =
                    offers.FindAll(x => x.specialOfferId == offer.id && !offer.Purchases.Contains(x.id));

                long lastViews = 0;
                // A special offer never marked as viewed reads as 0. Example: cooldown 3600 and
                // now 5000 gives 0 + 3600 < 5000, so the cooldown passes.
                _specialOfferLastViews.TryGetValue(offer.id, out lastViews);

                for (int j = 0, count = matchingOffers.Count; j < count; ++j)
                {
                    StoreOffer o = matchingOffers[j];
                    shouldSeeAnyOffer &= ((lastViews + o.specialOfferViewCooldown) < nowTimestamp);
                    long timeLeft = (offer.expireTimestamp - nowTimestamp);
                    shouldSeeAnyOffer &= timeLeft >= 0;
                }
            }
        }

        return shouldSeeAnyOffer;
    }


    #region I/O
    /// <summary>
    /// Replaces the seen-today flag and the per-tab refresh counts with profile data.
    /// GetRefreshRandomizedCost uses those counts to pick the next refresh price.
    /// </summary>
    public void LoadProfileData(Json.Value json, ExperimentManager experimentManager)
    {
        _seenStoreToday = json["SeenStoreToday"].AsBoolean;

        _storeRefreshesByTab.Clear();
        json["StoreRefreshData"].ForeachObject((string id, Json.Value v) =>
            {
                _storeRefreshesByTab.Add(id, v.AsInt);
            });
    }
    #endregion

    #region SpecialOffer
    /// <summary>
    /// Replaces every loaded special offer with the entries of the JSON object, keyed by id.
    /// Notifications are then queued from the new list.
    /// </summary>
    public void LoadSpecialOffer(Json.Value jsonValue)
    {
        _specialOffers.Clear();

        jsonValue.ForeachObject(
            (string id, Json.Value v) =>
            {
                SpecialOffer specialOffer = new SpecialOffer();
                specialOffer.Load(id, v);
                _specialOffers.Add(specialOffer);
            }
        );

        TestForLocalNotif();
    }

    /// <summary>
    /// Groups the special offers by the seconds left before they expire, so offers that expire at
    /// the same moment produce one notification call. A negative time left, from an offer already
    /// past expiry, is queued like any other.
    /// </summary>
    private void TestForLocalNotif()
    {
        Dictionary<long, int> expireMap = new Dictionary<long, int>();

        // add local notification if needed
        for (int i = 0; i < _specialOffers.Count; ++i)
        {
            long timeLeft = _specialOffers[i].expireTimestamp - ServerTime.Now;
            if (!expireMap.ContainsKey(timeLeft))
            {
                expireMap[timeLeft] = 1;
            }
            else
            {
                expireMap[timeLeft]++;
            }
        }

        // queue local notifications
        foreach (KeyValuePair<long, int> entry in expireMap)
        {
            _localNotifQueue.AddLocalNotifsForEventTrigger(DCULocalNotificationQueue.NotificationSpecialOfferExpire, entry.Key);
        }
    }
    #endregion

    /// <summary>
    /// Holds the offers flagged isSpecialOffer during the last OnRefreshOffers, returned as a copy.
    /// </summary>
    public List<StoreOffer> GetFeaturedProducts()
    {
        return new List<StoreOffer>(_featuredOffers);
    }

    /// <summary>
    /// Returns the badge of the first offer in the tab's sorted order that has one, or an empty
    /// string. The type comparison matters for the Special tab, whose list can hold offers of other
    /// types.
    /// </summary>
    public string GetTopBannerNameByType(StoreProductType type)
    {
        string retVal = string.Empty;

        List<StoreOffer> products = GetProductsByType(type);
        for (int i = 0; i < products.Count; ++i)
        {
            StoreOffer p = products[i];
            // Offers is never filled by Init or Duplicate. An offer whose Offers was never set
            // is skipped.
            if (p.type == type && p.Offers != null && p.Offers.Length > 0 && !string.IsNullOrEmpty(p.badge))
            {
                retVal = p.badge;
                break;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Both methods return the given offer unchanged.
    /// </summary>
    public StoreOffer GetBestValidOffer(StoreOffer product)
    {
        return product;
    }

    public StoreOffer GetWorstValidOffer(StoreOffer product)
    {
        return product;
    }

    /// <summary>
    /// A return of true only means that a request was started; the result arrives later through
    /// OnPurchaseSuccessful, OnIAPPurchaseFailed or the error callback. Every early failure fetches
    /// the offers again and queues a failure popup. If the offer has no costs, the currency check
    /// passes at once.
    /// </summary>
    public bool PurchaseOffer(StoreOffer offer)
    {
        if (offer == null)
        {
            RefreshOffers(OnRefreshOffersPurchaseFailed);

            Helpers.QueueBasicPopup(
                _loc.T("tf_purchase_failed"),
                _loc.T("tf_store_missing_product")
                );

            return false;
        }

        List<Currency> costs = new List<Currency>();
        if (offer.cost != null)
        {
            costs.AddRange(offer.cost.AsList());
        }

        for (int i = 0; i < costs.Count; ++i)
        {
            Currency cost = costs[i];
            if (!_profile.HasEnoughCurrency(cost))
            {
                if (offer.IsIAP())
                {
                    _app.GetTrackingManager().TrackInvalidPurchase(offer);
                }

                RefreshOffers(OnRefreshOffersPurchaseFailed);

                Helpers.QueueBasicPopup(
                    _loc.T("tf_purchase_failed"),
                    _loc.T("tf_store_not_enough_currency")
                    );

                return false;
            }
        }

        // IAP offers go to the platform purchase manager, and the store transaction below is not
        // sent for them.
        if (offer != null && offer.IsIAP())
        {
            var purchaseManager = _app.GetPurchaseManager();
            purchaseManager.PurchaseProduct(offer, OnIAPPurchaseSuccessful, OnIAPPurchaseFailed);
            return true;
        }

        Action<Json.Value> successCb = (Json.Value v) =>
        {
            var rewards = new List<Reward>();
            v.ForeachArray((i, r) =>
                {
                    rewards.Add(RewardFactory.CreateFromJson(r));
                });

            OnPurchaseSuccessful(rewards, offer);
        };

        // The checks for null _app and _loc cover a reply that arrives after Teardown has cleared
        // them.
        Action<Json.Value> errorCb = (Json.Value v) =>
        {
            if (_app != null && offer != null && offer.IsIAP())
            {
                _app.GetTrackingManager().TrackInvalidPurchase(offer);
            }

            RefreshOffers(OnRefreshOffersPurchaseFailed);

            if (_app != null && _loc != null)
            {
                Helpers.QueueBasicPopup(
                    _loc.T("tf_purchase_failed"),
                    _loc.T("tf_purchase_failed_please_retry")
                    );
            }
        };

        var parameters = new Json.Builder();

        parameters["offerId"] = offer.id;

        // The costs gathered above are used, so a non-IAP offer without costs is sent as free.
        var offerCosts = costs;
        for (int i = 0; i < offerCosts.Count; ++i)
        {
            Currency c = offerCosts[i];
            parameters["costs"][c.Type] = c.Value;
        }

        // randomized offer params
        if (offer.randomized)
        {
            // Randomized offers also send their rolled reward, so the server receives the reward
            // the client is showing.
            parameters["RewardID"] = offer.Reward.name;
            parameters["RewardRank"] = offer.Reward.rank;
            parameters["RewardAmount"] = offer.Reward.amount;
            parameters["RewardType"] = offer.Reward.type;
        }

        // The server replies with an array of rewards, which successCb turns into Reward objects
        // for OnPurchaseSuccessful.
        _profile.SendProfileTransaction(kServerController, kPurchaseProduct, parameters, successCb, errorCb, true);

        return true;
    }

    void OnIAPPurchaseSuccessful(List<Reward> rewards, StoreOffer offer)
    {
        OnPurchaseSuccessful(rewards, offer);
    }

    /// <summary>
    /// The failure message from the purchase manager is used as the localization key of the popup
    /// body.
    /// </summary>
    void OnIAPPurchaseFailed(string errMsg, StoreOffer offer = null)
    {
        if (offer != null && offer.IsIAP())
        {
            _app.GetTrackingManager().TrackInvalidPurchase(offer);
        }

        RefreshOffers(OnRefreshOffersPurchaseFailed);

        Helpers.QueueBasicPopup(
            _loc.T("tf_purchase_failed"),
            _loc.T(errMsg)
            );
    }

    void OnRefreshOffersPurchaseFailed()
    {
        _event.TriggerEvent(new ObjectEvent(FailPurchasedRefreshedOfferEvent, null));
    }

    /// <summary>
    /// Rebuilds all indexes from a JSON array of offers. Offers with a null catalogId are skipped
    /// completely. When an id appears twice, only the first goes into the by-id map, but both go
    /// into their type list and, if flagged, into the specials tab.
    /// </summary>
    void OnRefreshOffers(Json.Value json)
    {
        _featuredOffers.Clear();
        _storeProductsById.Clear();
        _storeProductsByType.Clear();
        _specialsTab.Clear();

        json.ForeachArray((i, v) =>
            {
                StoreOffer productOffer = new StoreOffer();
                productOffer.Init(v);

                if (productOffer.catalogId == null)
                {
                    Debug.LogWarning("Skipping an offer for an unknown product with a null catalog ID (index " + i + ")");
                    return;
                }

                if (productOffer.isSpecialOffer)
                {
                    _featuredOffers.Add(productOffer);
                }

                if (_storeProductsById.ContainsKey(productOffer.id))
                {
                    Debug.LogError("-*-*-* Double offer");
                }
                else
                {
                    _storeProductsById.Add(productOffer.id, productOffer);
                }

                if (!_storeProductsByType.ContainsKey(productOffer.type))
                {
                    _storeProductsByType.Add(productOffer.type, new List<StoreOffer>());
                }

                if (productOffer.alsoInSpecialTab)
                {
                    _specialsTab.Add(productOffer);
                }

                _storeProductsByType[productOffer.type].Add(productOffer);
            }
        );

        _specialsTab.Sort(OfferSorting);

        // Sorts only the type lists whose enum value, read as an integer, is between 0 and 6; the
        // specials tab is sorted just above.
        for (int i = 0; i < 7; ++i)
        {
            if (_storeProductsByType.ContainsKey((StoreProductType)i))
            {
                _storeProductsByType[(StoreProductType)i].Sort(OfferSorting);
            }
        }
    }

    /// <summary>
    /// Sorts by SortingIndex from highest to lowest. Example: a at 5 and b at 2 gives CompareTo 1,
    /// negated to -1, so a comes before b.
    /// </summary>
    public int OfferSorting(StoreOffer a, StoreOffer b)
    {
        return -(a.SortingIndex.CompareTo(b.SortingIndex));
    }

    #region IAP
    /// <summary>
    /// The callback is kept in a field and read only when the refresh finishes. A second call
    /// before then replaces the callback that runs at the end of the first call. Pending platform
    /// transactions are finished as part of the request.
    /// </summary>
    public void LoadIAPCatalog(System.Action onCatalogLoadedCB)
    {
        _onCatalogLoadedCB = onCatalogLoadedCB;
        RefreshOffers(() =>
        {
            RequestInAppProductData(true, _onCatalogLoadedCB);
        });
    }

    /// <summary>
    /// Rebuilds the catalog from the IAP offers now in the by-id map, so offers must be loaded
    /// first. With no IAP offers the callback runs at once, and the purchase manager is not asked.
    /// </summary>
    public void RequestInAppProductData(bool finishPendingTransaction, System.Action callback = null)
    {
        _catalog.Clear();

        foreach (var productOffer in _storeProductsById.Values)
        {
            if (!productOffer.IsIAP())
            {
                continue;
            }

            PurchaseItem item = new PurchaseItem();
            item.Init(productOffer.iapPackageId);
            _catalog.Add(item);
        }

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
    #endregion

    #region LookIn
    /// <summary>
    /// No error callback is passed, so a failed request never calls successCallback.
    /// </summary>
    public void GetPackLookIn(StoreOffer offer, System.Action<Json.Value> successCallback)
    {
        var parameters = new Json.Builder();
        parameters["id"] = offer.id;
        _profile.SendProfileTransaction(kServerController, kGetPackLookIn, parameters, successCallback, null, false);
    }
    #endregion

    /// <summary>
    /// Records the purchase, then takes one of two routes. If any reward is a hero, that hero must
    /// exist in the character manager, or the fail event is queued and the method returns early,
    /// which skips the FTUE step and the success event. Otherwise the rewards UI or the gacha UI
    /// opens, and each reward is logged as currency, shard or item.
    /// </summary>
    public void OnPurchaseSuccessful(List<Reward> rewards, StoreOffer offer)
    {
        _app.GetTrackingManager().TrackPurchase(rewards, offer, TrackingManager.SpendMethod.store, string.Empty);

        bool hasHeroReward = false;
        for (int i = 0; i < rewards.Count; ++i)
        {
            Reward reward = rewards[i];
            if (reward.Type == "Hero")
            {
                hasHeroReward = true;
                break;
            }
        }

        if (hasHeroReward)
        {
            // The hero is read from the first reward of type Hero, wherever it is in the list.
            Reward heroReward = rewards.Find(r => r.Type == "Hero");
            string heroId = heroReward.ID;
            CharacterInstance character = _app.GetProfile().CharacterManager.GetCharacterById(heroId);
            if (character == null)
            {
                Debug.LogError("Invalid character rewarded by purchase");
                if (_app != null)
                {
                    _event.QueueEvent(new ObjectEvent(FailPurchasedRefreshedOfferEvent, null));
                }
                return;
            }

            _app.GetTrackingManager().AddHero(heroReward.ID, "store", Convert.ToInt32(heroReward.Amount), null);

            // The hero profile opens only when the game is in the watchtower state, but the hero
            // is recorded in either case.
            WatchtowerState watchtowerState = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
            if (watchtowerState != null)
            {
                UIHeroProfileHub.Show(heroId, false, false);
            }
        }
        else
        {
            if (offer.clickAction == ClickAction.GachaInfo)
            {
                _app.GetGachaPurchaseController().OpenGachaUI(rewards, offer.id);
            }
            else
            {
                RewardsV2UIController.ShowFromRewards(rewards, RewardsV2UIController.RewardsFlowType.Store, "tf_store_purchase_success", offer.title, null, null);
            }

            foreach (Reward reward in rewards)
            {
                if (reward.Type == "Currency")
                {
                    _app.GetTrackingManager().AddCurrency(reward.ID, TrackingManager.st2Store, offer.id, null, (int)reward.Amount);
                }
                else if (reward.Type == "Shard")
                {
                    _app.GetTrackingManager().AddHero(reward.ID, TrackingManager.st2Store, (int)reward.Amount, null);
                }
                else
                {
                    _app.GetTrackingManager().AddItem(reward.ID, TrackingManager.st2Store, (int)reward.Amount);
                }
            }
        }

        FTUEManager ftueManager = _app.GetFTUEManager();
        // The rate-me prompt is flagged only when the FTUE manager does not handle the
        // featured-purchase event and the offer is featured.
        if (!ftueManager.TriggerEvent("FeaturedPurchaseComplete", null) && offer.featured)
        {
            string offerId = offer.id;
            RateMeUIHub.flagForShow("showRateMeBuyFeaturedItem", "purchasedFeaturedItem", offerId);
        }

        if (_app != null)
        {
            _event.QueueEvent(new ObjectEvent(StorePurchasedSuccessful, rewards));
        }
    }

    #region nested class

    public class StoreOffer
    {
        /// <summary>
        /// The default constructor leaves type "LootTable", amount 1 and UpgradeMinContribution -1.
        /// The JSON constructor replaces every field from the reward entry.
        /// </summary>
        public class OfferReward
        {
            public string name;
            public string type = "LootTable";
            public int UpgradeMinContribution;
            public int rank;
            public int amount = 1;

            public OfferReward()
            {
                name = string.Empty;
                UpgradeMinContribution = -1;
            }
        
            public OfferReward(Json.Value json)
            {
                name = json["ID"].AsString;
                type = json["Type"].AsString;
                UpgradeMinContribution = json["UpgradeMinContribution"].AsInt;
                rank = json["Rank"].AsInt;
                amount = json["Amount"].AsInt;
            }
        }

        public string id { get; private set; }
        public string title { get; set; }
        public string description { get; set; }
        public StoreProductType type { get; set; }
        public string spriteName { get; set; }
        public string spriteGlow { get; set; }
        public string spriteBackground { get; set; }
        public string moreInfo { get; set; }
        /// <summary>
        /// An offer is limited only when purchaseLimit is positive; isOfferOutOfStock compares it
        /// with the profile's purchase count.
        /// </summary>
        public bool isPurchaseLimited { get { return this.purchaseLimit > 0; } }
        public StoreOffer[] Offers { get; set; }
        public string catalogId { get; private set; }
        public long startTime { get; private set; }
        public long endTime { get; private set; }
        public ClickAction clickAction { get; private set; }
        public int purchaseLimit { get; private set; }
        public string marketing { get; private set; }
        public bool featured { get; private set; }
        public CostManager.Cost cost { get; private set; }
        public string iapPackageId { get; private set; }
        public int priority { get; private set; }
        /// <summary>
        /// A negative startTime counts as 0. Example: start -5 and end 100 give 100, while an end
        /// not after the start gives -1.
        /// </summary>
        public long duration { get { return endTime > startTime ? endTime - (startTime < 0 ? 0 : startTime) : -1; } }
        public bool expires { get { return endTime > 0; } }
        public string badge { get; private set; }
        public string specialOfferId { get; private set; }
        public string specialOfferExpireWarning { get; private set; }
        public long specialOfferViewCooldown { get; private set; }
        public string lootTable1 { get; private set; }
        public string lootTable2 { get; private set; }
        public string lootTable3 { get; private set; }
        public string lootTable1Text { get; private set; }
        public string lootTable2Text { get; private set; }
        public string lootTable3Text { get; private set; }
        public string lookInDescription { get; private set; }
        public string lookInMarketing { get; private set; }
        public bool isSpecialOffer { get; private set; }
        public bool alsoInSpecialTab { get; private set; }
        public OfferReward Reward { get; private set; }
        public bool randomized { get; private set; }
        public int SortingIndex { get; private set; }

        /// <summary>
        /// Copies the scalar fields, and the cost through Cost.Duplicate. Reward, isSpecialOffer
        /// and moreInfo are not copied, so the copy has a null Reward and isSpecialOffer false.
        /// </summary>
        public static StoreOffer Duplicate(StoreOffer p)
        {
            return new StoreOffer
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
                title = p.title,
                description = p.description,
                type = p.type,
                spriteName = p.spriteName,
                spriteGlow = p.spriteGlow,
                spriteBackground = p.spriteBackground,
                alsoInSpecialTab = p.alsoInSpecialTab,
                randomized = p.randomized,
                SortingIndex = p.SortingIndex
            };
        }

        public void Init(Json.Value v)
        {
            id = v["id"].AsString;
            // Is taken from the same "id" field as id, through the helper; OnRefreshOffers skips
            // any offer for which this ends up null.
            catalogId = FrameworkHelpers.GetNullableLowercasedString(v["id"].AsString);
            startTime = v["StartTime"].AsLong;
            endTime = v["StopTime"].AsLong;
            clickAction = Json.Converter.AsEnum<ClickAction>(v["ClickAction"]);
            purchaseLimit = v["PurchaseLimit"].AsInt;
            marketing = v["MarketingText"].AsString;
            featured = v["IsFeatured"].AsBoolean;
            iapPackageId = v["IAPPackageId"].AsString;

            // When LookIn is present, it is read as three entries, at indexes 0, 1 and 2.
            if (v["LookIn"] != null && !v["LookIn"].IsNull && !v["LookIn"].IsEmpty)
            {
                lootTable1 = v["LookIn"][0]["LoottableId"].AsString;
                lootTable2 = v["LookIn"][1]["LoottableId"].AsString;
                lootTable3 = v["LookIn"][2]["LoottableId"].AsString;
                lootTable1Text = v["LookIn"][0]["LoottableText"].AsString;
                lootTable2Text = v["LookIn"][1]["LoottableText"].AsString;
                lootTable3Text = v["LookIn"][2]["LoottableText"].AsString;
            }

            lookInDescription = v["LookInDescription"].AsString;
            lookInMarketing = v["LookInMarketing"].AsString;

            // cost stays null when the offer has no costs, and PurchaseOffer then treats the offer
            // as having no cost.
            if (v["costs"] != null && !v["costs"].IsNull && !v["costs"].IsEmpty)
            {
                cost = new CostManager.Cost();
                cost.Init(v["costs"]);
            }

            specialOfferId = v["SpecialOfferId"].AsString;
            specialOfferExpireWarning = v["SpecialOfferExpireWarning"].AsString;
            specialOfferViewCooldown = v["SpecialOfferViewCooldown"].AsLong;

            // The current property value is passed as the fallback used by Helpers.GetJsonValue.
            title = Helpers.GetJsonValue(v, "Title", title);
            description = Helpers.GetJsonValue(v, "Description", description);
            type = Json.Converter.AsEnum(v["Type"], StoreProductType.None);
            spriteName = Helpers.GetJsonValue(v, "Sprite", spriteName);
            spriteGlow = Helpers.GetJsonValue(v, "GlowSprite", spriteGlow);
            spriteBackground = Helpers.GetJsonValue(v, "BackgroundSprite", spriteBackground);

            alsoInSpecialTab = v["AlsoInSpecialTab"].AsBoolean;

            // Only the first entry of Rewards is kept, and it supplies the parameters a randomized
            // purchase sends.
            Reward = new OfferReward(v["Rewards"][0]);

            randomized = v["IsRandomizedOffer"].AsBoolean;

            SortingIndex = v["SortingIndex"].AsInt;
        }

        /// <summary>
        /// An offer is an in-app purchase exactly when it names a package id. That decides whether
        /// it goes to the purchase manager and whether it is added to the IAP catalog.
        /// </summary>
        public bool IsIAP()
        {
            return !String.IsNullOrEmpty(iapPackageId);
        }
    }
    #endregion

    #region Private Fields

    /// <summary>
    /// Both indexes are rebuilt together by OnRefreshOffers. The by-id map keeps the first offer
    /// for each id, while the type lists keep every offer in descending SortingIndex order.
    /// </summary>
    readonly Dictionary<string, StoreOffer> _storeProductsById = new Dictionary<string, StoreOffer>();
    readonly Dictionary<StoreProductType, List<StoreOffer>> _storeProductsByType = new Dictionary<StoreProductType, List<StoreOffer>>();
    readonly List<StoreOffer> _featuredOffers = new List<StoreOffer>();
    readonly List<StoreOffer> _specialsTab = new List<StoreOffer>();
    /// <summary>
    /// Holds the server time of the last MarkSpecialOffersAsViewed call for each special offer,
    /// used for the view cooldown. Only that method fills it, and neither Teardown nor UnloadData
    /// clears it.
    /// </summary>
    Dictionary<string, long> _specialOfferLastViews = new Dictionary<string, long>();
    /// <summary>
    /// Maps each tab to its refresh prices, read from the refresh-cost file; the number of
    /// refreshes a tab has had picks the entry.
    /// </summary>
    readonly Dictionary<string, List<Currency>> _storeRefreshCostByTab = new Dictionary<string, List<Currency>>();
    readonly Dictionary<string, int> _storeRefreshesByTab = new Dictionary<string, int>();
    readonly List<PurchaseItem> _catalog = new List<PurchaseItem>();

    RalveRen _app;
    List<SpecialOffer> _specialOffers;
    GlobalConfigManager _globalConfig;
    DCULocalNotificationQueue _localNotifQueue;
    bool _isLoaded;
    bool _seenStoreToday;
    bool _refreshOfferInFlight;
    Profile _profile;
    LocalizationManager _loc;
    EventManager _event;
    System.Action _onCatalogLoadedCB;
    #endregion

    #region PurchaseOffer

    /// <summary>
    /// Sends the SeenStore flag to the server for saving so it can be carried between sessions
    /// </summary>
    public void SendSeenStoreToday()
    {
        // The request has no parameters, ignores the reply and has no error callback. It does not
        // change the local SeenStoreToday value, which only LoadProfileData sets.
        Json.Value parameters = Json.Factory.CreateObject();

        _profile.SendProfileTransaction(kServerController, StoreManagerV2.SetSeenStoreToday, parameters,
        (Json.Value jsonValue) =>
        {

        },
        null, false);
    }

    public StoreOffer GetOffer(string offerId)
    {
        if (_storeProductsById.ContainsKey(offerId))
        {
            return _storeProductsById[offerId];
        }
        return null;
    }

    /// <summary>
    /// Stamps every active special offer with the current server time, which starts the cooldown
    /// that ShouldSeeAnySpecialOffer checks when respectCooldown is true.
    /// </summary>
    public void MarkSpecialOffersAsViewed()
    {
        List<SpecialOffer> specialOffers = GetActiveSpecialOffers();
        long nowTimestamp = ServerTime.Now;

        // store last view for all unpurchased offers
        for (int i = 0; i < specialOffers.Count; ++i)
        {
            SpecialOffer offer = specialOffers[i];
            _specialOfferLastViews[offer.id] = nowTimestamp;
        }
    }
    #endregion

    #region Utility
    public bool isOfferOutOfStock(StoreOffer offer)
    {
        // A null offer counts as out of stock, and an offer without a limit never is. Example:
        // limit 3 with 3 purchases is out of stock.
        if (offer != null)
            return offer.isPurchaseLimited ? _app.GetProfile().ProfileData.NumOffersPurchased(offer.id) >= offer.purchaseLimit : false;
        else
            return true;
    }

    /// <summary>
    /// Returns the expiry of the first special offer whose id matches, or defaultValue when none
    /// does.
    /// </summary>
    public long GetSpecialOfferExpireTimestamp(StoreOffer offer, long defaultValue = 0)
    {
        for (int i = 0; i < _specialOffers.Count; ++i)
        {
            if (_specialOffers[i].id == offer.specialOfferId)
            {
                return _specialOffers[i].expireTimestamp;
            }
        }
        return defaultValue;
    }

    /// <summary>
    /// Uses the same rule, grace period included, as GetActiveSpecialOffers, but for a single store
    /// offer.
    /// </summary>
    public bool IsSpecialOfferAvailable(StoreOffer offer)
    {
        bool timeLeft = false;
        long nowTimestamp = ServerTime.Now;
        for (int i = 0; i < _specialOffers.Count; ++i)
        {
            SpecialOffer specialOffer = _specialOffers[i];
            if (offer.specialOfferId == specialOffer.id &&
                !specialOffer.Purchases.Contains(offer.id))
            {
                long leftTime = (specialOffer.expireTimestamp - nowTimestamp) + _globalConfig.specialOfferExpireGracePeriod;
                if (leftTime >= 0)
                {
                    timeLeft = true;
                    break;
                }
            }
        }

        return timeLeft;
    }
    #endregion

    #region Refresh
    /// <summary>
    /// The refresh count picks the price, and counts past the end of the list use the last entry.
    /// Example: prices [10, 20, 50] with 5 refreshes give 50, and 1 refresh gives 20. A tab with no
    /// refresh count starts at index 0.
    /// </summary>
    public Currency GetRefreshRandomizedCost(string tab)
    {
        int refreshIndex = 0;
        if (_storeRefreshesByTab.ContainsKey(tab))
        {
            refreshIndex = _storeRefreshesByTab[tab];
        }

        if (!_storeRefreshCostByTab.ContainsKey(tab))
        {
            LoggingManager.LogError("StoreManagerV2: No cost data for refresh for the tab "+tab);
            return default(Currency);
        }

        Currency cost = _storeRefreshCostByTab[tab][_storeRefreshCostByTab[tab].Count - 1];
        if (refreshIndex < _storeRefreshCostByTab[tab].Count)
        {
            cost = _storeRefreshCostByTab[tab][refreshIndex];
        }
        return cost;
    }

    /// <summary>
    /// Sends a paid refresh of one tab. A cost of zero or less aborts before any request. The
    /// in-flight flag is raised just before sending, so canRefresh is false until either callback
    /// clears it. On success the reply replaces every offer index, not only the tab.
    /// </summary>
    public void RefreshRandomizedOffers(string tab)
    {
        var parameters = new Json.Builder();
        parameters["Tab"] = tab;

        Currency cost = GetRefreshRandomizedCost(tab);
        if (cost.Value <= 0)
        {
            LoggingManager.LogError("StoreManagerV2: No cost data for refresh for the tab " + tab);
            return;
        }

        parameters["Cost"][cost.Type] = cost.Value;

        Action<Json.Value> onSuccess = (Json.Value json) =>
        {
            _refreshOfferInFlight = false;

            OnRefreshOffers(json);

            if (_event != null)
            {
                _event.QueueEvent(new ObjectEvent(StorePurchasedSuccessful, null));
            }
        };

        Action<Json.Value> onError = (Json.Value v) =>
        {
            _refreshOfferInFlight = false;

            // The retry runs a full RefreshOffers without a callback, not another paid tab
            // refresh.
            Helpers.ShowRetryErrorPopup("tf_cant_get_store_offers", () =>
            {
                RefreshOffers(null);
            });

            if (_event != null)
            {
                _event.QueueEvent(new ObjectEvent(FailPurchasedRefreshedOfferEvent, null));
            }
        };

        _refreshOfferInFlight = true;
        _profile.SendProfileTransaction(kServerController, kRefreshOffers, parameters, onSuccess, onError, false);
    }
    #endregion

    #region LoadRefreshesFile

    /// <summary>
    /// Loads the refresh-cost file as a text asset and passes its text to onDone once loading
    /// finishes.
    /// </summary>
    void ReadRefreshesFileFromDisk(Action<string> onDone)
    {
        _app.GetDataManager().LoadAssetAsync<TextAsset>(Files.storeRefreshCostFile,
            (AssetHandle<TextAsset> handle, System.Object p) =>
        {
            onDone(handle.asset.text);
        }, null, false, false);

    }

    /// <summary>
    /// Returns true right away, before the file has loaded. The parsed data, _isLoaded and
    /// onComplete all come later, in the callback. The file is a JSON object that maps each tab to
    /// an array of entries with CurrencyId and CurrencyValue. The currency id is resolved through
    /// the prototype database to get its type name.
    /// </summary>
    public bool ReloadRefreshesData(System.Action onComplete)
    {
        this.ReadRefreshesFileFromDisk((string catalogFileContents) =>
            {
                _storeRefreshCostByTab.Clear();
                Json.Value offers = Json.Parser.Parse(catalogFileContents);
                offers.ForeachObject((string i, Json.Value v) =>
                    {
                        _storeRefreshCostByTab.Add(i, new List<Currency>());
                        v.ForeachArray((int j, Json.Value currencyJson) =>
                            {
                                CurrencyPrototype p = _app.GetProtoDB().GetPrototype<CurrencyPrototype>(currencyJson["CurrencyId"].AsString);
                                Currency cost = new Currency(p.TypeName, (int)currencyJson["CurrencyValue"].AsInt);
                                _storeRefreshCostByTab[i].Add(cost);
                            });
                    });

                this._isLoaded = true;

                if (onComplete != null)
                {
                    onComplete();
                }
            });
            
        return true;
    }
    #endregion

    /// <summary>
    /// Returns the randomized offers of a tab in the tab's sorted order. For the Special tab, it
    /// draws from the specials tab list.
    /// </summary>
    public List<StoreOffer> GetActivateRandomizedOffer(StoreProductType tab)
    {
        List<StoreOffer> offers = GetProductsByType(tab);

        List<StoreOffer> randomizedOffers = new List<StoreOffer>();

        for (int i=0; i<offers.Count; i++)
        {
            if (offers[i].randomized)
            {
                randomizedOffers.Add(offers[i]);
            }
        }
        return randomizedOffers;
    }
}
