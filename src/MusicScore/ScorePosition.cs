using System;
using System.Linq;

namespace MusicScore
{
    /// <summary>
    /// A position in the score using bar, beat, and ticks.
    /// </summary>
    public struct ScorePosition : IComparable<ScorePosition>
    {
        /// <summary>
        /// The bar in this score position counted from 0.
        /// </summary>
        public readonly int Bar;

        /// <summary>
        /// The beat on this score position counted from 0.
        /// </summary>
        public readonly int Beat;

        /// <summary>
        /// The ticks on this score position counted from 0.
        /// </summary>
        public readonly int Ticks;

        /// <summary>
        /// The number of ticks per quarter beat.
        /// </summary>
        /// <remarks>
        /// The value 3360 was chosen since it is divisible by 2,3,4,5,6,7,8,12,15,16,21,24,32.
        /// More precisely, there is a factor of four needed to be able to represent a sixteenth note,
        /// and the other factors account for various triplets and quintuplets.
        /// </remarks>
        public const int TicksPerBeat = 3360;

        /// <summary>
        /// Creates a new ScorePosition based on bar and beat.
        /// </summary>
        /// <param name="bar">Bar on this score position.</param>
        /// <param name="beat">Beat on this score position.</param>
        /// <param name="ticks">Ticks on this score position.</param>
        public ScorePosition(int bar, int beat, int ticks = 0)
        {
            // All three fields must be assigned before the checks, because a struct constructor
            // cannot use 'this' until every field is set. The error messages pass 'this' to
            // string.Format.
            Bar = bar;
            Beat = beat;
            Ticks = ticks;

            // Asserts
            if (Beat < 0)
                throw new ArgumentException(string.Format("Beat {0} can't be negative ({1})", Beat, this));
            if (Ticks < 0)
                throw new ArgumentException(string.Format("Ticks {0} can't be negative ({1})", Ticks, this));
            // Together with the check above, this keeps Ticks in [0, TicksPerBeat), so overflow
            // into the next beat is never stored here.
            if (Ticks >= TicksPerBeat)
                throw new ArgumentException(string.Format("Ticks {0} can't be >= {1}, ({2})", Ticks, TicksPerBeat, this));
        }

        /// <summary>
        /// Returns the tick position as a value in the range [0,1).
        /// </summary>
        public double TicksFraction()
        {
            // The cast avoids integer division, which would always give 0. Example: 840 ticks
            // gives 840 / 3360 = 0.25.
            return Ticks / (double)TicksPerBeat;
        }

        /// <summary>
        /// Check if 'this' ScorePosition comes before, at the same instant or after 'other' ScorePosition.
        /// </summary>
        /// <param name="other">Another ScorePosition.</param>
        /// <returns>Negative value if this comes before other, zero if this is the same position as other, positive value if this comes after othe</returns>
        public int CompareTo(ScorePosition other)
        {
            // The order is lexicographic: bar first, then beat, then ticks. For example, 1|0|0
            // comes after 0|7|3000 whatever the beats per bar.
            var result = Bar.CompareTo(other.Bar);
            if (result != 0)
                return result;

            result = Beat.CompareTo(other.Beat);
            if (result != 0)
                return result;

            return Ticks.CompareTo(other.Ticks);
        }

        public override string ToString()
        {
            // Positions are written as "bar|beat|ticks", e.g. "2|1|840", the same notation as
            // "0|0" in the time grid's docs.
            return string.Format("{0}|{1}|{2}", Bar, Beat, Ticks);
        }
    }
}
