/*
 * Sends user-acquisition events through the Adjust SDK. The constructor starts the SDK at most
 * once per process, using a static flag, so every later instance shares that started SDK. Each
 * Track method builds an AdjustEvent from a fixed token (or, for TrackAppEvent, a token from the
 * caller). It then attaches revenue or callback parameters where given and hands the event to
 * Adjust.trackEvent. A resume from pause is counted as an app launch.
 */
using System.Collections.Generic;
using com.adjust.sdk;
namespace Xenon
{
    public class UAProviderAdjust : IUserAcquisitionProvider
    {
        /// <summary>
        /// Static, so it is shared by all instances: only the first constructor call's adjustID and
        /// test_mode take effect, and later calls are ignored.
        /// </summary>
        private static bool _started = false;

        public UAProviderAdjust(string adjustID, bool test_mode)
        {
            if (!_started)
            {
                _started = true;
                // test_mode chooses the sandbox environment; otherwise events go to production.
                AdjustConfig adjustConfig = new AdjustConfig(adjustID, test_mode ? AdjustEnvironment.Sandbox : AdjustEnvironment.Production);
                adjustConfig.setLogLevel(AdjustLogLevel.Info);
                Adjust.start(adjustConfig);
            }
        }

        public void OnApplicationPause(bool pauseStatus)
        {
            // Only a resume (pauseStatus false) reports a launch; going into pause sends nothing.
            if (!pauseStatus)
            {
                TrackAppLaunch();
            }
        }
        public void TrackAppEvent(string eventToken, float valueToSum = 0, Dictionary<string, object> parameters = null)
        {
            AdjustEvent adjustEvent = new AdjustEvent(eventToken);

            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> entry in parameters)
                {
                    // Each value is cast to string, so any non-string value throws
                    // InvalidCastException and the event is not sent.
                    adjustEvent.addCallbackParameter(entry.Key, (string)entry.Value);
                }
            }
            Adjust.trackEvent(adjustEvent);
        }
        public void TrackAppLaunch()
        {
            AdjustEvent adjustEvent = new AdjustEvent("jvirss");
            Adjust.trackEvent(adjustEvent);
        }

        public void TrackTutorialComplete()
        {
            AdjustEvent adjustEvent = new AdjustEvent("g37ziq");
            Adjust.trackEvent(adjustEvent);
        }

        public void TrackTutorialStart()
        {
            AdjustEvent adjustEvent = new AdjustEvent("wdkl65");
            Adjust.trackEvent(adjustEvent);
        }


        public void TrackPurchase(double amount, string currency = "USD", Dictionary<string, object> parameters = null)
        {
            AdjustEvent adjustEvent = new AdjustEvent("wcehxn");
            // Revenue is attached with the given currency, which defaults to "USD" when the caller
            // passes none.
            adjustEvent.setRevenue(amount, currency);

            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> entry in parameters)
                {
                    // Same rule as in TrackAppEvent: every parameter value must be a string or the
                    // cast throws.
                    adjustEvent.addCallbackParameter(entry.Key, (string)entry.Value);
                }
            }
            Adjust.trackEvent(adjustEvent);
        }


        public void TrackInvalidPurchase(string identifier)
        {
            AdjustEvent adjustEvent = new AdjustEvent("r3zy24");
            // The identifier travels as a callback parameter named "identifier".
            adjustEvent.addCallbackParameter("identifier", identifier);
            Adjust.trackEvent(adjustEvent);
        }

        public void TrackRegistrationMethod(string registrationMethod)
        {
            AdjustEvent adjustEvent = new AdjustEvent("q0nlgz");
            Adjust.trackEvent(adjustEvent);
        }

        public void Teardown()
        {
        }

        /// <summary>
        /// Static and acting on the SDK as a whole, so it affects every instance at once.
        /// </summary>
        public static void SetEnabled(bool enabled)
        {
            Adjust.setEnabled(enabled);
        }

        public static bool IsEnabled()
        {
            return Adjust.isEnabled();
        }
    }
}
