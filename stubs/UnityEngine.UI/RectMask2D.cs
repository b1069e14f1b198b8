// Stand-in for UnityEngine.UI.RectMask2D: marks its children as clipped to its rectangle (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Rect canvasRect { get { return rectTransform != null ? rectTransform.rect : new Rect(); } }
    }
}
