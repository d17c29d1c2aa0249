/*
 * Analytics tracker contract: Setup with a sid, attach an ExperimentManager, follow app pause and
 * resume, and update user properties. Custom events are tracked either as a counter with optional
 * classification fields or as a Json blob.
 */
namespace Xenon
{
    public interface IAnalyticsTracker
    {
        void Setup(string sid);

        void SetExperimentManager(ExperimentManager experimentManager);

        void OnApplicationResume(bool testMode);

        void OnApplicationPause();

        void TrackCustomEvent(string counter, int value = 0, string kingdom = null,
            string phylum = null, string classs = null, string genus = null, string family = null,
            string data = null, byte level = 0);

        void TrackCustomEvent(Json.Value dataBlob);

        void UpdateUserProperties(System.Collections.Generic.Dictionary<string, string> properties);
    }
}
