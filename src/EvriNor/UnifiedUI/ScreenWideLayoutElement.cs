using UnityEngine;
using UnityEngine.UI;

namespace EvriNor.UnifiedUI
{
    /// <summary>
    /// A UI <see cref="LayoutElement"/>, that can be used as a wrapper
    /// for another element in the UI, making it grow to fill the screen.
    /// </summary>
    public class ScreenWideLayoutElement : LayoutElement
    {

        // cached Canvas for determining width
        private Canvas canvas;

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateWidth();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            UpdateWidth();
        }

        /// <summary>
        /// Update the preferred width value,
        /// according to the size of the screen.
        /// </summary>
        private void UpdateWidth()
        {
            // Dimension changes can arrive while the component is inactive, and those are ignored.
            if (!isActiveAndEnabled) { return; }

            if (canvas == null)
            {
                // cache reference
                canvas = GetComponentInParent<Canvas>();
            }

            if (canvas != null)
            {
                // Screen pixels are converted to canvas units. For example, 1920 px at scale
                // factor 2 gives a preferred width of 960.
                preferredWidth = Screen.width / canvas.scaleFactor;
                // Rebuilding the parent immediately makes the new width take effect this frame
                // instead of at the next layout pass.
                LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
            }
        }
    }
}
