/// <summary>
/// Holds twelve-entry note-name tables for several naming conventions, in sharp and flat spellings.
/// It turns a MIDI note number into a name by using its pitch class (note mod 12) as an index,
/// where 0 is C. MidiNoteToCommonNoteName always reads the mixed common table. MidiNoteToNoteName
/// picks a table from the sharp flag and the convention.
/// </summary>
public static class NoteNames
{
	/// <summary>
	/// Every table is indexed by pitch class 0 to 11. This one mixes spellings, with sharps at 1
	/// and 6 and flats at 3, 8 and 10.
	/// </summary>
	public static readonly string[] noteNamesCommon = {"C", "C#", "D", "Eb", "E", "F", "F#", "G", "Ab", "A", "Bb", "B"};
    public static readonly string[] noteNamesSharps = {"C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B"};
    /// <summary>
    /// The UTF variants append the Unicode sharp sign U+266F or flat sign U+266D in place of ASCII
    /// # and b.
    /// </summary>
    public static readonly string[] noteNamesSharpsUTF = {"C", "C" + '\u266F', "D", "D" + '\u266F', "E", "F", "F" + '\u266F', "G", "G" + '\u266F', "A", "A" + '\u266F', "B"};
    public static readonly string[] noteNamesFlats = {"C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab", "A", "Bb", "B"};
    public static readonly string[] noteNamesFlatsUTF = {"C", "D" + '\u266D', "D", "E" + '\u266D', "E", "F", "G" + '\u266D', "G", "A" + '\u266D', "A", "B" + '\u266D', "B"};

    /// <summary>
    /// German spelling puts H at index 11 and H-flat at 10, where the English tables have B and Bb.
    /// </summary>
    public static readonly string[] GEnoteNamesSharps = {"C", "C" + '\u266F', "D", "D" + '\u266F', "E", "F", "F" + '\u266F', "G", "G" + '\u266F', "A", "A" + '\u266F', "H"};
    public static readonly string[] GEnoteNamesFlats = {"C", "D" + '\u266D', "D", "E" + '\u266D', "E", "F", "G" + '\u266D', "G", "A" + '\u266D', "A", "H" + '\u266D', "H"};

    /// <summary>
    /// Solfege tables start at Do; the French pair below differs only in using Ut for index 0.
    /// </summary>
    public static readonly string[] NEOnoteNamesSharps = {"Do", "Do" + '\u266F', "Re", "Re" + '\u266F', "Mi", "Fa", "Fa" + '\u266F', "Sol", "Sol" + '\u266F', "La", "La" + '\u266F', "Si"};
    public static readonly string[] NEOnoteNamesFlats = {"Do", "Re" + '\u266D', "Re", "Mi" + '\u266D', "Mi", "Fa", "Sol" + '\u266D', "Sol", "La" + '\u266D', "La", "Si" + '\u266D', "Si"};

    public static readonly string[] FRnoteNamesSharps = {"Ut", "Ut" + '\u266F', "Re", "Re" + '\u266F', "Mi", "Fa", "Fa" + '\u266F', "Sol", "Sol" + '\u266F', "La", "La" + '\u266F', "Si"};
    public static readonly string[] FRnoteNamesFlats = {"Ut", "Re" + '\u266D', "Re", "Mi" + '\u266D', "Mi", "Fa", "Sol" + '\u266D', "Sol", "La" + '\u266D', "La", "Si" + '\u266D', "Si"};
	
	/// <summary>
	/// The Japanese, Korean and Russian tables are assembled from character escapes. The Japanese
	/// and Korean ones each have a Latin-letter pair, selected by the matching Romanji convention.
	/// </summary>
	public static readonly string[] JAnoteNamesSharps = {'\u30CF' + "", "" + '\u5B30' + '\u30CF', '\u30CB' + "", "" + '\u5B30' + '\u30CB', '\u30DB' + "", '\u30D8' + "", "" + '\u5B30' + '\u30D8', '\u30C8' + "", "" + '\u5B30' + '\u30C8', '\u30A4' + "", "" + '\u5B30' + '\u30A4', '\u30ED' + ""};
	public static readonly string[] JAnoteNamesFlats = {'\u30CF' + "", "" + '\u5909' + '\u30CB', '\u30CB' + "", "" + '\u5909' + '\u30DB', '\u30DB' + "", '\u30D8' + "", "" + '\u5909' + '\u30C8', '\u30C8' + "", "" + '\u5909' + '\u30A4', '\u30A4' + "", "" + '\u5909' + '\u30ED', '\u30ED' + ""};
	public static readonly string[] JAROnoteNamesSharps = {"Ha", "Ei-Ha", "Ni", "Ei-ni", "Ho", "He", "Ei-he","To", "Ei-to", "I", "Ei-i", "Ro"};
	public static readonly string[] JAROnoteNamesFlats = {"Ha", "Hen-ni", "Ni", "Hen-ho", "Ho", "He", "Hen-to", "To", "Hen-i", "I", "Hen-ro", "Ro"};
	
