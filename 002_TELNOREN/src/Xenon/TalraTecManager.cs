/*
 * Adapts an analytics SDK to the game's analytics and revenue tracker interfaces. The JSON
 * overload of TrackCustomEvent copies the blob's top-level scalar fields into a dictionary. It
 * writes the blob's identity fields onto the shared AvroWrapper instance and queues the dictionary
 * as one event. Setup stores an ID that GetAnalyticsID passes to a Java helper on Android. The
 * remaining interface members have empty bodies or only assert.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using selvavia;

namespace Xenon
{
    /// <summary>
    /// Holds a schema definition and fingerprint as strings, plus event data as loosely typed
    /// values.
    /// </summary>
    public class WBASchema
    {
        public string SchemaDefinition = string.Empty;
        public string SchemaFingerprint = string.Empty;
        public Dictionary<string, object> EventData;

        public WBASchema()
        {
        }
    }

    public class TalraTecTracker : IAnalyticsTracker, IRevenueTracker
    {
        private string _sid = string.Empty;

        public TalraTecTracker()
        {
        }

        public void Setup(string sid)
        {
            _sid = sid;
        }

        public void SetExperimentManager(global::ExperimentManager experimentManager) { }
        public void UpdateUserProperties(Dictionary<string, string> properties) { }

        public void OnApplicationResume(bool testMode) { }
        public void OnApplicationPause() { }

        public void TrackCustomEvent(Json.Value dataBlob)
        {
            string eventName = string.Empty;

            // An empty blob is logged and nothing is queued.
            if (dataBlob.Size <= 0)
            {
                LoggingManager.Log("TalraTec blob not setup properly for this event.");
                return;
            }

            // If reading event_name throws, the message is logged and the event is dropped.
            try
            {
                eventName = dataBlob["event_name"].AsString;
            }
            catch (Exception e)
            {
                LoggingManager.Log(e.Message);
                return;
            }

            //Turn const blob into Dictionary<string, object> for the wba
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            // If the loop throws partway, for example when Add meets a key already present, the
            // message is logged. The partly filled dictionary is still queued below.
            try
            {
                dataBlob.ForeachObject(delegate(String key, Json.Value v)
                {
                    // The first matching check decides the boxed type: string, then float,
                    // boolean, int, long. Objects, arrays and nulls are logged and left out.
                    if (v.IsString)
                    {
                        eventData.Add(key, v.AsString);
                    }
                    else if (v.IsFloat)
                    {
                        eventData.Add(key, v.AsFloat);
                    }
                    else if (v.IsBoolean)
                    {
                        eventData.Add(key, v.AsBoolean);
                    }
                    else if (v.IsInt)
                    {
                        eventData.Add(key, v.AsInt);
                    }
                    else if (v.IsLong)
                    {
                        eventData.Add(key, v.AsLong);
                    }
                    else
                    {
                        LoggingManager.Log("missing field type for: " + key);
                    }
                });
            }
            catch (Exception e)
            {
                LoggingManager.Log(e.Message);
            }

            // These identity values are overwritten on the shared instance before every queued
            // event. The event therefore goes out with the values from its own blob.
            AvroWrapper.instance.ProfileID = dataBlob["profile_id"].AsString;
            AvroWrapper.instance.DeviceID = dataBlob["device_id"].AsString;
            AvroWrapper.instance.UUID = dataBlob["uuid"].AsString;
            AvroWrapper.instance.PlatformID = dataBlob["platform_id"].AsString;
            AvroWrapper.instance.IsJacked = dataBlob["is_jacked"].AsBoolean;
            AvroWrapper.instance.BuildVersion = dataBlob["build_version"].AsString;
            AvroWrapper.instance.SocialID = dataBlob["social_id"].AsString;
            AvroWrapper.instance.PlatformType = dataBlob["platform_type"].AsString;
            AvroWrapper.instance.InitializeBoilerplate = true;
            AvroWrapper.instance.QueueAnalyticsEvent(eventData);
        }

        public void TrackCustomEvent(string counter, int value = 0,
                                    string kingdom = null, string phylum = null, string classs = null,
                                    string genus = null, string family = null, string data = null, 
                                    byte level = 0)
        {
            // This string-based overload only asserts with a false condition and records nothing.
            DebugUtils.Assert(false, "Attempting to use deprecated method TrackCustomEvent()");
        }

        public void TrackRevenue(string productIdentifier, int quantityPurchased, string currency, double price,
                                string base64Receipt, string appleTransactionId = "",
                                Dictionary<string, string> optionalParams = null)
        {
            // Revenue is not forwarded anywhere, and a call only triggers the false assertion.
            DebugUtils.Assert(false, "Attempting to use unimplemented method TrackRevenue()");
        }

        public string GetAnalyticsID()
        {
            // Every platform other than Android gets an empty string.
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass wbapp = new AndroidJavaClass("com.mivalin.xenon.talratec.TalraTecTracker");

                // The application context comes from the current Unity activity. The ID from
                // Setup, empty if Setup never ran, is passed with it to the static Java GetUserID.
                AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = up.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject appContext = activity.Call<AndroidJavaObject>("getApplicationContext");
                {
                    return wbapp.CallStatic<string>("GetUserID", appContext, _sid);
                }
            }

            return string.Empty;
        }
    }
}
