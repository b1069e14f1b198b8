/*
 * Pulses a Graphic's alpha like ColorPulseAnimation, but with speed and colours set in the
 * inspector. t runs between 0 and 1 at TransitionSpeed per second. The alpha follows a Hermite
 * curve from InitialColor.a to TargetColor.a, while RGB stays InitialColor's.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drasaren.DSPUtilities
{
    [RequireComponent(typeof(Graphic))]
    public class SpecificColorPulseAnimation : MonoBehaviour
    {
        public float TransitionSpeed = 1f;

        public float InitialStatus;

        public Color InitialColor = new Color(1f, 1f, 1f, 0.25f);

        public Color TargetColor = Color.white;

        private float t;
        private bool startAnimation;
        private bool reverse;

        private Graphic graphic;

        private void Start()
        {
            graphic = GetComponent<Graphic>();

            graphic.color = InitialColor;
            t = InitialStatus;
        }

        private void Update()
        {
            // With TransitionSpeed 2, one sweep from 0 to 1 takes half a second.
            t += Time.deltaTime * (reverse ? -TransitionSpeed : TransitionSpeed);

            // At either end the direction flips and t is clamped, dropping that frame's overshoot.
            if (t <= 0 || t >= 1)
            {
                reverse = !reverse;

                t = Mathf.Clamp(t, 0, 1);
            }

            graphic.color = new Color(
                InitialColor.r,
                InitialColor.g,
                InitialColor.b,
                Interpolation.Hermite(InitialColor.a, -TargetColor.a / 4, TargetColor.a, TargetColor.a, t)
            );
        }
    }
}
