namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Parallel arrays indexed by melody event, all sized nEvents at construction.
    /// </summary>
    public class Melody
    {
        public int[] pitches; // the melody track in MIDI pitch values
        public float[] onsets; // the onsets for each melody note
        public int[] nMatIds; // the matlab eventIds for the melody notes
        public int currMelEventId; // the eventId for the most recent melody event

        // constructor which initializes the size of the melody arrays
        public Melody(int nEvents)
        {
            pitches = new int[nEvents];
            onsets = new float[nEvents];
            nMatIds = new int[nEvents];
            // Starts at 0, so before any event arrives it points at the first slot.
            currMelEventId = 0;
        }
    }
}
