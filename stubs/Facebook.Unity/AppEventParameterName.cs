// Stands in for the Facebook SDK's AppEventParameterName (Facebook.Unity); plain stand-in: the parameter names the game logs.
namespace Facebook.Unity
{
    public static class AppEventParameterName
    {
        public const string RegistrationMethod = "fb_registration_method";
    }
}
