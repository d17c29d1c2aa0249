/*
 * String constants for user acquisition tracking, in two groups. The first group holds lowercase
 * event names for app launch, tutorial start and completion, registration method, purchase and
 * invalid purchase. The second group holds uppercase token keys for the same six events, plus a
 * PvP success entry that has no counterpart in the first group.
 */
namespace Xenon
{
    public static class UAConstants
    {
        public const string EventAppLaunch = "event_app_launch";
        public const string EventTutorialStart = "event_tutorial_start";
        public const string EventTutorialComplete = "event_tutorial_complete";
        public const string EventRegistrationMethod = "event_registration_method";
        public const string EventPurchase = "event_purchase";
        public const string EventInvalidPurchase = "event_invalid_purchase";

        public const string AdjustAppLaunch = "ADJUST_APP_LAUNCH_TOKEN";
        public const string AdjustInvalidPurchase = "ADJUST_INVALID_PURCHASE_TOKEN";
        public const string AdjustPurchase = "ADJUST_PURCHASE_TOKEN";
        public const string AdjustRegistration = "ADJUST_REGISTRATION_TOKEN";
        public const string AdjustTutorialStart = "ADJUST_TUTORIAL_START_TOKEN";
        public const string AdjustTutorialComplete = "ADJUST_TUTORIAL_COMPLETE_TOKEN";
        public const string AdjustPvpSuccess = "ADJUST_PVP_SUCCESS_TOKEN";
    }
}