	public static readonly string[] KOnoteNamesSharps = {'\uB3C4' + "", "" + '\uB3C4' + '\uC0B5', '\uB808' + "", "" + '\uB808' + '\uC0B5', '\uBBF8' + "", '\uD30C'  + "", "" + '\uD30C' + '\uC0B5', '\uC194' + "", "" + '\uC194' + '\uC0B5', '\uB77C' + "", "" + '\uB77C' + '\uC0B5', '\uC2DC' + ""};
	public static readonly string[] KOnoteNamesFlats = {'\uB3C4' + "", "" + '\uB808' + '\uD50C' + '\uB7AB', '\uB808' + "", "" + '\uBBF8' + '\uD50C' + '\uB7AB', '\uBBF8' + "", '\uD30C' + "", "" + '\uC194' + '\uD50C' + '\uB7AB', '\uC194' + "", "" + '\uB77C' + '\uD50C' + '\uB7AB', '\uB77C' + "", "" + '\uC2DC' + '\uD50C' + '\uB7AB', '\uC2DC' + ""};
	public static readonly string[] KOROnoteNamesSharps = {"To", "To" + '\u266F', "Re", "Re" + '\u266F', "Mi", "Pa", "Pa" + '\u266F', "So", "So" + '\u266F', "Ra", "Ra" + '\u266F', "Shi"};
	public static readonly string[] KOROnoteNamesFlats = {"To", "Re" + '\u266D', "Re", "Mi" + '\u266D', "Mi", "Pa", "So" + '\u266D', "So", "Ra" + '\u266D', "Ra", "Shi" + '\u266D', "Shi"};
	
	public static readonly string[] RUnoteNamesSharps = {"" + '\u0414' + '\u043E', "" + '\u0414' + '\u043E' + '\u266F', "" + '\u0420' + '\u0435', "" + '\u0420' + '\u0435' + '\u266F', "" + '\u041C' + '\u0438', "" + '\u0424' + '\u0430', "" + '\u0424' + '\u0430' + '\u266F', "" + '\u0421' + '\u043E' + '\u043B' + '\u044C', "" + '\u0421' + '\u043E' + '\u043B' + '\u044C' + '\u266F', "" + '\u041B' + '\u044F', "" + '\u041B' + '\u044F' + '\u266F', "" + '\u0421' + '\u0438'};
	public static readonly string[] RUnoteNamesFlats =	{"" + '\u0414' + '\u043E', "" + '\u0420' + '\u0435' + '\u266D', "" + '\u0420' + '\u0435', "" + '\u041C' + '\u0438' + '\u266D', "" + '\u041C' + '\u0438', "" + '\u0424' + '\u0430', "" + '\u0421' + '\u043E' + '\u043B' + '\u044C' + '\u266D', "" + '\u0421' + '\u043E' + '\u043B' + '\u044C', "" + '\u041B' + '\u044F' + '\u266D', "" + '\u041B' + '\u044F', "" + '\u0421' + '\u0438' + '\u266D', "" + '\u0421' + '\u0438'};
	
	/// <summary>
	/// Selects a table pair in MidiNoteToNoteName; every member has a case in both switches.
	/// </summary>
	public enum Convention
	{
		English ,
		German,
		NeoLatin,
		Japanese,
		Korean,
		Russian,
		French,
		JapaneseRomanji,
		KoreanRomanji
	}

    /// <summary>
    /// Example: 61 % 12 = 1 gives "C#". A negative note leaves a negative remainder, which is out
    /// of range for the array and throws.
    /// </summary>
    public static string MidiNoteToCommonNoteName(int MidiNote)
    {
        int noteIndex = MidiNote % 12;
        return noteNamesCommon[noteIndex];
    }

    public static string MidiNoteToNoteName(int MidiNote, bool sharp = true, Convention convention = Convention.English)
    {
        // Example: 70 % 12 = 10, so English gives "A#" when sharp is true and B with the flat sign
        // when it is false. The note must be non-negative here too.
        int noteIndex = MidiNote % 12;

        if (sharp)
        {
			switch(convention)
			{
				case Convention.English:
				{
					// English sharps use the plain ASCII table, not noteNamesSharpsUTF.
					return noteNamesSharps[noteIndex];
				}
				case  Convention.German:
				{
					return GEnoteNamesSharps[noteIndex];
				}
				case  Convention.Japanese:
				{
					return JAnoteNamesSharps[noteIndex];
				}
				case  Convention.JapaneseRomanji:
				{
					return JAROnoteNamesSharps[noteIndex];
				}
				case  Convention.NeoLatin:
				{
					return NEOnoteNamesSharps[noteIndex];
				}
				case  Convention.Korean:
				{
					return KOnoteNamesSharps[noteIndex];
				}
				case  Convention.KoreanRomanji:
				{
					return KOROnoteNamesSharps[noteIndex];
				}
				case  Convention.Russian:
				{
					return RUnoteNamesSharps[noteIndex];
				}
				case  Convention.French:
				{
					return FRnoteNamesSharps[noteIndex];
				}
				default:
				{
					// Reached only for values outside the enum, such as a cast integer, which fall
					// back to English ASCII sharps.
					return noteNamesSharps[noteIndex];
				}
			}
        }
        else
        {
			switch(convention)
			{
				case Convention.English:
				{
					// English flats use the UTF table with the flat sign, unlike the English sharp
					// case.
					return noteNamesFlatsUTF[noteIndex];
				}
				case  Convention.German:
				{
					return GEnoteNamesFlats[noteIndex];
				}
				case  Convention.Japanese:
				{
					return JAnoteNamesFlats[noteIndex];
				}
				case  Convention.JapaneseRomanji:
				{
					return JAROnoteNamesFlats[noteIndex];
				}
				case  Convention.NeoLatin:
				{
					return NEOnoteNamesFlats[noteIndex];
				}
				case  Convention.Korean:
				{
					return KOnoteNamesFlats[noteIndex];
				}
				case  Convention.KoreanRomanji:
				{
					return KOROnoteNamesFlats[noteIndex];
				}
				case  Convention.Russian:
				{
					return RUnoteNamesFlats[noteIndex];
				}
				case  Convention.French:
				{
					return FRnoteNamesFlats[noteIndex];
				}
				default:
				{
					// Undefined convention values fall back to ASCII flats such as "Bb", unlike
					// the English case above.
					return noteNamesFlats[noteIndex];
				}
			};

        }
    }

    
}
