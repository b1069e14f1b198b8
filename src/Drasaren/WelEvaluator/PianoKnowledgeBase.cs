namespace Drasaren.WelEvaluator
{
    public class PianoKnowledgeBase
    {
        // Format: key - interval mod 12 (tritone is min(6-interval%12,interval%12 -6);
        // Value: 0 - unknown
        //        1 - no tritone or m2 or M7
        //        2 - major second
        //        3 - tritone
        public readonly static int[] IntervalModeDifficulty = 
    		    new int[15] { 0, 3, 1, 2, 2, 1, 1, 1, 3, 2, 2, 2, 2, 3, 3 };
    }
}
