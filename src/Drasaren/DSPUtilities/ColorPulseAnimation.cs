/*
 * Pulses a Graphic's alpha back and forth for as long as it is active, with the RGB kept white. t
 * runs between 0 and 1 at one unit per second, and a Hermite curve maps it from alpha 0.25 to 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drasaren.DSPUtilities
{
    [RequireComponent(typeof(Graphic))]
    public class ColorPulseAnimation : MonoBehaviour
    {
        private const float TransitionSpeed = 1f;

        /// <summary>
        /// Starting value of t, so pulses can begin at different phases; a value outside 0 to 1 is
        /// clamped on the first Update.
        /// </summary>
        public float initialStatus;

        private float t;
        private bool startAnimation;
        private bool reverse;

        private Graphic graphic;

        private static readonly Color InitialColor = new Color(1f, 1f, 1f, 0.25f);
        private static readonly Color TargetColor = Color.white;

        private void Start()
        {
            graphic = GetComponent<Graphic>();
            graphic.color = InitialColor;
            t = initialStatus;
        }

        private void Update()
        {
            t += Time.deltaTime * (reverse ? -1 : 1);

            // On reaching either end, the direction flips and t is clamped, so that frame's
            // overshoot is dropped rather than reflected.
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
