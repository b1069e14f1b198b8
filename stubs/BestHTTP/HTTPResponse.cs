// Stands in for BestHTTP's HTTPResponse (working replacement of the BestHTTP HTTP client): the status,
// headers and body that HTTPRequest read from System.Net.HttpWebRequest.
using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP.Caching;

namespace BestHTTP
{
    public class HTTPResponse
    {
        readonly Dictionary<string, List<string>> headers;
        string dataAsText;
        UnityEngine.Texture2D texture;

        internal HTTPResponse(HTTPRequest request, int statusCode, string message, Version version,
            Dictionary<string, List<string>> headers, byte[] data, HTTPCacheFileInfo cacheFileInfo)
        {
            BaseRequest = request;
            StatusCode = statusCode;
            Message = message;
            VersionMajor = version != null ? version.Major : 1;
            VersionMinor = version != null ? version.Minor : 1;
            this.headers = headers ?? new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            Data = data;
            CacheFileInfo = cacheFileInfo;
        }

        public HTTPRequest BaseRequest { get; private set; }
        public int VersionMajor { get; private set; }
        public int VersionMinor { get; private set; }
        public int StatusCode { get; private set; }
        public string Message { get; private set; }
        public byte[] Data { get; private set; }
        public Dictionary<string, List<string>> Headers { get { return headers; } }
        /// <summary>Answers are never served from the cache here.</summary>
        public bool IsFromCache { get { return false; } }
        /// <summary>Set when the request had CacheOnly or UseStreaming: where the body was stored.</summary>
        public HTTPCacheFileInfo CacheFileInfo { get; private set; }

        /// <summary>2xx, or 304 Not Modified.</summary>
        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }

        public string DataAsText
        {
            get
            {
                if (Data == null)
                    return string.Empty;
                return dataAsText ?? (dataAsText = Encoding.UTF8.GetString(Data, 0, Data.Length));
            }
        }

        /// <summary>A texture from the body: a PNG is decoded by the engine stand-in; anything else gives a blank placeholder.</summary>
        public UnityEngine.Texture2D DataAsTexture2D
        {
            get
            {
                if (Data == null)
                    return null;
                if (texture == null)
                {
                    texture = new UnityEngine.Texture2D(0, 0);
                    texture.LoadImage(Data);
                }
                return texture;
            }
        }

        public List<string> GetHeaderValues(string name)
        {
            List<string> values;
            return headers.TryGetValue(name, out values) ? values : null;
        }

        public string GetFirstHeaderValue(string name)
        {
            var values = GetHeaderValues(name);
            return values != null && values.Count > 0 ? values[0] : null;
        }

        public bool HasHeader(string name)
        {
            return headers.ContainsKey(name);
        }
    }
}
