// Stands in for BestHTTP's HTTPUpdateDelegator (working replacement of the BestHTTP HTTP client):
// a hidden MonoBehaviour on its own GameObject that runs, in its Update, what the request threads
// queued in HTTPManager, so the game's callbacks come on the engine's main thread.
using UnityEngine;

namespace BestHTTP
{
    public sealed class HTTPUpdateDelegator : MonoBehaviour
    {
        static HTTPUpdateDelegator instance;

        /// <summary>Makes the delegator if it is missing (or was destroyed, e.g. by an engine reset);
        /// called by HTTPRequest.Send and WebSocket.Open, which the game calls on its main thread.</summary>
        internal static void EnsureCreated()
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

        // Destroyed with the engine's objects (a reset or quit): what was queued for the old frames is dropped.
        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
                HTTPManager.Reset();
            }
        }
    }
}
