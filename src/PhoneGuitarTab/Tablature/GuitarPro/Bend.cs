/*
 * Holds a Guitar Pro bend as type, value and curve points, with the highest point value as a
 * summary.
 */
using System.Linq;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
    public class Bend
    {
        public BendType Type { get; set; }
        public int Value { get; set; }
        public BendPoint[] Points { get; set; }

        public int GetMaxBendPointValue()
        {
            // Null or empty points give 0, since Max throws on an empty sequence.
            if (Points == null || Points.Length == 0)
                return 0;

            return Points.Max(point => point.Value);
        }

        public override string ToString()
        {
            return string.Format("GP.Bend [{0}]", string.Join(", ", (from point in Points select point.ToString()).ToArray()));
        }
    }
}
