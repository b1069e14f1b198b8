/*
 * Converts key indices between groups of 12 and groups of 14, shifting positions 5 and up within a
 * group by one. Example: 17 becomes 14 + 6 = 20, and reverse maps 20 back to 17.
 */
namespace Drasaren.WelEvaluator
{
    public class PianoScoreEventDescription
    {
        public static int switchPianoKeyEncoding(int keyIndex, bool reverse = false)
        {
            var majors = 12;
            var minors = 14;
            var flags = 1;

            if (reverse)
            {
                majors = 14;
                minors = 12;
                flags = -1 * 1;
            }

            var mod = keyIndex % majors;
            var div = keyIndex / majors;
            // shift
            if (mod >= 5)
            {
                mod += flags;
            }

            return div * minors + mod;
        }
    }
}
