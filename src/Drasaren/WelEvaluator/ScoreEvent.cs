/*
 * Per-event data shared by the extractors: index, onset in seconds and active pitches, initially
 * six -1 placeholders.
 */
namespace Drasaren.WelEvaluator
{
    public class ScoreEvent
    {
        public int eventId;
        public float currOnset;
        public int[] currPitches;
        public ScoreEvent()
        {
            eventId = 0;
            currOnset = 0;
            currPitches = new int[] { -1, -1, -1, -1, -1, -1};
        }
    }
}
