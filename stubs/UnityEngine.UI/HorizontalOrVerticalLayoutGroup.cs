// Stand-in for UnityEngine.UI.HorizontalOrVerticalLayoutGroup: keeps spacing and the child control/expand flags; its sizes are the sums of its active children's sizes along the axis.
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth;
        [SerializeField] protected bool m_ChildScaleHeight;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }
        public bool childControlWidth { get { return m_ChildControlWidth; } set { m_ChildControlWidth = value; } }
        public bool childControlHeight { get { return m_ChildControlHeight; } set { m_ChildControlHeight = value; } }
        public bool childScaleWidth { get { return m_ChildScaleWidth; } set { m_ChildScaleWidth = value; } }
        public bool childScaleHeight { get { return m_ChildScaleHeight; } set { m_ChildScaleHeight = value; } }
        public bool reverseArrangement { get { return m_ReverseArrangement; } set { m_ReverseArrangement = value; } }

        private static float ChildSize(RectTransform child, int axis)
        {
            // Reads only a LayoutElement and takes preferred, else min, else the current rect,
            // while Unity weighs every layout component by priority.
            var le = child.ComponentAsIs<LayoutElement>();
            if (le != null && le.enabled)
            {
                if (le.ignoreLayout) return -1f;
                float p = axis == 0 ? le.preferredWidth : le.preferredHeight;
                if (p >= 0f) return p;
                float m = axis == 0 ? le.minWidth : le.minHeight;
                if (m >= 0f) return m;
            }
            return axis == 0 ? child.rect.width : child.rect.height;
        }

        // Sums (along the group's axis) or takes the largest (across it) of the children's sizes, with padding and spacing.
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            bool along = (axis == 1) == isVertical;
            float total = 0f;
            int count = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy) continue;
                float size = ChildSize(child, axis);
                if (size < 0f) continue;
                if (along) total += size; else total = Mathf.Max(total, size);
                count++;
            }
            if (along && count > 1) total += m_Spacing * (count - 1);
            // Min and preferred get the same total and flexible gets 0, while Unity computes each
            // separately and also heeds the child control, scale and expand flags.
            SetLayoutInputForAxis(total + pad, total + pad, 0f, axis);
        }
    }
}
