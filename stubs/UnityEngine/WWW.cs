// Stand-in for UnityEngine.WWW (the Unity engine's simple web download): real HTTP (GET, or POST with data); a
// coroutine that yields it waits until it is done.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly HttpTransfer transfer;
        readonly string address;
        Texture2D downloadedTexture;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            address = url;
            transfer = new HttpTransfer(url, postData == null ? "GET" : "POST", postData, headers, 0);
        }

        public string url { get { return address; } }

        public bool isDone { get { return transfer.IsDone; } }

        /// <summary>
        /// Jumps from 0 to 1, unlike Unity's WWW, which reports fractional download progress.
        /// </summary>
        public float progress { get { return transfer.IsDone ? 1f : 0f; } }

        public override bool keepWaiting { get { return !transfer.IsDone; } }

        public string error { get { return transfer.IsDone ? transfer.Error : null; } }

        public byte[] bytes { get { return transfer.IsDone ? transfer.Body : new byte[0]; } }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public Texture2D texture
        {
            get
            {
                // Made once and reused, unlike Unity's WWW, which makes a new Texture2D on every
                // read.
                if (downloadedTexture == null)
                {
                    downloadedTexture = new Texture2D(2, 2);
                    if (transfer.IsDone && transfer.Body.Length > 0) downloadedTexture.LoadImage(transfer.Body);
                }
                return downloadedTexture;
            }
        }

        public void Dispose()
        {
            if (!transfer.IsDone) transfer.Abort();
        }
    }
}
