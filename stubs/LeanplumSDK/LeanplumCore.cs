// Stands in for the Leanplum SDK's LeanplumCore (LeanplumSDK); plain stand-in, not rebuilt: calls are
// accepted and recorded nowhere. Start answers at once as started; there are no variants; content
// refreshes complete at once. The values the service's dashboard hands out for this app are the
// setting PRIVAREN_REMOTE_VARIABLES: "Full name=value;Full name=value", each variable by the full name
// the game defines it with (groups and name joined by dots, e.g. "Retention.Daily Lesson.Daily Lesson=true;
// Engagement.New Home Screen=true"). Without the setting, or for a name it does not hold, a variable keeps
// its default.
using System;
using System.Collections.Generic;

namespace LeanplumSDK
{
    public static class LeanplumCore
    {
        static Dictionary<string, string> dashboard;

        internal static bool DashboardValue(string name, out string value)
        {
            if (dashboard == null)
            {
                dashboard = new Dictionary<string, string>();
                string setting = Environment.GetEnvironmentVariable("PRIVAREN_REMOTE_VARIABLES") ?? "";
                foreach (string entry in setting.Split(';'))
                {
                    int equals = entry.IndexOf('=');
                    if (equals > 0)
                        dashboard[entry.Substring(0, equals).Trim()] = entry.Substring(equals + 1).Trim();
                }
            }
            return dashboard.TryGetValue(name, out value);
        }

        public static void SetAppVersion(string version) { }
        public static void SetAppIdAndKey(string appId, string accessKey) { }
        public static void SetGcmSenderId(string senderId) { }
        public static void SetDeviceId(string deviceId) { }

        public static void Start(Action<bool> callback)
        {
            if (callback != null)
                callback(true);
        }

        public static List<object> Variants()
        {
            return new List<object>();
        }

        public static void Track(string eventName, IDictionary<string, object> parameters) { }
        public static void TrackPurchase(string eventName, double value, string currencyCode, IDictionary<string, object> parameters) { }
        public static void SetUserId(string userId, IDictionary<string, object> attributes) { }
        public static void AdvanceTo(string state) { }
        public static void SetUserAttributes(IDictionary<string, object> attributes) { }
        public static void ForceContentUpdate() { }
        public static void PollForUpdates() { }

        public static void RefreshContent(Action callback)
        {
            if (callback != null)
                callback();
        }
    }
}
