// Stands in for the Facebook SDK's Graph API result (Facebook.Unity); plain stand-in: every Graph call
// here fails, since there is no Facebook to ask.
using System.Collections.Generic;

namespace Facebook.Unity
{
    internal sealed class GraphResult : IGraphResult
    {
        const string Message = "Facebook is not available";

        public string Error { get { return Message; } }
        public IDictionary<string, object> ResultDictionary { get { return new Dictionary<string, object>(); } }
        public string RawResult { get { return "{\"error\":\"" + Message + "\"}"; } }
        public bool Cancelled { get { return false; } }
        public override string ToString() { return RawResult; }
    }
}
