using System;

namespace Drasaren.WelEvaluator
{
    /// <summary>Helpers for reading the pitch curve out of the ring buffer of analysis frames.</summary>
    internal static class PitchCurvePreparation
    {
        /// <summary>
        /// The frame whose time stamp is nearest the given time, walking the ring buffer backwards
        /// from newestFrame to oldestFrame (both included).
        /// </summary>
        public static int FindClosestTime(int newestFrame, int oldestFrame, TimeSpan time, SalienceFrame[] frames)
        {
            int best = newestFrame;
            TimeSpan bestDistance = TimeSpan.MaxValue;
            int index = newestFrame;
            for (int steps = 0; steps < frames.Length; steps++)
            {
                if (!frames[index].IsEmpty)
                {
                    TimeSpan distance = (frames[index].timeStamp - time).Duration();
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = index;
                    }
                }
                if (index == oldestFrame)
                    break;
                index = (index - 1 + frames.Length) % frames.Length;
            }
            return best;
        }
    }
}
