// Stands in for BestHTTP's HTTPManager (working replacement of the BestHTTP HTTP client).
// Requests run on worker threads; what they have to tell the game (finished callbacks, progress,
// WebSocket events) is queued here and run on the engine's main thread by HTTPUpdateDelegator,
// a hidden MonoBehaviour, once a frame.
using System;
using System.Collections.Generic;

namespace BestHTTP
{
    public static class HTTPManager
    {
        static readonly object locker = new object();
        static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();

        /// <summary>Default connect timeout of new requests.</summary>
        public static TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);

        /// <summary>Default whole-request timeout of new requests.</summary>
        public static TimeSpan RequestTimeout = TimeSpan.FromSeconds(60);

        /// <summary>Makes sure the main-thread runner exists (called on the main thread by Send/Open).</summary>
        internal static void EnsureDispatcher()
        {
            HTTPUpdateDelegator.EnsureCreated();
        }

        /// <summary>Queues work for the main thread (the next frame).</summary>
        internal static void Enqueue(Action action)
        {
            Enqueue(action, 0);
        }

        /// <summary>Queues work for the main thread, to run in that frame (Time.frameCount) or a later one.</summary>
        internal static void Enqueue(Action action, int notBeforeFrame)
        {
            lock (locker)
                pending.Add(new KeyValuePair<int, Action>(notBeforeFrame, action));
        }

        /// <summary>Runs what the worker threads queued; called by HTTPUpdateDelegator each frame.</summary>
        public static void OnUpdate()
        {
            var work = new List<Action>();
            int frame = UnityEngine.Time.frameCount;
            lock (locker)
            {
                if (pending.Count == 0)
                    return;
                foreach (var item in pending)
                    if (item.Key <= frame)
                        work.Add(item.Value);
                pending.RemoveAll(item => item.Key <= frame);
            }
            foreach (var action in work)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError(e);
                }
            }
        }

        /// <summary>The address a request goes to, as this machine's name lookup gives it: a host that the
        /// PRIVAREN_HOSTS setting ("host=http://127.0.0.1:8080,…") points at this machine is reached there (the same
        /// path and query), as a hosts file would send it; any other address as it is.</summary>
        internal static Uri OnThisMachine(Uri uri)
        {
            foreach (string entry in (Environment.GetEnvironmentVariable("PRIVAREN_HOSTS") ?? "").Split(','))
            {
                int equals = entry.IndexOf('=');
                if (equals > 0 && entry.Substring(0, equals).Trim() == uri.Host)
                    return new Uri(entry.Substring(equals + 1).Trim().TrimEnd('/') + uri.PathAndQuery);
            }
            return uri;
        }

        /// <summary>Drops what is queued (for a fresh engine state).</summary>
        public static void Reset()
        {
            lock (locker)
                pending.Clear();
        }
    }
}
