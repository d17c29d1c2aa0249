/*
 * Sends user-acquisition events through the Facebook Unity SDK. Initialisation is lazy: the
 * constructor only stores the app id and callback, and the first resume seen by OnApplicationPause
 * calls FB.Init. Later resumes report activation instead. Every Track method first checks
 * FB.IsInitialized. If the SDK is not ready, it logs a message and returns, so events raised
 * before init completes are dropped rather than queued.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Xenon
{
    public  class UAProviderFacebook : IUserAcquisitionProvider
    {
        private const string FBAppEventNameTutorialStart = "fb_mobile_tutorial_start";

        /// <summary>
        /// Kept until the first resume, when it is handed to FB.Init to run once initialisation
        /// finishes.
        /// </summary>
        private InitDelegate _onInitCompleted;
        private string _facebookAppId;

        public UAProviderFacebook(string facebookAppId, InitDelegate OnInitCompleted)
        {
            _onInitCompleted = OnInitCompleted;
            _facebookAppId = facebookAppId;
        }

        public void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                 // Before init has completed, a resume calls FB.Init again rather than
                 // ActivateApp.
                 if (!FB.IsInitialized)
                 {
                    FB.Init(_facebookAppId, true,true,true ,false, true, null, "en_US", null, _onInitCompleted);
                 }
                 else
                 {
                    // Once initialised, each resume is reported as an app activation.
                    FB.ActivateApp();
                 }
            }
        }
        public void TrackAppEvent(string eventName, float valueToSum = 0, Dictionary<string, object> dict = null)
        {
			if (!FB.IsInitialized)
			{
                global::LoggingManager.Log("FB SDK not initialized when calling TrackAppEvent");
				return;
			}

			FB.LogAppEvent(eventName,
						   valueToSum, 
						   dict);
        }

        public void TrackAppLaunch()
        {
			if (!FB.IsInitialized)
			{
                global::LoggingManager.Log("FB SDK not initialized when calling TrackAppLaunch");
				return;
			}

			FB.ActivateApp();
        }

        public void TrackTutorialComplete()
        {
			if (!FB.IsInitialized)
			{
                global::LoggingManager.Log("FB SDK not initialized when calling TrackTutorialComplete");
				return;
			}

			FB.LogAppEvent("fb_mobile_tutorial_completion");
        }

        public void TrackTutorialStart()
        {
            if (!FB.IsInitialized)
            {
                global::LoggingManager.Log("FB SDK not initialized when calling TrackTutorialStart");
                return;
            }

            FB.LogAppEvent(FBAppEventNameTutorialStart);
        }

        public void TrackPurchase(double logPurchase, string currency = "USD", Dictionary<string, object> parameters = null)
        {
			if (!FB.IsInitialized)
			{
                global::LoggingManager.Log("FB SDK not initialized when calling TrackPurchase");
				return;
			}

            // The amount is narrowed from double to float, so large or very precise values lose
            // precision.
            FB.LogPurchase((float)logPurchase, currency, parameters);
        }

        public void TrackInvalidPurchase(string identifier)
        {
			if (!FB.IsInitialized)
			{
                global::LoggingManager.Log("FB SDK not initialized when calling TrackInvalidPurchase");
				return;
			}

			FB.LogAppEvent("fb_mobile_invalid_purchase");
        }

        public void TrackRegistrationMethod(string registrationMethod)
        {
			if (!FB.IsInitialized)
			{
                global::LoggingManager.Log("FB SDK not initialized when calling TrackRegistrationMethod");
				return;
			}

			// The method name is sent as the "fb_registration_method" parameter of the standard
			// registration event.
			Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["fb_registration_method"] = registrationMethod;

			// A null valueToSum sends the event with no numeric value.
			FB.LogAppEvent("fb_mobile_complete_registration", 
						   null, 
                           dict);
        }

        public void Teardown()
        {
        }
    }
}
