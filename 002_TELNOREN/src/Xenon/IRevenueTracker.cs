/*
 * Tracks revenue for a purchase. appleTransactionId defaults to an empty string and optionalParams
 * defaults to null.
 */
using System.Collections.Generic;

namespace Xenon
{
    public interface IRevenueTracker {
        void TrackRevenue(string productIdentifier, int quantityPurchased, string currency, double price,
            string base64Receipt, string appleTransactionId = "", Dictionary<string, string> optionalParams = null);
    }
}
