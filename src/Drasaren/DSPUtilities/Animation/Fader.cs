/*
 * Fades its object by writing the animation progress pt straight into the required CanvasGroup's
 * alpha: pt 0 is invisible and pt 1 is opaque.
 */
using UnityEngine;

namespace Drasaren.DSPUtilities.Animation
{
    [RequireComponent(typeof(CanvasGroup))]
    public class Fader : AnimatorBase
    {
        protected CanvasGroup canvasGroup;

        protected override void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();

            base.Awake();
        }

        protected override void Animate(float pt)
        {
            canvasGroup.alpha = pt;
        }
    }
}
