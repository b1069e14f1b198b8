using PhoneGuitarTab.Tablature;
using PhoneGuitarTab.Tablature.GuitarPro;


namespace MusicScore
{
	public static class IMusicMeasureEx
	{
		/// <summary>
		/// Returns the duration of the measure.
		/// The duration is expressed in fractions of quarter notes
		/// </summary>
		/// <returns>The in quarter notes.</returns>
		/// <param name="self">Self.</param>
		public static float DurationInQuarterNotes(this IMusicMeasure self)
		{
			// Numerator over denominator times 4; for example 6/8 gives 3.0 and 3/4 gives 3.0. A
			// zero denominator gives infinity or NaN, not an exception.
			return ((float)self.GetTimeSignatureNumerator() / (float)self.GetTimeSignatureDenominator()) * 4.0f ; 
		}

	}
}
