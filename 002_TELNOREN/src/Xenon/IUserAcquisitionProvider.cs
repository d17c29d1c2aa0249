/*
 * User acquisition provider contract. It forwards app pause state, app launch, tutorial start and
 * completion, registration method, purchases, invalid purchases and arbitrary events, and has a
 * Teardown. Purchases default to currency "USD".
 */
using System.Collections.Generic;

namespace Xenon
{
    public interface IUserAcquisitionProvider
    {
        void OnApplicationPause(bool pause);
        void TrackAppEvent(string eventName, float valueToSum = 0, Dictionary<string, object> parameters = null);
        void TrackAppLaunch();
        void TrackTutorialComplete();
        void TrackTutorialStart();
        void TrackPurchase(double logPurchase, string currency = "USD", Dictionary<string, object> parameters = null);
        void TrackRegistrationMethod(string registrationMethod);
        void TrackInvalidPurchase(string identifier);
        void Teardown();
    }
}
