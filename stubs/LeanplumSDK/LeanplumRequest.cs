// Stands in for the Leanplum SDK's LeanplumRequest (LeanplumSDK); plain stand-in, not rebuilt: a request
// is accepted and never sent, so it never answers.
using System;
using System.Collections.Generic;

namespace LeanplumSDK
{
    public class LeanplumRequest
    {
        public event Action<object> Response;
        public event Action<Exception> Error;

        public static void SetAppId(string appId, string accessKey) { }

        public static LeanplumRequest Post(string apiMethod, IDictionary<string, string> parameters)
        {
            return new LeanplumRequest();
        }

        public void SendNow()
        {
        }
    }
}
