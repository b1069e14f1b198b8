/*
 * Numeric helpers: rounding to the nearest power of two, and refining a peak's position by fitting
 * a parabola through it and its neighbours.
 */
using System;
using Drasaren.VectorToolsAPI;

namespace Drasaren.DSPUtilities
{
    public static class MathAPI
    {
        /// <summary>
        /// Doubles from 1 while the next power is strictly closer, so ties round down; for 12, 8
        /// and 16 are both 4 away, so it returns 8. Any n of 1 or less gives 1.
        /// </summary>
        public static int NearestPowerOfTwo(int n)
        {
            int nearestPowerOfTwo = 1;
            int distance = Math.Abs(nearestPowerOfTwo - n);
            while (Math.Abs(2 * nearestPowerOfTwo - n) < distance)
            {
                nearestPowerOfTwo *= 2;
                distance = Math.Abs(nearestPowerOfTwo - n);
            }

            return nearestPowerOfTwo;
        }

        public static float ParabolicInterpolation(int index, float[] data, float[] xAxis = null)
        {
            float result = xAxis == null ? (float) index : xAxis[index];
            if (data == null || index <= 0 || index >= data.Length - 1)
            {
                return result;
            }

            float yMid = data[index];
            float yLeft = data[index - 1];
            float yRight = data[index + 1];
            if (yLeft >= yMid || yRight >= yMid)
            {
                return result;
            }

            float d = (yRight - yLeft)/2f;
            float a = (yRight + yLeft)/2f - yMid;
            // For neighbours 1 and 2 around 3: d = 0.5, a = -1.5, f ≈ 0.167. a is negative
            // whenever the middle point is a strict peak.
            float f = -d/(2f*a);
            if (Math.Abs(f) > 0.5f)
            {
                // Prevent choosing wrong mode at pathological cases
                return result;
            }

            return xAxis == null ? index + f : xAxis[index] + f*(xAxis[index + 1] - xAxis[index - 1])/2f;
        }
    }
}
