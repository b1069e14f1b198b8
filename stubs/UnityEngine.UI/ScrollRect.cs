// Stand-in for UnityEngine.UI.ScrollRect: scrolls its content RectTransform inside the viewport; normalized positions are computed from their rects, and drags move the content.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        public enum ScrollbarVisibility { Permanent = 0, AutoHide = 1, AutoHideAndExpandViewport = 2 }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        /// <summary>
        /// movementType, elasticity, inertia and decelerationRate are only stored and never applied
        /// in this stub. Unity uses them each frame to clamp, spring back or glide the content.
        /// </summary>
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollbarVisibility m_HorizontalScrollbarVisibility;
        [SerializeField] private ScrollbarVisibility m_VerticalScrollbarVisibility;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_Velocity;
        private bool m_Dragging;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
        public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { m_HorizontalScrollbar = value; } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }
        public ScrollbarVisibility horizontalScrollbarVisibility { get { return m_HorizontalScrollbarVisibility; } set { m_HorizontalScrollbarVisibility = value; } }
        public ScrollbarVisibility verticalScrollbarVisibility { get { return m_VerticalScrollbarVisibility; } set { m_VerticalScrollbarVisibility = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        // The room the content has to move along an axis (content size less viewport size).
        private float Room(int axis)
        {
            if (m_Content == null) return 0f;
            Vector2 c = m_Content.rect.size;
            Vector2 v = viewRect != null ? viewRect.rect.size : Vector2.zero;
            return axis == 0 ? c.x - v.x : c.y - v.y;
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition
        {
            get
            {
                float room = Room(0);
                if (m_Content == null || room <= 0f) return 0f;
                // This stub works only from anchoredPosition and the rect sizes. Unity measures
                // the content's bounds against the viewport's bounds, so the content's pivot,
                // anchors and scale count there but not here.
                return -m_Content.anchoredPosition.x / room;
            }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get
            {
                float room = Room(1);
                if (m_Content == null || room <= 0f) return 1f;
                return 1f - m_Content.anchoredPosition.y / room;
            }
            set { SetNormalizedPosition(value, 1); }
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            float room = Mathf.Max(0f, Room(axis));
            Vector2 pos = m_Content.anchoredPosition;
            if (axis == 0) pos.x = -value * room;
            else pos.y = (1f - value) * room;
            SetContentAnchoredPosition(pos);
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (m_Content == null) return;
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position != m_Content.anchoredPosition)
            {
                // This stub invokes onValueChanged immediately on each change. Unity raises it
                // from its per-frame update once the content has moved.
                m_Content.anchoredPosition = position;
                UpdateScrollbars();
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }

        private void UpdateScrollbars()
        {
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.SetValueWithoutNotify(horizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        public virtual void Rebuild(CanvasUpdate executing) { }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive()) return;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !IsActive() || m_Content == null || eventData == null) return;
            // The screen-space pointer delta is added straight to anchoredPosition. Unity first
            // converts the pointer into the viewport's local space.
            SetContentAnchoredPosition(m_Content.anchoredPosition + eventData.delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            m_Dragging = false;
        }

        public virtual void OnScroll(PointerEventData eventData)
        {
            if (!IsActive() || m_Content == null || eventData == null) return;
            Vector2 delta = eventData.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0f; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0f; }
            SetContentAnchoredPosition(m_Content.anchoredPosition + delta * m_ScrollSensitivity);
        }
    }
}
