// Stands in for BestHTTP.Caching.HTTPCacheFileInfo (working replacement of the BestHTTP HTTP client):
// a response body that HTTPRequest stored in the cache folder (requests with CacheOnly or UseStreaming).
using System;

namespace BestHTTP.Caching
{
    public sealed class HTTPCacheFileInfo
    {
        readonly string path;

        public Uri Uri { get; private set; }
        public int BodyLength { get; private set; }

        internal HTTPCacheFileInfo(Uri uri, string path, int bodyLength)
        {
            Uri = uri;
            this.path = path;
            BodyLength = bodyLength;
        }

        public string GetPath()
        {
            return path;
        }
    }
}
