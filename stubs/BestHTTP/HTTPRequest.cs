// Stands in for BestHTTP's HTTPRequest (working replacement of the BestHTTP HTTP client, written from
// its callers): real HTTP over System.Net.HttpWebRequest on a worker thread. Methods, headers, raw
// data or form fields (url-encoded, or multipart with binary data), credentials, cookies (CookieJar),
// timeouts, download progress and abort; the finished callback and progress run on the engine's main
// thread (HTTPManager / HTTPUpdateDelegator).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using BestHTTP.Authentication;
using BestHTTP.Caching;
using BestHTTP.Cookies;

namespace BestHTTP
{
    public class HTTPRequest
    {
        readonly Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<BinaryField> binaryFields = new List<BinaryField>();
        readonly object locker = new object();
        HttpWebRequest webRequest;
        Uri currentUri;
        int sendCount;
        // The first frame the answer may reach the game in: the one after the frame the request was sent in (a request
        // sent between frames, as the input that made it lands, belongs to the next one). Even a refused connection
        // takes a frame to be heard of, so what a page shows while it waits is on screen for a frame at least.
        int answerFrame;

        sealed class BinaryField
        {
            public string Name;
            public byte[] Content;
            public string FileName;
            public string MimeType;
        }

        public HTTPRequest(Uri uri)
            : this(uri, HTTPMethods.Get, true, null) { }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
            : this(uri, HTTPMethods.Get, true, callback) { }

        public HTTPRequest(Uri uri, bool isKeepAlive, OnRequestFinishedDelegate callback)
            : this(uri, HTTPMethods.Get, isKeepAlive, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType)
            : this(uri, methodType, true, null) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
            : this(uri, methodType, true, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, OnRequestFinishedDelegate callback)
            : this(uri, methodType, isKeepAlive, false, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, bool disableCache, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            IsKeepAlive = isKeepAlive;
            DisableCache = disableCache;
            Callback = callback;
            ConnectTimeout = HTTPManager.ConnectTimeout;
            Timeout = HTTPManager.RequestTimeout;
            State = HTTPRequestStates.Initial;
        }

