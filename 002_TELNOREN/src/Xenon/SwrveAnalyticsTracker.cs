/*
 * Sends game analytics and purchase data to the Swrve SDK through the IAnalyticsTracker and
 * IRevenueTracker interfaces. Setup, the experiment hook and the pause and resume handlers do
 * nothing, and the JSON overload of TrackCustomEvent only asserts. The string overload maps
 * currency-related counter names to Swrve purchase or currency-given calls, then sends the counter
 * as a named event carrying its category chain, value, level and data. TrackRevenue parses the
 * store receipt and reports it as a Google Play purchase. Each SDK call sits inside a try block,
 * so exceptions are logged rather than passed to the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Json;
using Xenon;

namespace Xenon
{
    public class SwrveAnalyticsTracker : IAnalyticsTracker, IRevenueTracker
    {
        /// <summary>
        /// Currency names passed to the SDK; the switch in TrackCustomEvent picks among them by
        /// counter name.
        /// </summary>
        public readonly string hard_currency = "hard_currency";
        public readonly string soft_currency = "soft_currency";
        public readonly string third_currency = "third_currency";
        public readonly string ascension_currency = "ascension_currency";
        public readonly string speedforce_currency = "speedforce_currency";

        public SwrveAnalyticsTracker()
        {

        }

        #region IAnalyticsTracker settings

        public void Setup(string sid)
        {
           
        }

        public void SetExperimentManager(ExperimentManager experimentManager)
        {
           
        }
        #endregion

        #region Event Triggers

        public void OnApplicationResume(bool testMode)
        {
            
        }

        public void OnApplicationPause()
        {
           
        }

        public void UpdateUserProperties(Dictionary<string, string> properties)
        {
            try
            {
                // Calls are skipped silently until the SDK reports itself initialised.
                if (SwrveComponent.Instance.SDK.Initialised)
                {
                    SwrveComponent.Instance.SDK.UserUpdate(properties);
                }
            }
            catch (Exception e)
            {
                LoggingManager.Log("SwrveAnalyticsTracker::UpdateUserProperties Swrve Exception Thrown - " + e.ToString());
            }
        }

        /// <summary>
        /// SDKs should provide two implementations of this function, using one if there's a long string, the other otherwise.
        /// </summary>
        public void TrackCustomEvent(Json.Value dataBlob)
        {
            DebugUtils.Assert(false, "Attempting to use uninitialized method TrackCustomEvent()");
        }

        public void TrackCustomEvent(string counter, int value = 0, string kingdom = null, string phylum = null, string classs = null, string genus = null, string family = null, string data = null, byte level = 0)
        {

            try
            {
                if (SwrveComponent.Instance.SDK.Initialised)
                {
                    // Spent counters, along with the ascension and speedforce acquired counters,
                    // become purchases with classs as the item, value as the amount and a quantity
                    // of 1. The hard, soft and third acquired counters become currency given. Any
                    // other counter only gets the named event below.
                    switch (counter)
                    {
                        case "hard_currency_spent":
                            SwrveComponent.Instance.SDK.Purchase(classs, hard_currency, value, 1);
                            break;
                        case "soft_currency_spent":
                            SwrveComponent.Instance.SDK.Purchase(classs, soft_currency, value, 1);
                            break;
                        case "third_currency_spent":
                            SwrveComponent.Instance.SDK.Purchase(classs, third_currency, value, 1);
                            break;
                        case "hard_currency_acquired":
                            SwrveComponent.Instance.SDK.CurrencyGiven(hard_currency, value);
                            break;
                        case "soft_currency_acquired":
                            SwrveComponent.Instance.SDK.CurrencyGiven(soft_currency, value);
                            break;
                        case "third_currency_acquired":
                            SwrveComponent.Instance.SDK.CurrencyGiven(third_currency, value);
                            break;
                        case "ascension_currency_acquired":
                            SwrveComponent.Instance.SDK.Purchase(classs, ascension_currency, value, 1);
                            break;
                        case "speedforce_currency_acquired":
                            SwrveComponent.Instance.SDK.Purchase(classs, speedforce_currency, value, 1);
                            break;
                        default:
                            break;
                    };

                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    // Adds all categories if isn't empty
                    if (!string.IsNullOrEmpty(kingdom))
                    {
                        properties.Add("st1", kingdom);
                        if (!string.IsNullOrEmpty(phylum))
                        {
                            properties.Add("st2", phylum);
                            if (!string.IsNullOrEmpty(classs))
                            {
                                properties.Add("st3", classs);
                                if (!string.IsNullOrEmpty(genus))
                                {
                                    properties.Add("st4", genus);
                                    if (!string.IsNullOrEmpty(family))
                                    {
                                        properties.Add("st5", family);
                                    }
                                }
                            }
                        }
                    }

                    //if some counter like Kills doesnt use a value then it'll get 0
                    properties.Add("v", value.ToString());
                    // The level byte is sent as its decimal string, so the default level gives
                    // "0".
                    properties.Add("l", level.ToString());
                    properties.Add("data", data);
                    // The event name is the counter itself, so currency counters produce both the
                    // call from the switch and this event.
                    SwrveComponent.Instance.SDK.NamedEvent(counter, properties);
                }
            }
            catch (Exception e)
            {
                LoggingManager.Log("SwrveAnalyticsTracker::TrackCustomEvent Swrve Exception Thrown - " + e.ToString());
            }

        }

        #endregion

        #region Revenue Trackers
        public void TrackRevenue(string productIdentifier, int quantityPurchased, string currency, double price, string receipt = "", string appleTransactionId = "", Dictionary<string, string> optionalParams = null)
        {
            try
            {
                // Track IAP
                LoggingManager.Log("Tracking revenue for product: " + productIdentifier);

                // Track Google Play purchases.
                Json.Value receiptJson = Json.Parser.Parse(receipt);

                string purchaseData = Json.Writer.Write(receiptJson["signedData"], true, "    ", 1024);
                string dataSignature = Json.Writer.Write(receiptJson["signature"], true, "    ", 1024);

                LoggingManager.Log("TrackRevenue : sending Google Play receipt for " + productIdentifier);

                SwrveComponent.Instance.SDK.IapGooglePlay(productIdentifier, price, currency, purchaseData, dataSignature);
            }
            catch (Exception e)
            {
                LoggingManager.Log("SwrveAnalyticsTracker::TrackRevenue Swrve Exception Thrown - " + e.ToString());
            }
        }
        #endregion
    }
}
