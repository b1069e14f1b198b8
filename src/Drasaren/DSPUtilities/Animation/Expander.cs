/*
 * Adds height to the fade: as pt rises, the LayoutElement's preferred height follows a Hermite
 * curve from 0 to the CanvasGroup rect's height, so the surrounding layout opens while the content
 * fades in.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drasaren.DSPUtilities.Animation
{
    [RequireComponent(typeof(LayoutElement))]
    public class Expander : Fader
    {
        public LayoutElement LayoutElement;

        private RectTransform canvasRectTransform;

        protected override void Awake()
        {
            base.Awake();

            // Cast with as, so canvasRectTransform is null if the CanvasGroup's object has no
            // RectTransform.
            canvasRectTransform = canvasGroup.transform as RectTransform;
        }

        protected override void Animate(float pt)
        {
            base.Animate(pt);
            
            LayoutElement.preferredHeight = Interpolation.Hermite(0, 0, canvasRectTransform.rect.height, 0, pt);
        }
    }
}
