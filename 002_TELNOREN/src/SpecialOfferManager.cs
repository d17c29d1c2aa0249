/*
 * Keeps the list of special offers read from JSON and answers whether store offers tied to them
 * can still be shown or bought. A store offer links to a special offer when its specialOfferId
 * equals that offer's id, and counts as purchased when its own id is in that offer's Purchases.
 * Availability compares expireTimestamp with ServerTime.Now plus the global grace period.
 * ShouldSeeAnySpecialOffer also checks a view cooldown, kept per special offer id by
 * MarkSpecialOffersAsViewed. Setup must run first because it creates the list, and Load also
 * queues local notifications for the coming expiry times.
 */
using System;
using System.Collections.Generic;

public class SpecialOfferManager
{
    private GlobalConfigManager _globalConfig;
    private List<SpecialOffer> _specialOffers;
    private DCULocalNotificationQueue _localNotifQueue;


    public void Setup(GlobalConfigManager globalConfig, DCULocalNotificationQueue localNotifQueue)
    {
        _globalConfig = globalConfig;
        _specialOffers = new List<SpecialOffer>();
        _localNotifQueue = localNotifQueue;
    }

    /// <summary>
    /// Replaces the whole list with one SpecialOffer per key of the JSON object, then schedules
    /// expiry notifications for the new set; Teardown nulls the list, so Load needs Setup again
    /// after it.
    /// </summary>
    public void Load(Json.Value jsonValue)
    {
        _specialOffers.Clear();
        jsonValue.ForeachObject((string id, Json.Value v) =>
        {
            SpecialOffer specialOffer = new SpecialOffer();
            specialOffer.Load(id, v);
            _specialOffers.Add(specialOffer);
        });

        TestForLocalNotif();
    }

    void TestForLocalNotif()
    {
        // Counts offers per seconds-until-expiry so that offers ending at the same moment yield a
        // single notification request; for example two offers both 3600 ahead give the entry 3600
        // → 2. Offers already past expiry give negative keys, which are passed on as well.
        Dictionary<long, int> countFreqencies = new Dictionary<long, int>();
        for (int i = 0; i < _specialOffers.Count; i++)
        {
            long timeFromExpire = _specialOffers[i].expireTimestamp - ServerTime.Now;
            if (!countFreqencies.ContainsKey(timeFromExpire))
            {
                countFreqencies[timeFromExpire] = 1;
            }
            else
            {
                countFreqencies[timeFromExpire]++;
            }
        }

        // One request per distinct delay; the count stored for it is not passed on.
        foreach (KeyValuePair<long, int> frequency in countFreqencies)
        {
            // We do not use the special offer due in local notif, but we could.
            _localNotifQueue.AddLocalNotifsForEventTrigger(DCULocalNotificationQueue.NotificationSpecialOfferExpire, frequency.Key);
        }
    }

    /// <summary>
    /// After this every query and Load dereference a null list until Setup runs again.
    /// </summary>
    public void Teardown()
    {
        _specialOffers = null;
    }


    public List<SpecialOffer> GetSpecialOffers()
    {
        return _specialOffers;
    }

