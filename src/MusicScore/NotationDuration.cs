/*
 * Holds a note's written length as type, dot count and optional tuplet, and turns it into ticks
 * through a Fraction computed once in the constructor. ToTicks and the private checks go through
 * InnerTicks, which applies that fraction to a ticks-per-quarter value; a null result means the
 * length cannot be expressed. FromTicks walks the other way by generating candidates in a fixed
 * order and keeping the first whose ticks match exactly. GetSufficientTicksPerQuarter combines the
 * fraction denominators of several durations into one ticks-per-quarter value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MusicXMLUtils;
using MusicXMLUtils.Structure;

namespace MusicScore
{
    public class NotationDuration : IEquatable<NotationDuration>
    {
        public readonly NoteTypeValue Type;
        public readonly int Dots;
        public readonly TimeModification Modification;
        /// <summary>
        /// Computed once from the readonly fields, so it never goes out of step with them.
        /// </summary>
        private readonly Fraction facit;

        /// <summary>The note type drawn (Type), as the renderers and the writer name it.</summary>
        public NoteTypeValue GraphicNoteType { get { return Type; } }
        /// <summary>The number of dots (Dots).</summary>
        public int DotCount { get { return Dots; } }
        /// <summary>The tuplet's time modification (Modification), or null.</summary>
        public TimeModification TimeModifier { get { return Modification; } }

		/// <summary>
		/// This order sets which candidate FromTicks tries first within each dot count.
		/// </summary>
		private static readonly NoteTypeValue[] NoteTypeValuesLargestFirst = new[]
		{
			NoteTypeValue.Quarter,
			NoteTypeValue.Eighth,
			NoteTypeValue.Half,
			NoteTypeValue.Item16th,
			NoteTypeValue.Whole,
			NoteTypeValue.Item32nd,
			NoteTypeValue.Item64th,
			NoteTypeValue.Breve,
			NoteTypeValue.Item128th,
			NoteTypeValue.Item256th,
			NoteTypeValue.Item512th,
			NoteTypeValue.Long,
			NoteTypeValue.Maxima,
			NoteTypeValue.Item1024th
		};
		
        public NotationDuration(NoteTypeValue type, int dots = 0, TimeModification modification = null)
        {
            Type = type;
            Dots = dots;
            Modification = modification;

            facit = CalculateWhole();
        }

        /// <summary>
        /// Throws ArgumentException when this duration has no tick count at the given resolution.
        /// </summary>
        public Int32 ToTicks(int ticksPerQuarter)
        {
            int? ticks = InnerTicks(ticksPerQuarter);

            if (!ticks.HasValue)
            {
                throw new ArgumentException(string.Format(
                    "Impossible to represent {0}, dots = {1}, modification = {2}, with ticks-per-quarter {3}",
                    Type, Dots, Modification, ticksPerQuarter));
            }

            return ticks.Value;
        }

        /// <summary>
        /// Determines whether this duration can be represented with given ticks-per-quarter.
        /// </summary>
        /// <param name="ticks">Ticks.</param>
        /// <param name="ticksPerQuarter">Ticks per quarter.</param>
        /// <returns>
        /// <c>true</c> if is this instance can be represented by the specified ticks ticksPerQuarter; otherwise, <c>false</c>.
        /// </returns>
        private bool IsThisRepresentedBy(int ticks, int ticksPerQuarter)
	    {
		    int? actualTicks = InnerTicks(ticksPerQuarter);
		    return actualTicks.HasValue && actualTicks.Value == ticks;
	    }

		/// <summary>
		/// Calculates the ticks.
		/// </summary>
		/// <returns>The ticks.</returns>
		/// <param name="ticksPerQuarter">Ticks per quarter.</param>
		private int? InnerTicks(int ticksPerQuarter)
		{
			// A null from Fraction.ApplyTo means no tick count; ToTicks turns it into an exception
			// and IsThisRepresentedBy into false.
			return facit.ApplyTo(ticksPerQuarter);
		}

        public Int32 SufficientTicksPerQuarter
        {
            // This is the value GetSufficientTicksPerQuarter combines across durations.
            get { return facit.Denominator; }
        }

        /// <summary>
        /// This fraction is the note representation where 1 = one whole note.
        /// </summary>
        /// <returns>
        /// The whole.
        /// </returns>
        private Fraction CalculateWhole()
        {
		    // The type fraction is scaled by the dot factor and then, for tuplets, by the time
		    // modification; a single dot multiplies by 3/2.
		    Fraction whole = Type.ToFraction();

		    Fraction dots = DotsFraction(Dots);

		    if (Modification == null)
		    {
				// No tuplet
				return whole.MultiplyBy(dots);
		    }

		    Fraction modification = Modification.ToFraction();
            return whole.MultiplyBy(dots).MultiplyBy(modification);
        }

        public override string ToString()
        {
	        var builder = new StringBuilder(Type.ToString());
	        if (Dots != 0)
	        {
		        builder.Append(", dots = ");
		        builder.Append(Dots);
	        }
	        if (Modification != null)
	        {
		        builder.Append(", tuplet = ");
		        builder.Append(Modification.NormalNotes);
		        builder.Append("/");
		        builder.Append(Modification.ActualNotes);
	        }

	        return builder.ToString();
        }

        public bool Equals(NotationDuration other)
        {
            if (other == null) return false;

            // Durations with a tuplet never equal ones without; tuplets compare only actual and
            // normal note counts.
            if (Type == other.Type && Dots == other.Dots)
            {
                if (Modification == null && other.Modification == null) return true;
                if (Modification != null && other.Modification != null &&
                    Modification.ActualNotes == other.Modification.ActualNotes &&
                    Modification.NormalNotes == other.Modification.NormalNotes) return true;
            }
            return false;
        }

        public static NotationDuration FromTicks(int ticks, int ticksPerQuarter,
			int maxDots = 3, IList<TimeModification> modifications = null)
        {
			// Returns null when no candidate matches exactly.
			return ListAllPossible(maxDots, modifications)
				.FirstOrDefault(n => n.IsThisRepresentedBy(ticks, ticksPerQuarter));
        }

		private static IEnumerable<NotationDuration> ListAllPossible(int maxDots, IList<TimeModification> modifications)
		{
			// maxDots is exclusive: the default 3 tries 0, 1 and 2 dots, and 0 tries none. Every
			// plain form of a dot count is tried before any with more dots, and each type's plain
			// form before its tuplet forms.
			foreach (var dot in Enumerable.Range(0, maxDots))
			{
				foreach (NoteTypeValue type in NoteTypeValuesLargestFirst)
				{
					yield return new NotationDuration(type, dot, null);

					if (modifications != null)
					{
						foreach (var modification in modifications)
						{
							yield return new NotationDuration(type, dot, modification);
						}
					}
				}
			}
		}

		public static TimeModification Triplet
		{
			// A new instance on each call: three notes in the time of two.
			get { return new TimeModification(3, 2); }
		}

		public static Fraction DotsFraction(int dots)
		{
			// For dots = 2, x = 4 and a = 7, giving 7/4, i.e. 1 + 1/2 + 1/4.
			if (dots == 0) return Fraction.Unit;

			int x = (int)Math.Pow(2, dots);
			int a = x * 2 - 1;
			return new Fraction(a, x);
		}

		public static int GetSufficientTicksPerQuarter(IList<NotationDuration> notation)
		{
			// An empty list falls back to the resolution a 1024th note needs.
			if (notation.Count == 0)
			{
				return new NotationDuration(NoteTypeValue.Item1024th).SufficientTicksPerQuarter;
			}

			List<int> denominators = notation
				.Select(n => n.SufficientTicksPerQuarter)
				.Distinct()
				.ToList();

			// Distinct denominators are visited largest first; each one IsDivisible rejects for
			// the running value is multiplied into it, starting from 1.
			denominators.Sort((a, b) => b.CompareTo(a));

			int sufficient = 1;
			foreach (int denom in denominators)
			{
				if (!Fraction.IsDivisible(sufficient, denom))
				{
					sufficient *= denom;
				}
			}

			return sufficient;
		}
    }
}