        public Uri Uri { get; set; }
        /// <summary>Where the answer came from: the last address of a redirect chain, else Uri.</summary>
        public Uri CurrentUri { get { return currentUri ?? Uri; } }
        public HTTPMethods MethodType { get; set; }
        public bool IsKeepAlive { get; set; }
        public bool DisableCache { get; set; }
        /// <summary>The body is stored in the cache folder (HTTPResponse.CacheFileInfo) and not kept in Data.</summary>
        public bool CacheOnly { get; set; }
        /// <summary>Like CacheOnly when the body is stored in the cache folder.</summary>
        public bool UseStreaming { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public OnDownloadProgressDelegate OnProgress;
        /// <summary>
        /// This stub never invokes it, unlike BestHTTP, which reports upload progress through it.
        /// </summary>
        public OnDownloadProgressDelegate OnUploadProgress;
        public TimeSpan ConnectTimeout { get; set; }
        public TimeSpan Timeout { get; set; }
        public Credentials Credentials { get; set; }
        public byte[] RawData { get; set; }
        public object Tag { get; set; }
        public HTTPRequestStates State { get; internal set; }
        public HTTPResponse Response { get; internal set; }
        public Exception Exception { get; internal set; }
        public int Downloaded { get; private set; }
        public int DownloadLength { get; private set; }

        public void AddHeader(string name, string value)
        {
            List<string> values;
            if (!headers.TryGetValue(name, out values))
                headers[name] = values = new List<string>();
            values.Add(value);
        }

        public void SetHeader(string name, string value)
        {
            headers[name] = new List<string> { value };
        }

        public bool RemoveHeader(string name)
        {
            return headers.Remove(name);
        }

        public List<string> GetHeaderValues(string name)
        {
            List<string> values;
            return headers.TryGetValue(name, out values) ? values : null;
        }

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddBinaryData(string fieldName, byte[] content)
        {
            AddBinaryData(fieldName, content, null, null);
        }

        public void AddBinaryData(string fieldName, byte[] content, string fileName)
        {
            AddBinaryData(fieldName, content, fileName, null);
        }

        public void AddBinaryData(string fieldName, byte[] content, string fileName, string mimeType)
        {
            binaryFields.Add(new BinaryField { Name = fieldName, Content = content, FileName = fileName, MimeType = mimeType });
        }

        /// <summary>Starts the request on a thread of its own; may be called again once it has ended (a resend).</summary>
        public virtual HTTPRequest Send()
        {
            int attempt;
            lock (locker)
            {
                attempt = ++sendCount;
                answerFrame = UnityEngine.Time.frameCount + 2;
                State = HTTPRequestStates.Processing;
                Response = null;
                Exception = null;
                currentUri = null;
                Downloaded = 0;
                DownloadLength = 0;
            }
            HTTPManager.EnsureDispatcher();
            // A thread of its own, as BestHTTP's connections have: the request blocks while it waits for the answer, and
            // blocked pool threads would hold back every other request (and the loopback server) for seconds.
            new Thread(() => Run(attempt)) { IsBackground = true, Name = "HTTPRequest" }.Start();
            return this;
        }

        public void Abort()
        {
            HttpWebRequest toAbort;
            lock (locker)
            {
                if (State >= HTTPRequestStates.Finished || State == HTTPRequestStates.Initial)
                    return;
                State = HTTPRequestStates.Aborted;
                toAbort = webRequest;
                webRequest = null;
            }
            if (toAbort != null)
            {
                try { toAbort.Abort(); }
                catch (Exception) { }
            }
            Finish(sendCount);
        }

        /// <summary>Runs the finished callback (on the main thread). Subclasses may resend instead.</summary>
        protected virtual void CallCallback()
        {
            var callback = Callback;
            if (callback != null)
                callback(this, Response);
        }

        void Finish(int attempt)
        {
            HTTPManager.Enqueue(() =>
            {
                if (attempt != sendCount)
                    return;
                CallCallback();
            }, answerFrame);
        }

        bool Ended(int attempt)
        {
            return attempt != sendCount || State == HTTPRequestStates.Aborted;
        }

        void Run(int attempt)
        {
            HttpWebRequest request = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(HTTPManager.OnThisMachine(Uri));
                lock (locker)
                {
                    if (Ended(attempt))
                        return;
                    webRequest = request;
                }
                request.Method = MethodName(MethodType);
                request.KeepAlive = IsKeepAlive;
                request.AllowAutoRedirect = true;
                request.CookieContainer = CookieJar.Container;
                // Only Timeout reaches HttpWebRequest; this stub stores ConnectTimeout but never
                // uses it, unlike BestHTTP, which limits connecting with it.
                int total = ToMilliseconds(Timeout);
                request.Timeout = total;
                request.ReadWriteTimeout = total;
                ApplyCredentials(request);
                ApplyHeaders(request);

                byte[] body = BuildBody(request);
                if (body != null && body.Length > 0)
                {
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }

                HttpWebResponse webResponse;
                try
                {
                    webResponse = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e)
                {
                    webResponse = e.Response as HttpWebResponse;
                    if (webResponse == null)
                        throw;
                }

                using (webResponse)
                {
                    var response = ReadResponse(webResponse, attempt);
                    if (webResponse.Headers["Set-Cookie"] != null)
                        CookieJar.Persist(webResponse.ResponseUri);
                    lock (locker)
                    {
                        if (Ended(attempt))
                            return;
                        Response = response;
                        currentUri = webResponse.ResponseUri;
                        State = HTTPRequestStates.Finished;
                        webRequest = null;
                    }
                }
            }
            catch (Exception e)
            {
                lock (locker)
                {
                    if (Ended(attempt))
                        return;
                    Exception = e;
                    var web = e as WebException;
                    if (web != null && web.Status == WebExceptionStatus.Timeout)
                        State = HTTPRequestStates.TimedOut;
                    else
                        State = HTTPRequestStates.Error;
                    webRequest = null;
                }
            }
            Finish(attempt);
        }

        static int ToMilliseconds(TimeSpan span)
        {
            if (span <= TimeSpan.Zero || span.TotalMilliseconds >= int.MaxValue)
                return System.Threading.Timeout.Infinite;
            return (int)span.TotalMilliseconds;
        }

        static string MethodName(HTTPMethods method)
        {
            return method.ToString().ToUpperInvariant();
        }