    /// <summary>
    /// Linear search; the first special offer whose id matches wins, and defaultValue comes back
    /// when none does.
    /// </summary>
    public long GetSpecialOfferExpireTimestamp(StoreManager.StoreProductOffer offer, long defaultValue = 0)
    {
        for (int i = 0; i < _specialOffers.Count; i++)
        {
            if (_specialOffers[i].id == offer.specialOfferId)
            {
                return _specialOffers[i].expireTimestamp;
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Checks Purchases of every special offer, not only the one this store offer links to, so a
    /// purchase recorded under any of them counts.
    /// </summary>
    public bool SpecialOfferHasBeenPurchased(StoreManager.StoreProductOffer offer)
    {
        bool retVal = false;
        for (int i = 0; i < _specialOffers.Count; i++)
        {
            SpecialOffer specialOffer = _specialOffers[i];
            if (specialOffer.Purchases.Contains(offer.id))
            {
                retVal = true;
                break;
            }
        }
        return retVal;
    }

    public bool IsSpecialOfferAvailable(StoreManager.StoreProductOffer offer)
    {
        bool retVal = false;
        long now = ServerTime.Now;
        for (int i = 0; i < _specialOffers.Count; i++)
        {
            SpecialOffer specialOffer = _specialOffers[i];
            if (offer.specialOfferId == specialOffer.id &&
                !specialOffer.Purchases.Contains(offer.id))
            {
                // The grace period extends availability past expiry: with expireTimestamp 1000,
                // grace 60 and now 1030, timeLeft is 30 and the offer is available; at now 1061 it
                // is -1 and not. Exactly zero still counts as available.
                long timeLeft = specialOffer.expireTimestamp - now + _globalConfig.specialOfferExpireGracePeriod;
                if (timeLeft >= 0)
                {
                    retVal = true;
                    break;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Applies the IsSpecialOfferAvailable test to each store offer; the Contains check keeps a
    /// special offer once even when several store offers point at it, and results follow the order
    /// of allOffers.
    /// </summary>
    public List<SpecialOffer> GetActiveSpecialOffers(List<StoreManager.StoreProductOffer> allOffers)
    {
        List<SpecialOffer> retVal = new List<SpecialOffer>();
        long now = ServerTime.Now;
        for (int i = 0; i < allOffers.Count; i++)
        {
            for (int o = 0; o < _specialOffers.Count; o++)
            {
                StoreManager.StoreProductOffer offer = allOffers[i];
                SpecialOffer specialOffer = _specialOffers[o];

                if (offer.specialOfferId == specialOffer.id &&
                    !specialOffer.Purchases.Contains(offer.id))
                {
                    long timeLeft = specialOffer.expireTimestamp - now + _globalConfig.specialOfferExpireGracePeriod;
                    if (timeLeft >= 0 && !retVal.Contains(specialOffer))
                    {
                        retVal.Add(specialOffer);
                    }
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// Takes the warning of the first linked store offer in allOffers order, or string.Empty when
    /// no store offer links to this special offer.
    /// </summary>
    public string GetExpireWarningTextForSpecialOffer(SpecialOffer specialOffer, List<StoreManager.StoreProductOffer> allOffers)
    {
        string retVal = string.Empty;

        for (int i = 0; i < allOffers.Count; i++)
        {
            StoreManager.StoreProductOffer offer = allOffers[i];
            if (offer.specialOfferId == specialOffer.id)
            {
                retVal = offer.specialOfferExpireWarning;
                break;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Last view time per special offer id, written only by MarkSpecialOffersAsViewed and never
    /// cleared by Load or Teardown; an id with no entry reads as 0.
    /// </summary>
    Dictionary<string, long> _specialOfferLastViews = new Dictionary<string, long>();

    /// <summary>
    /// Without respectCooldown the result is just whether any special offer is active. With it, a
    /// single failing check for any offer makes the whole result false.
    /// </summary>
    public bool ShouldSeeAnySpecialOffer(List<StoreManager.StoreProductOffer> allOffers, bool respectCooldown = false)
    {
        List<SpecialOffer> activeOffers = GetActiveSpecialOffers(allOffers);
        long now = ServerTime.Now;
        int numOffers = activeOffers.Count;
        bool activeOfferAvailable = numOffers > 0;

        if (respectCooldown)
        {
            for (int i = 0; i < numOffers; i++)
            {
                SpecialOffer offer = activeOffers[i];
                List<StoreManager.StoreProductOffer> relatedOffers = allOffers.FindAll(x => x.specialOfferId == offer.id && !offer.Purchases.Contains(x.id));
                long lastView = 0;

                _specialOfferLastViews.TryGetValue(offer.id, out lastView);

                for (int r = 0, c = relatedOffers.Count; r < c; r++)
                {
                    StoreManager.StoreProductOffer relatedOffer = relatedOffers[r];
                    // Each unpurchased linked store offer applies its own cooldown: lastView 500
                    // with cooldown 100 fails at now 600 and passes from 601 on.
                    activeOfferAvailable &= ((lastView + relatedOffer.specialOfferViewCooldown) < now);
                    // Unlike GetActiveSpecialOffers this adds no grace period, so a special offer
                    // inside its grace window gives false here.
                    long timeLeft = offer.expireTimestamp - now;
                    activeOfferAvailable &= timeLeft >= 0;
                }
            }
        }

        return activeOfferAvailable;
    }

    /// <summary>
    /// Stamps the current server time for each currently active special offer, restarting the
    /// cooldowns read by ShouldSeeAnySpecialOffer.
    /// </summary>
    public void MarkSpecialOffersAsViewed(List<StoreManager.StoreProductOffer> allOffers)
    {
        List<SpecialOffer> activeOffers = GetActiveSpecialOffers(allOffers);
        long now = ServerTime.Now;
        for (int i = 0; i < activeOffers.Count; i++)
        {
            SpecialOffer offer = activeOffers[i];
            _specialOfferLastViews[offer.id] = now;
        }
    }
}
