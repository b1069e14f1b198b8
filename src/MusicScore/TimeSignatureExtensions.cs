using System;
using System.Linq;

using MusicXMLUtils.Structure;

using static MusicScore.MusicXmlExtensions;

namespace MusicScore
{
	/// <summary>
	/// A time signature such as the common 4/4, 6/8 or 7/8.
	/// http://en.wikipedia.org/wiki/Time_signature.
	/// </summary>
	public static class TimeSignatureExtensions
	{
		/// <summary>
		/// Gets the measure duration of this time signature in quarter notes equals beats of quarter notes.
		/// This is not the real audio duration.
		/// </summary>
		/// <value>The measure duration in quarter notes.</value>
		public static double MeasureDurationInQuarterNotes(this ITimeSignature t)
		{
			// For 6/8 this is 6 * 0.5 = 3 quarter notes per measure.
			return t.Numerator * t.BeatDurationInQuarterNotes();
		}

		/// <summary>
		/// Gets the beat duration in quarter notes lengths. Quarter note is one.
		/// Only valid and real quarter notes are used so the result is in 4, 8, 16, 32, 64, 128 ... notes.
		/// </summary>
		/// <value>The beat duration in quarter notes.</value>
		public static double BeatDurationInQuarterNotes(this ITimeSignature t)
		{
			return (double)4 / t.Denominator;
		}

		/// <summary>
		/// Gets the measure (also called bar) duration in ticks.
		/// One measure is one tact as in 3/4.
		/// </summary>
		/// <returns>The measure duration in ticks.</returns>
		/// <param name="ticksPerQuarter">Ticks per quarter.</param>
		public static int GetMeasureDurationInTicks(this ITimeSignature t, int ticksPerQuarter)
		{
			return t.Numerator * t.NumeratorInTicks(ticksPerQuarter);
		}

		/// <summary>
		/// Gets the beat length of the numerator in ticks in this time signature.
		/// </summary>
		/// <returns>The numerator in ticks.</returns>
		/// <param name="ticksPerQuarter">Ticks per quarter.</param>
		public static int NumeratorInTicks(this ITimeSignature t, int ticksPerQuarter)
		{
			// Integer division truncates: with 256 ticks per quarter, an 8 denominator gives 128,
			// but a denominator above 4 * ticksPerQuarter gives 0.
			return 4 * ticksPerQuarter / t.Denominator;
		}

		/// <summary>
		/// Converts current time signature, bar number and bar tick to ScorePosition.
		/// </summary>
		/// <param name="bar">Bar number.</param>
		/// <param name="barTicks">number of ticks from the start of current bar.</param>
		public static ScorePosition TicksInBarToScorePosition(this ITimeSignature t, int bar, int barTicks, int ticksPerQuarter)
		{
			// Beat duration as ticks.
			int timeSignatureBeatTicks = t.NumeratorInTicks(ticksPerQuarter);
			// A zero beat length would divide by zero below, so it is rejected with the offending
			// values.
			if (timeSignatureBeatTicks == 0) {
				throw new ArgumentException(string.Format("Ticks per quarter {0} not sufficient for {1}", ticksPerQuarter, t.ToDisplayString()));
			}

			if (barTicks < 0) { // throw
				throw new ArgumentException("quarter ticks can't be negative " + barTicks);
			}
			int beat = barTicks / timeSignatureBeatTicks; // note beat is < numerator
			int beatRemainder = barTicks - beat * timeSignatureBeatTicks;
			// A tick count exactly one measure long is accepted and rolls over to beat 0 of the
			// next bar, e.g. 4/4 at 360 ticks per quarter with 1440 ticks.
			if (beat == t.Numerator) { // beat is measure start, e.g. 4/4 with barTicks == 1440 == 4 * 360
				beat = 0;
				bar += 1;
			}
			// Anything past one full measure is not carried further and fails here.
			if (beat >= t.Numerator) { // beat is now more than time signature.
				throw new ArgumentException(string.Format("Resulting beat {0} goes beyond this time signature numerator {1}", beat, t.Numerator));
			}
			// The remainder within the beat is rescaled so that one beat spans 3360 ticks whatever
			// the time signature.
			int beatTicks = Utilities.ConvertTicksToNewBase(beatRemainder, timeSignatureBeatTicks, 3360);

			return new ScorePosition(bar, beat, beatTicks);
		}

		public static bool IsEqualTo(this ITimeSignature t, ITimeSignature other)
		{
			return t.Numerator == other.Numerator && t.Denominator == other.Denominator;
		}

		public static string ToDisplayString(this ITimeSignature t)
		{
			return string.Format("{0}/{1}", t.Numerator, t.Denominator);
		}

		/// <summary>
		/// Only power-of-two denominators from 1 to 1024 map to a note type; any other denominator
		/// throws.
		/// </summary>
		public static NoteTypeValue DenominatorType(this ITimeSignature t)
		{
			switch (t.Denominator) {
			case 1:
				return NoteTypeValue.Whole;
			case 2:
				return NoteTypeValue.Half;
			case 4:
				return NoteTypeValue.Quarter;
			case 8:
				return NoteTypeValue.Eighth;
			case 16:
				return NoteTypeValue.Item16th;
			case 32:
				return NoteTypeValue.Item32nd;
			case 64:
				return NoteTypeValue.Item64th;
			case 128:
				return NoteTypeValue.Item128th;
			case 256:
				return NoteTypeValue.Item256th;
			case 512:
				return NoteTypeValue.Item512th;
			case 1024:
				return NoteTypeValue.Item1024th;
			default:
				throw new ArgumentException("Unknown time signature denominator " + t.Denominator);
			}
		}

		public static MusicXMLUtils.Structure.Time CreateXmlTime(this ITimeSignature t)
		{
			var time = new MusicXMLUtils.Structure.Time();
			// The values are written as strings, as the notation-file time element expects.
			using (var timeSetter = time.GetItemAdder()) {
				timeSetter.Add(TimeItem.Beats, t.Numerator.ToString());
				timeSetter.Add(TimeItem.BeatType, t.Denominator.ToString());
			}
			return time;
		}

		public static Attributes CreateTimeAttributes(this ITimeSignature t)
		{
			var attributes = new Attributes();
			attributes.Time = CreateXmlTime(t).WrapToArray();
			return attributes;
		}
	}
}
