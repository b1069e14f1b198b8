// Stands in for the Facebook SDK's login result (Facebook.Unity); plain stand-in: a login here is
// always cancelled, since there is no Facebook to log in to.
using System.Collections.Generic;

namespace Facebook.Unity
{
    internal sealed class LoginResult : ILoginResult
    {
        public string Error { get { return null; } }
        public IDictionary<string, object> ResultDictionary { get { return new Dictionary<string, object> { { "cancelled", true } }; } }
        public string RawResult { get { return "{\"cancelled\":true}"; } }
        public bool Cancelled { get { return true; } }
        public AccessToken AccessToken { get { return null; } }
    }
}
