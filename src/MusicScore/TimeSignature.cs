/*
 * An immutable numerator and denominator pair that defaults to 4/4, with a constructor that copies
 * both values from any ITimeSignature.
 */
namespace MusicScore
{
	public class TimeSignature : ITimeSignature
	{
		public TimeSignature(int aNumerator = 4, int aDenominator = 4)
		{
			Numerator = aNumerator;
			Denominator = aDenominator;
		}

		public TimeSignature(ITimeSignature aTimeSignature) : this(aTimeSignature.Numerator, aTimeSignature.Denominator)
		{
		}

		public int Numerator
		{
			get;
			private set;
		}

		public int Denominator
		{
			get;
			private set;
		}
	}
}
