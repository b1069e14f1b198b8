/*
 * Slides its RectTransform sideways. Awake records the anchored position as the shown spot and a
 * point 100 units to the right as the hidden one. Animate then moves between the two with zero
 * tangents at both ends as pt runs from 0 to 1.
 */
using UnityEngine;

namespace Drasaren.DSPUtilities.Animation
{
    public class SearchButtonAnimator : AnimatorBase
    {
        private RectTransform rectTransform;
        private Vector2 inPosition;
        private Vector2 outPosition;

        protected override void Awake()
        {
            rectTransform = transform as RectTransform;

            inPosition = rectTransform.anchoredPosition;
            outPosition = new Vector2(inPosition.x+100, inPosition.y);

            base.Awake();
        }

        protected override void Animate(float pt)
        {
            rectTransform.anchoredPosition = Interpolation.Hermite(
                outPosition, Vector2.zero,
                inPosition, Vector2.zero,
                pt
            );
        }
    }
}
