// Stand-in for UnityEngine.UI.LayoutGroup: the base of the layout groups; keeps padding and child alignment (children are not arranged here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        private float m_MinWidth, m_MinHeight, m_PreferredWidth, m_PreferredHeight, m_FlexibleWidth, m_FlexibleHeight;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; SetDirty(); } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; SetDirty(); } }

        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual float minWidth { get { return m_MinWidth; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } }
        public virtual float flexibleWidth { get { return m_FlexibleWidth; } }
        public virtual float minHeight { get { return m_MinHeight; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } }
        public virtual float flexibleHeight { get { return m_FlexibleHeight; } }
        public virtual int layoutPriority { get { return 0; } }

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            if (axis == 0) { m_MinWidth = totalMin; m_PreferredWidth = totalPreferred; m_FlexibleWidth = totalFlexible; }
            else { m_MinHeight = totalMin; m_PreferredHeight = totalPreferred; m_FlexibleHeight = totalFlexible; }
        }

        /// <summary>
        /// Empty: no child list is gathered, unlike Unity's base, which collects the active,
        /// non-ignored RectTransform children here.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        /// <summary>
        /// Empty here, unlike Unity, which marks the layout for rebuild.
        /// </summary>
        protected void SetDirty() { }
    }
}
