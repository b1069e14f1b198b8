// Stands in for BestHTTP's HTTPUpdateDelegator (working replacement of the BestHTTP HTTP client):
// a hidden MonoBehaviour on its own GameObject that runs, in its Update, what the request threads
// queued in HTTPManager, so the game's callbacks come on the engine's main thread.
using UnityEngine;

namespace BestHTTP
{
    public sealed class HTTPUpdateDelegator : MonoBehaviour
    {
        static HTTPUpdateDelegator instance;
        // The thread that first sends a request (the engine's main thread) is the one that may make it.
        static readonly int mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

        /// <summary>Makes the delegator if it is missing; called by Send/Open on the main thread.</summary>
        internal static void EnsureCreated()
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == mainThreadId)
                CreateIfNeeded();
        }

        static void CreateIfNeeded()
        {
            if (instance != null)
                return;
            var go = new GameObject("HTTP Update Delegator");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<HTTPUpdateDelegator>();
        }

        void Update()
        {
            HTTPManager.OnUpdate();
        }

        void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }
    }
}
