// Part of the Unity engine stand-in's WWW and UnityWebRequest: one HTTP request done for real with
// System.Net.HttpWebRequest on a thread of its own; the frame loop only polls whether it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Runs one request to the end on its own background thread and sets done last, in a finally,
    /// so a caller polling IsDone finds Body, StatusCode, ResponseHeaders and Error already filled.
    /// A file URI is read from disk with status 200. An error response keeps its status and body,
    /// with Error set to the code and description. An aborted request that got no response ends
    /// with Error "Request aborted".
    /// </summary>
    internal sealed class HttpTransfer
    {
        volatile bool done;
        volatile bool cancelled;
        HttpWebRequest request;

        public byte[] Body = new byte[0];
        public string Error;
        public long StatusCode;
        public readonly Dictionary<string, string> ResponseHeaders = new Dictionary<string, string>();

        public bool IsDone { get { return done; } }

        public HttpTransfer(string url, string method, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            // A thread of its own: the request blocks while it waits, which on pool threads holds back the others.
            new Thread(() => Run(url, method, body, headers, timeoutSeconds)) { IsBackground = true, Name = "HttpTransfer" }.Start();
        }

        void Run(string url, string method, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    Body = File.ReadAllBytes(uri.LocalPath);
                    StatusCode = 200;
                    return;
                }
                request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = method;
                if (timeoutSeconds > 0) request.Timeout = request.ReadWriteTimeout = timeoutSeconds * 1000;
                if (headers != null)
                    foreach (KeyValuePair<string, string> h in headers) SetHeader(request, h.Key, h.Value);
                if (body != null)
                {
                    if (string.IsNullOrEmpty(request.ContentType)) request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    Read(response);
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response != null)
                {
                    try
                    {
                        Error = (int)response.StatusCode + " " + response.StatusDescription;
                        Read(response);
                    }
                    catch (Exception) { }
                    finally { response.Close(); }
                    if (Error == null) Error = e.Message;
                }
                else Error = cancelled ? "Request aborted" : e.Message;
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
            finally
            {
                done = true;
            }
        }

        void Read(HttpWebResponse response)
        {
            StatusCode = (long)response.StatusCode;
            foreach (string key in response.Headers.AllKeys) ResponseHeaders[key.ToUpperInvariant()] = response.Headers[key];
            using (Stream s = response.GetResponseStream())
            using (MemoryStream m = new MemoryStream())
            {
                byte[] buffer = new byte[16384];
                int n;
                while ((n = s.Read(buffer, 0, buffer.Length)) > 0) m.Write(buffer, 0, n);
                Body = m.ToArray();
            }
        }

        static void SetHeader(HttpWebRequest r, string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "content-type": r.ContentType = value; break;
                case "user-agent": r.UserAgent = value; break;
                case "accept": r.Accept = value; break;
                case "content-length": break;
                default: r.Headers[name] = value; break;
            }
        }

        public void Abort()
        {
            cancelled = true;
            HttpWebRequest r = request;
            if (r != null) { try { r.Abort(); } catch (Exception) { } }
        }
    }
}
