using UnityEngine;

namespace Drasaren.DSPUtilities
{
    /// <summary>
    /// Interpolation helpers used by the UI animations: cubic Hermite and cubic curves between two
    /// points, straight-line mapping, and per-frame easing steps that move a value a fraction of the
    /// way toward its target each call and land on it once close enough.
    /// </summary>
    public static class Interpolation
    {
        const float StepFraction = 0.25f;
        const float SlowStepFraction = 0.1f;
        // Below these distances a step lands on the target: half a pixel for positions and sizes,
        // a thousandth for small ranges such as 0..1 slider values.
        const float SnapDistance = 0.5f;
        const float SmallSnapDistance = 0.001f;

        /// <summary>Cubic Hermite curve from p0 (tangent m0) at t = 0 to p1 (tangent m1) at t = 1.</summary>
        public static float Hermite(float p0, float m0, float p1, float m1, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * p0
                + (t3 - 2f * t2 + t) * m0
                + (-2f * t3 + 3f * t2) * p1
                + (t3 - t2) * m1;
        }

        public static Vector2 Hermite(Vector2 p0, Vector2 m0, Vector2 p1, Vector2 m1, float t)
        {
            return new Vector2(Hermite(p0.x, m0.x, p1.x, m1.x, t), Hermite(p0.y, m0.y, p1.y, m1.y, t));
        }

        /// <summary>
        /// Cubic curve through y1 (t = 0) and y2 (t = 1); y0 and y3, the points before and after,
        /// give the tangents.
        /// </summary>
        public static float CubicInterpolation(float y0, float y1, float y2, float y3, float t)
        {
            return Hermite(y1, (y2 - y0) * 0.5f, y2, (y3 - y1) * 0.5f, t);
        }

        /// <summary>Maps x from the range x0..x1 onto y0..y1 along a straight line.</summary>
        public static float LinearInterpolation(float x, float x0, float x1, float y0, float y1)
        {
            if (x1 == x0)
            {
                return y0;
            }
            return y0 + (x - x0) * (y1 - y0) / (x1 - x0);
        }

        /// <summary>One easing step toward target; null when the value is already there.</summary>
        public static float? Step(float current, float target)
        {
            if (current == target)
            {
                return null;
            }
            return StepBy(current, target, StepFraction, SnapDistance);
        }

        public static float StepSlow(float current, float target)
        {
            return StepBy(current, target, SlowStepFraction, SnapDistance);
        }

        public static float StepSmall(float current, float target)
        {
            return StepBy(current, target, StepFraction, SmallSnapDistance);
        }

        public static float StepSmallSlow(float current, float target)
        {
            return StepBy(current, target, SlowStepFraction, SmallSnapDistance);
        }

        static float StepBy(float current, float target, float fraction, float snapDistance)
        {
            float distance = target - current;
            if (Mathf.Abs(distance) <= snapDistance)
            {
                return target;
            }
            return current + distance * fraction;
        }
    }
}
