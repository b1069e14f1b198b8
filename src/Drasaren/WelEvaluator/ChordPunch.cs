namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// How strongly the notes of a chord start in a frame: the mean rise of their note salience
    /// (nDiffSals). With the strum tolerance each note may start up to StrumFrames frames later (a
    /// strum plays the strings one after another); the search never passes stopIndex, the oldest
    /// frame of the ring buffer.
    /// </summary>
    internal static class ChordPunch
    {
        public const int StrumFrames = 3;

        public static float Measure(SalienceFrame[] frames, int frameIndex, int stopIndex, int[] chordIndices,
            int propertyIndex, bool useStrumTolerance, bool onlyStrongest)
        {
            if (chordIndices == null || chordIndices.Length == 0)
                return 0f;
            float sum = 0f;
            float strongest = 0f;
            foreach (int note in chordIndices)
            {
                float best = frames[frameIndex].nDiffSals[note];
                if (useStrumTolerance)
                {
                    int index = frameIndex;
                    for (int step = 1; step <= StrumFrames; step++)
                    {
                        index = (index + 1) % frames.Length;
                        if (index == stopIndex)
                            break;
                        if (best < frames[index].nDiffSals[note])
                            best = frames[index].nDiffSals[note];
                    }
                }
                sum += best;
                if (strongest < best)
                    strongest = best;
            }
            return onlyStrongest ? strongest : sum / chordIndices.Length;
        }
    }
}
