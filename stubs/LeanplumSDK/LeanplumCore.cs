// Stands in for the Leanplum SDK's LeanplumCore (LeanplumSDK); plain stand-in, not rebuilt: calls are
// accepted and recorded nowhere. Start answers at once as started (with no server, every variable
// keeps its default); there are no variants; content refreshes complete at once.
using System;
using System.Collections.Generic;

namespace LeanplumSDK
{
    public static class LeanplumCore
    {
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
