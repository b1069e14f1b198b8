// Stand-in for UnityEngine.EventSystems.RaycastResult: one hit of a UI raycast.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;

        /// <summary>
        /// Unity also requires gameObject to be non-null.
        /// </summary>
        public bool isValid { get { return module != null; } }

        public void Clear() { this = default(RaycastResult); }
    }
}