        void ApplyCredentials(HttpWebRequest request)
        {
            if (Credentials == null)
                return;
            if (Credentials.Type == AuthenticationTypes.Basic)
            {
                string pair = Credentials.UserName + ":" + Credentials.Password;
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pair));
            }
            else
            {
                request.Credentials = new NetworkCredential(Credentials.UserName, Credentials.Password);
            }
        }

        void ApplyHeaders(HttpWebRequest request)
        {
            foreach (var pair in headers)
            {
                string value = string.Join(", ", pair.Value.ToArray());
                switch (pair.Key.ToLowerInvariant())
                {
                    case "content-type": request.ContentType = value; break;
                    case "accept": request.Accept = value; break;
                    case "user-agent": request.UserAgent = value; break;
                    case "referer": request.Referer = value; break;
                    case "connection": break;
                    case "content-length": break;
                    case "host": break;
                    default: request.Headers[pair.Key] = value; break;
                }
            }
        }

        byte[] BuildBody(HttpWebRequest request)
        {
            if (RawData != null)
                return RawData;
            if (binaryFields.Count > 0)
            {
                string boundary = "BestHTTP-" + Guid.NewGuid().ToString("N");
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                using (var ms = new MemoryStream())
                {
                    foreach (var f in fields)
                        WritePart(ms, boundary, "Content-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n", Encoding.UTF8.GetBytes(f.Value ?? ""));
                    foreach (var b in binaryFields)
                    {
                        string head = "Content-Disposition: form-data; name=\"" + b.Name + "\"" +
                                      (b.FileName != null ? "; filename=\"" + b.FileName + "\"" : "") + "\r\n" +
                                      "Content-Type: " + (b.MimeType ?? "application/octet-stream") + "\r\n\r\n";
                        WritePart(ms, boundary, head, b.Content ?? new byte[0]);
                    }
                    WriteAscii(ms, "--" + boundary + "--\r\n");
                    return ms.ToArray();
                }
            }
            if (fields.Count > 0)
            {
                if (request.ContentType == null)
                    request.ContentType = "application/x-www-form-urlencoded";
                var sb = new StringBuilder();
                foreach (var f in fields)
                {
                    if (sb.Length > 0)
                        sb.Append('&');
                    sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value ?? ""));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
            return null;
        }

        static void WritePart(Stream ms, string boundary, string head, byte[] content)
        {
            WriteAscii(ms, "--" + boundary + "\r\n" + head);
            ms.Write(content, 0, content.Length);
            WriteAscii(ms, "\r\n");
        }

        static void WriteAscii(Stream ms, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            ms.Write(bytes, 0, bytes.Length);
        }

        HTTPResponse ReadResponse(HttpWebResponse webResponse, int attempt)
        {
            var responseHeaders = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in webResponse.Headers.AllKeys)
                responseHeaders[key] = new List<string>(webResponse.Headers.GetValues(key) ?? new string[0]);

            int length = webResponse.ContentLength > 0 && webResponse.ContentLength < int.MaxValue ? (int)webResponse.ContentLength : 0;
            byte[] data;
            using (var stream = webResponse.GetResponseStream())
            using (var ms = new MemoryStream())
            {
                var buffer = new byte[16 * 1024];
                int read;
                while (stream != null && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (Ended(attempt))
                        return null;
                    ms.Write(buffer, 0, read);
                    ReportProgress(attempt, (int)ms.Length, length);
                }
                data = ms.ToArray();
            }

            HTTPCacheFileInfo cacheInfo = null;
            if ((CacheOnly || UseStreaming) && !DisableCache)
            {
                cacheInfo = HTTPCacheService.Store(Uri, data);
                if (CacheOnly)
                    data = null;
            }
            return new HTTPResponse(this, (int)webResponse.StatusCode, webResponse.StatusDescription,
                webResponse.ProtocolVersion, responseHeaders, data, cacheInfo);
        }

        void ReportProgress(int attempt, int downloaded, int length)
        {
            Downloaded = downloaded;
            DownloadLength = length;
            var progress = OnProgress;
            if (progress == null)
                return;
            HTTPManager.Enqueue(() =>
            {
                if (attempt == sendCount)
                    progress(this, downloaded, length);
            });
        }
    }
}
