// Part of the DOTween stand-in (DG.Tweening): computes each Ease value (and AnimationCurve eases) for a time 0..1.
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal static class EaseCurves
    {
        private const float HalfPi = (float)(Math.PI / 2);
        private const float TwoPi = (float)(Math.PI * 2);

        public static float Evaluate(Ease ease, float t, float overshootOrAmplitude, float period)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - Pow(1f - t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Pow(1f - t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return Pow(t, 4);
                case Ease.OutQuart: return 1f - Pow(1f - t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return Pow(t, 5);
                case Ease.OutQuint: return 1f - Pow(1f - t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1f - 0.5f * (float)Math.Pow(2, -20 * t + 10);
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1 - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc:
                    return t < 0.5f ? 0.5f * (1f - (float)Math.Sqrt(1 - 4 * t * t)) : 0.5f * ((float)Math.Sqrt(1 - (2 * t - 2) * (2 * t - 2)) + 1f);
                case Ease.InBack: return Back(t, overshootOrAmplitude);
                case Ease.OutBack: return 1f - Back(1f - t, overshootOrAmplitude);
                case Ease.InOutBack:
                    return t < 0.5f ? 0.5f * Back(2 * t, overshootOrAmplitude * 1.525f) : 1f - 0.5f * Back(2 - 2 * t, overshootOrAmplitude * 1.525f);
                case Ease.InElastic: return 1f - OutElastic(1f - t, period);
                case Ease.OutElastic: return OutElastic(t, period);
                case Ease.InOutElastic:
                    return t < 0.5f ? 0.5f * (1f - OutElastic(1f - 2 * t, period)) : 0.5f + 0.5f * OutElastic(2 * t - 1, period);
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce:
                    return t < 0.5f ? 0.5f * (1f - OutBounce(1f - 2 * t)) : 0.5f + 0.5f * OutBounce(2 * t - 1);
                default: return 1f - Pow(1f - t, 2); // Unset: the library's default, OutQuad
            }
        }

        private static float Pow(float x, int n)
        {
            float r = 1f;
            for (int i = 0; i < n; i++) r *= x;
            return r;
        }

        private static float InOut(float t, int n)
        {
            return t < 0.5f ? 0.5f * Pow(2 * t, n) : 1f - 0.5f * Pow(2 - 2 * t, n);
        }

        private static float Back(float t, float s)
        {
            return t * t * ((s + 1) * t - s);
        }

        /// <summary>
        /// Elastic eases here never receive overshootOrAmplitude and always shift the wave by a
        /// quarter period, while DOTween multiplies the swing by the amplitude when it is above 1
        /// and derives the shift from it, so any amplitude above 1 gives a different curve from
        /// DOTween's.
        /// </summary>
        private static float OutElastic(float t, float period)
        {
            float p = period > 0f ? period : 0.3f;
            return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - p / 4) * TwoPi / p)) + 1f;
        }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
