/*
 * Fans analytics and revenue calls out to two separate groups of trackers. OnApplicationResume
 * rebuilds both groups, each with one newly created tracker, and then resumes them; the lists
 * start empty, so calls reach no tracker before the first resume. Pause and user-property updates
 * go to both analytics groups. TrackEventCounter and TrackRevenue reach only the first group,
 * while TrackEventCounter2, Setup and GetAnalyticsID reach only the second. The user ID and debug
 * flag are static, so all instances share them.
 */
using System.Collections.Generic;
using Json;
namespace Xenon
{
    public class AnalyticsManager
    {
        /// <summary>
        /// This is the first group, cleared and refilled on every resume; the lists ending in 2
        /// form the second group.
        /// </summary>
        List<Xenon.IAnalyticsTracker> _analyticsTrackers = new System.Collections.Generic.List<IAnalyticsTracker>();
        List<Xenon.IAnalyticsTracker> _analyticsTrackers2 = new List<IAnalyticsTracker>(1);

        List<Xenon.IRevenueTracker> _revenueTrackers = new List<Xenon.IRevenueTracker>();
        List<Xenon.IRevenueTracker> _revenueTrackers2 = new List<IRevenueTracker>();

        /// <summary>
        /// Static, so UserId returns the ID from the most recent resume on any instance.
        /// </summary>
        private static string _userId;
        public static string UserId => _userId;

        public static bool DebugOutput { get; set; }

        public void AddAnalyticsProxy(IAnalyticsTracker tracker)
        {
            _analyticsTrackers.Add(tracker);
        }

        public void AddAnalyticsProxy2(IAnalyticsTracker tracker)
        {
            _analyticsTrackers2.Add(tracker);
        }

        public void AddRevenueProxy(IRevenueTracker tracker)
        {
            _revenueTrackers.Add(tracker);
        }

        public void AddRevenueProxy2(IRevenueTracker tracker)
        {
            _revenueTrackers2.Add(tracker);
        }

        public void OnApplicationResume(string userId, ExperimentManager experimentManager, bool testMode = true, bool debugOutput = false)
        {
            _userId = userId;
            DebugOutput = debugOutput;
            // Clearing before adding means repeated resumes replace trackers rather than pile them
            // up; the same new tracker object goes into both the analytics list and the revenue
            // list of its group.
            _analyticsTrackers.Clear();
            _revenueTrackers.Clear();
            SwrveAnalyticsTracker swrveTracker = new Xenon.SwrveAnalyticsTracker();
            AddAnalyticsProxy(swrveTracker);
            AddRevenueProxy(swrveTracker);

            _analyticsTrackers2.Clear();
            _revenueTrackers2.Clear();
            Xenon.TalraTecTracker wbTracker = new Xenon.TalraTecTracker();
            AddAnalyticsProxy2(wbTracker);
            AddRevenueProxy2(wbTracker);

            // Trackers are resumed only after both groups are filled; testMode defaults to true.
            foreach (IAnalyticsTracker tracker in _analyticsTrackers)
            {
                tracker.OnApplicationResume(testMode);
            }

            foreach (IAnalyticsTracker tracker in _analyticsTrackers2)
            {
                tracker.OnApplicationResume(testMode);
            }


        }

        public void OnApplicationPause()
        {
            foreach (IAnalyticsTracker tracker in _analyticsTrackers)
            {
                tracker.OnApplicationPause();
            }

            foreach (IAnalyticsTracker tracker in _analyticsTrackers2)
            {
                tracker.OnApplicationPause();
            }
        }

        public void UpdateUserProperties(Dictionary<string, string> properties)
        {
            foreach (IAnalyticsTracker tracker in _analyticsTrackers)
            {
                tracker.UpdateUserProperties(properties);
            }

            foreach (IAnalyticsTracker tracker in _analyticsTrackers2)
            {
                tracker.UpdateUserProperties(properties);
            }
        }

        /// <summary>
        /// Sends a raw JSON blob to the second group only.
        /// </summary>
        public void TrackEventCounter2(Json.Value dataBlob)
        {
            foreach (IAnalyticsTracker tracker in _analyticsTrackers2)
            {
                tracker.TrackCustomEvent(dataBlob);
            }
        }

        /// <summary>
        /// Sends a named counter event to the first group only; every descriptor defaults to empty
        /// and level defaults to 0.
        /// </summary>
        public void TrackEventCounter(string name, int value = 0, string kingdom = "", string phylum = "", string klass = "", string family = "", string genus = "", string data = "", byte level = 0)
        {
            foreach (IAnalyticsTracker tracker in _analyticsTrackers)
            {
                tracker.TrackCustomEvent(name, value, kingdom, phylum, klass, genus, family, data, level);
            }
        }

        public void TrackRevenue(string productIdentifier, string currency, double price, string receipt = "", string appleTransactionId = "", Dictionary<string, string> optionalParams = null)
        {
            foreach (IRevenueTracker tracker in _revenueTrackers)
            {
                // Each revenue tracker receives a fixed quantity of 1 along with the currency and
                // price.
                tracker.TrackRevenue(productIdentifier, 1, currency, price, receipt, appleTransactionId, optionalParams);
            }
        }

        public void Setup(string sid = null)
        {
           // Setup goes only to the second group, so it does nothing before the first resume fills
           // that group.
           foreach (IAnalyticsTracker tracker in _analyticsTrackers2)
            {
                tracker.Setup(sid);
            }
        }

        /// <summary>
        /// Returns the ID of the first TalraTecTracker in the second group. Before any resume
        /// the group is empty and this returns "".
        /// </summary>
        public string GetAnalyticsID()
        {
            foreach (IAnalyticsTracker tracker in _analyticsTrackers2)
            {
                TalraTecTracker wbAT2 = tracker as TalraTecTracker;
                if (wbAT2 != null)
                {
                    return wbAT2.GetAnalyticsID();
                }
            }

            UnityEngine.Debug.Log("Found no wbat tracker");
            return ""; 
        }

        void DebugLog(string str)
        {
        }

    }
}
