// Stand-in for UnityEngine.Networking.UnityWebRequest (the Unity engine's web request): real HTTP GET; a coroutine
// that yields SendWebRequest() waits until it is done.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        HttpTransfer transfer;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            downloadHandler = new DownloadHandler(this);
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET"); }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Each call starts a new transfer and drops the earlier one; Unity throws when a
            // request is sent a second time.
            transfer = new HttpTransfer(url, method, null, null, timeout);
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation(this);
            op.doneCheck = () => transfer.IsDone;
            EngineLoop.Track(op);
            return op;
        }

        public bool isDone { get { return transfer != null && transfer.IsDone; } }

        public string error { get { return isDone ? transfer.Error : null; } }

        public long responseCode { get { return isDone ? transfer.StatusCode : 0; } }

        internal byte[] Body { get { return isDone ? transfer.Body : null; } }

        public void Dispose()
        {
            if (transfer != null && !transfer.IsDone) transfer.Abort();
        }
    }
}
