// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation (the Unity engine's handle of a sent web request).
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; private set; }
    }
}
