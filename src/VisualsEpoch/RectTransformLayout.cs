using UnityEngine;

namespace VisualsEpoch
{
    /// <summary>
    /// Layout helpers of the moving staff (Staff): anchoring its fade-out areas and scrolling its
    /// content.
    /// </summary>
    public static class RectTransformLayout
    {
        /// <summary>
        /// Makes the rectangle a child of parent that spans the parent's whole width (anchors x from
        /// 0 to 1, no horizontal offsets), keeping its vertical anchors and offsets.
        /// </summary>
        public static void SetStretchHorizontallyKeepVertically(this RectTransform rectTransform, RectTransform parent, bool worldPositionStays)
        {
            rectTransform.SetParent(parent, worldPositionStays);
            Vector2 offsetMin = rectTransform.offsetMin;
            Vector2 offsetMax = rectTransform.offsetMax;
            rectTransform.anchorMin = new Vector2(0f, rectTransform.anchorMin.y);
            rectTransform.anchorMax = new Vector2(1f, rectTransform.anchorMax.y);
            rectTransform.offsetMin = new Vector2(0f, offsetMin.y);
            rectTransform.offsetMax = new Vector2(0f, offsetMax.y);
        }

        /// <summary>Anchors the rectangle at one height of its parent (0 bottom, 1 top).</summary>
        public static void SetAnchorY(this RectTransform rectTransform, float y)
        {
            rectTransform.anchorMin = new Vector2(rectTransform.anchorMin.x, y);
            rectTransform.anchorMax = new Vector2(rectTransform.anchorMax.x, y);
        }

        /// <summary>
        /// Moves the transform to x: its anchored position for a RectTransform, else its local
        /// position.
        /// </summary>
        public static void SetAnchoredX(this Transform transform, float x)
        {
            RectTransform rectTransform = transform as RectTransform;
            if (rectTransform != null)
            {
                rectTransform.anchoredPosition = new Vector2(x, rectTransform.anchoredPosition.y);
            }
            else
            {
                Vector3 position = transform.localPosition;
                position.x = x;
                transform.localPosition = position;
            }
        }
    }
}
