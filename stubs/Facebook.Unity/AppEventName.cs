// Stands in for the Facebook SDK's AppEventName (Facebook.Unity); plain stand-in: the event names the game logs.
namespace Facebook.Unity
{
    public static class AppEventName
    {
        public const string AchievedLevel = "fb_mobile_level_achieved";
        public const string ActivatedApp = "fb_mobile_activate_app";
        public const string AddedPaymentInfo = "fb_mobile_add_payment_info";
        public const string CompletedRegistration = "fb_mobile_complete_registration";
        public const string InitiatedCheckout = "fb_mobile_initiated_checkout";
    }
}
