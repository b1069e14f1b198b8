// Stand-in for UnityEngine.UI.Mask: marks its children as clipped to its graphic (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;

        public bool showMaskGraphic { get { return m_ShowMaskGraphic; } set { m_ShowMaskGraphic = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Graphic graphic { get { return ComponentAsIs<Graphic>(); } }

        public virtual bool MaskEnabled() { return IsActive() && graphic != null; }
    }
}
