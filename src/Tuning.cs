/*
 * A catalogue of guitar, ukulele and bass tunings as MIDI note numbers, with lookups from a note
 * list to a named tuning. The static constructor fills KnownTunings once through the nested List,
 * whose Add reverses each written array. MidiNotes therefore holds notes in the reverse of the
 * table's order. GetTuning matches a caller's notes against that stored order. With no match it
 * builds an unnamed tuning whose instrument is guessed from the note count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Drasaren.DSPUtilities;

public class Tuning
{
	public readonly Instrument Instrument;
	public readonly string Name;
	public readonly sbyte[] MidiNotes;
	public readonly Attribute Attributes;

	/// <summary>
	/// These are bit flags, but the code below compares Attributes with == rather than testing
	/// bits, so only single-flag values match.
	/// </summary>
	public enum Attribute
	{
		None = 0,
		StandardTuning = 1 << 0,
		FlatTuning = 1 << 1,
	}

	class List : System.Collections.Generic.List<Tuning>
	{
		public void Add(Instrument instrument, string name, sbyte[] notes)
		{
			// Example: the guitar standard row { 40, 45, 50, 55, 59, 64 } is stored as { 64, 59,
			// 55, 50, 45, 40 }.
			Add(new Tuning(instrument, name, notes.Reverse().ToArray(), Attribute.None));
		}

		public void Add(Instrument instrument, string name, sbyte[] notes, Attribute attributes)
		{
			Add(new Tuning(instrument, name, notes.Reverse().ToArray(), attributes));
		}
	}

	private Tuning(Instrument instrument, string name, sbyte[] midiNotes, Attribute attributes = Attribute.None)
	{
		Instrument = instrument;
		Name = name;
		MidiNotes = midiNotes;
		Attributes = attributes;
	}

	static Tuning()
	{
		// Rows with no attribute get Attribute.None. Names may repeat (two rows are Open A)
		// because lookups go by notes. GetStandardTuning relies on exactly one StandardTuning row
		// per instrument.
		List knownTunings = new List {
					{ Instrument.Guitar, "Standard tuning", new sbyte[] { 40, 45, 50, 55, 59, 64 }, Attribute.StandardTuning },
					{ Instrument.Guitar, "Drop D", new sbyte[] { 38, 45, 50, 55, 59, 64 } },
					{ Instrument.Guitar, "Double Drop D", new sbyte[] { 38, 45, 50, 55, 59, 62 } },
					{ Instrument.Guitar, "D modal", new sbyte[] { 38, 45, 50, 55, 57, 62 } },
					{ Instrument.Guitar, "Double Daddy", new sbyte[] { 38, 45, 50, 50, 57, 62 } },
					{ Instrument.Guitar, "Drop C#", new sbyte[] { 37, 44, 49, 54, 58, 63 } },
					{ Instrument.Guitar, "Drop C", new sbyte[] { 36, 43, 48, 53, 57, 62 } },
					{ Instrument.Guitar, "Drop B", new sbyte[] { 35, 42, 47, 52, 56, 61 } },
					{ Instrument.Guitar, "Drop A", new sbyte[] { 33, 40, 45, 50, 54, 59 } },
					{ Instrument.Guitar, "-1; E♭; Half step down", new sbyte[] { 39, 44, 49, 54, 58, 63 }, Attribute.FlatTuning },
					{ Instrument.Guitar, "-2; Whole step down", new sbyte[] { 38, 43, 48, 53, 57, 62 } },
					{ Instrument.Guitar, "+1", new sbyte[] { 41, 46, 51, 56, 60, 65 }, Attribute.FlatTuning },
					{ Instrument.Guitar, "+2", new sbyte[] { 42, 47, 52, 57, 61, 66 } },
					{ Instrument.Guitar, "G modal", new sbyte[] { 38, 43, 50, 55, 60, 62 } },
					{ Instrument.Guitar, "all 4'th", new sbyte[] { 40, 45, 50, 55, 60, 65 }, Attribute.FlatTuning },
					{ Instrument.Guitar, "NST", new sbyte[] { 36, 43, 50, 57, 64, 67 }, Attribute.FlatTuning },
					{ Instrument.Guitar, "Open C", new sbyte[] { 36, 43, 48, 55, 60, 64 } },
					{ Instrument.Guitar, "Open E", new sbyte[] { 40, 47, 52, 56, 59, 64 } },
					{ Instrument.Guitar, "Open F", new sbyte[] { 36, 41, 48, 53, 57, 65 } },
					{ Instrument.Guitar, "Open G", new sbyte[] { 38, 43, 50, 55, 59, 62 } },
					{ Instrument.Guitar, "Open A", new sbyte[] { 40, 45, 49, 52, 57, 64 } },
					{ Instrument.Guitar, "Open A", new sbyte[] { 40, 45, 52, 57, 61, 64 } },
					{ Instrument.Guitar, "Open Am", new sbyte[] { 40, 45, 52, 57, 60, 64 } },
					{ Instrument.Guitar, "Open Em", new sbyte[] { 40, 47, 52, 55, 59, 64 } },
					{ Instrument.Guitar, "Open D", new sbyte[] { 38, 45, 50, 54, 57, 62 } },
					{ Instrument.Guitar, "Open Dm", new sbyte[] { 38, 45, 50, 53, 57, 62 } },
					{ Instrument.Ukulele, "Standard tuning", new sbyte[] { 67, 60, 64, 69 }, Attribute.StandardTuning },
					{ Instrument.Ukulele, "Soprano in D", new sbyte[] { 69, 62, 66, 71 } },
					{ Instrument.Ukulele, "Low G", new sbyte[] { 55, 60, 64, 69 } },
					{ Instrument.Ukulele, "Low A", new sbyte[] { 57, 62, 66, 69 } },
					{ Instrument.Ukulele, "Slack key", new sbyte[] { 67, 60, 64, 67 } },
					{ Instrument.Ukulele, "B tuning (-1)", new sbyte[] { 66, 59, 63, 68 } },
					{ Instrument.Ukulele, "C# tuning (+1)", new sbyte[] { 68, 61, 65, 70 } },
					{ Instrument.Ukulele, "Cavaquinho: Standard", new sbyte[] { 62, 67, 71, 74 } },
					{ Instrument.Ukulele, "Cavaquinho: Guitar", new sbyte[] { 62, 67, 71, 76 } },
					{ Instrument.Bass, "Standard tuning", new sbyte[] { 28, 33, 38, 43 }, Attribute.StandardTuning },
					{ Instrument.Bass, "Drop D", new sbyte[] { 26, 33, 38, 43 } },
					{ Instrument.Bass, "E flat", new sbyte[] { 27, 32, 37, 42 } },
					{ Instrument.Bass, "Drop C", new sbyte[] { 24, 31, 36, 41 } },
					{ Instrument.Bass, "Low C", new sbyte[] { 24, 33, 38, 43 } },
					{ Instrument.Bass, "Low B", new sbyte[] { 23, 28, 33, 38 } },
		};

		KnownTunings = knownTunings;
	}

	public static readonly System.Collections.Generic.List<Tuning> KnownTunings;

	static Instrument GetInstrument(sbyte[] notes)
	{
		int count = notes.Length;
		switch (count)
		{
			case 4:
                // On stored order, Last is the table's first note. Bass standard stores 28 last
                // and gives Bass; ukulele standard stores 67 last and gives Ukulele. Any other
                // count counts as guitar.
                return notes.Last() < 35 ? Instrument.Bass : Instrument.Ukulele;
			case 6:
			default:
				return Instrument.Guitar;
		}
	}

	public static Tuning GetTuning(sbyte[] midiNotes)
	{
        // Negative entries are dropped first, so { 64, 59, 55, 50, 45, 40, -1 } still matches
        // guitar Standard tuning. The rest must be in stored (reversed) order and of equal length.
        var notes = midiNotes.Where(n => n >= 0).ToArray();
		Predicate<Tuning> isIdentical = tuning => tuning.MidiNotes.SequenceEqual(notes);
		// If several rows share the same notes, the first in table order wins. The fallback has an
		// empty Name and Attribute.None.
		return KnownTunings.FirstOrDefault(t => isIdentical(t))
            ?? new Tuning(GetInstrument(notes), string.Empty, notes);
	}

	public static Tuning GetStandardTuning(Instrument instrument)
	{
		Predicate<Tuning> isStandardTuningForInstrument = tuning
			=> (tuning.Attributes == Attribute.StandardTuning)
			&& (tuning.Instrument == instrument);
		// Single throws unless exactly one row matches, so an instrument with no StandardTuning
		// row, or with two, raises an exception.
		return KnownTunings.Single(t => isStandardTuningForInstrument(t));
	}

	public static string GetName(sbyte[] midiNotes)
	{
		var t = GetTuning(midiNotes);
		return t.Name;
	}

	public IEnumerable<float> Frequencies { get { return MidiNotes.Select(n => FrequencyScale.MidiNoteToHz(n)); } }

	public IEnumerable<int> NoteOctaves { get { return MidiNotes.Select(n => MidiUtilities.GetMidiNoteOctave(n)); } }

	/// <summary>
	/// The second argument is false only when Attributes equals FlatTuning exactly, and every name
	/// uses the English convention.
	/// </summary>
	public IEnumerable<string> NoteNames { get { return MidiNotes.Select(n => global::NoteNames.MidiNoteToNoteName(n, Attributes != Attribute.FlatTuning, global::NoteNames.Convention.English)); } }

	public string HumanReadableStrings(string delimiter = " ")
	{
		// Reversing restores the table's written order, so guitar standard lists the name for 40
		// first and for 64 last.
		return string.Join(delimiter, this.NoteNames.Reverse().ToArray());
	}
}
