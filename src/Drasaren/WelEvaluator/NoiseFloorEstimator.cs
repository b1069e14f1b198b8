using System;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// The salience of the background (room, playback leak) in each bin: it falls at once to a
    /// quieter frame and rises slowly (half-way in about RiseFrames frames, some 10 s of hops) towards a
    /// louder one, so sustained singing does not become "noise".
    /// </summary>
    internal class NoiseFloorEstimator
    {
        public const float RiseFrames = 1000f;
        public readonly float[] noiseFloorEstimate;
        private bool started;

        public NoiseFloorEstimator(int binCount)
        {
            noiseFloorEstimate = new float[binCount];
        }

        public void Update(float[] sals)
        {
            float rise = 1f - (float)Math.Pow(0.5, 1.0 / RiseFrames);
            for (int i = 0; i < noiseFloorEstimate.Length && i < sals.Length; i++)
            {
                if (!started || sals[i] < noiseFloorEstimate[i])
                    noiseFloorEstimate[i] = sals[i];
                else
                    noiseFloorEstimate[i] += rise * (sals[i] - noiseFloorEstimate[i]);
            }
            started = true;
        }
    }
}
