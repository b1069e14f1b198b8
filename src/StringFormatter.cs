/// <summary>
/// Formats text for display: ordinal suffixes, instrument-specific category names, single-line text
/// and artist credits.
/// </summary>
public static class StringFormatter
{
	public static string GetOrdinalSuffix(int number)
	{
		int modTen = number % 10;
		int modHundred = number % 100;
		// The hundreds check handles the teens: 21 gives "st" but 11 and 111 give "th". A negative
		// number like -1 has a remainder of -1 and gets "th".
		if (modTen == 1 && modHundred != 11)
			return "st";
		else if (modTen == 2 && modHundred != 12)
			return "nd";
		else if (modTen == 3 && modHundred != 13)
			return "rd";

		return "th";
	}

	// A hack to make full-size instruments easily localizable. Replaces "lead"/"solo" and
	// "rhythm"/"band" with more appropriate words for the Pop nature (good luck translating)
	// of all these instruments.
	public static string GetInstrumentCategoryName( string category, Instrument instrument )
	{
		if (string.IsNullOrEmpty(category))
			return category;

		// Prefix matching ignores case, so "Lead Guitar" and "SOLO" both become Classical for
		// drums.
		if ( instrument == Instrument.Drums ) {
			if ( category.StartsWith( "lead", System.StringComparison.InvariantCultureIgnoreCase ) ||
				 category.StartsWith( "solo", System.StringComparison.InvariantCultureIgnoreCase ) ) {
				return "Classical";
			} else if ( category.StartsWith( "rhythm", System.StringComparison.InvariantCultureIgnoreCase ) ||
						category.StartsWith( "band", System.StringComparison.InvariantCultureIgnoreCase ) ) {
				return "Pop";
			}
		}

		// Bass only renames rhythm categories; lead and solo names pass through unchanged.
		if ( instrument == Instrument.Bass ) {
			if (category.StartsWith("rhythm", System.StringComparison.InvariantCultureIgnoreCase))
				return "Playing";
		}

		// Any other instrument, or a name that matches no prefix, is returned as given.
		return category;
	}

	public static string GetCategoryName(string category)
	{
		return GetInstrumentCategoryName(category, ProfileManager.CurrentInstrument );
	}

	public static string ToSingleLine(string text, bool isCover = false)
	{
		// Each newline becomes a space, and whitespace is then trimmed from both ends.
		return text.Replace('\n', ' ').Trim();
	}

	public static string FormatArtist( string artist, bool isCover = false)
	{
		if (isCover)
			return string.Format("made famous by {0}", artist);
		else
			return artist;
	}
}
