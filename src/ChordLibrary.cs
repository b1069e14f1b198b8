/*
 * Maps chord names and MusicXML chord kinds to a chord type, and fits tab notes onto a stored
 * fingering for a chord. Guitar and soprano ukulele shapes are built fresh on every call, as
 * FretboardChord objects that hold a chord type, a root pitch class and one fret per string, where
 * a negative fret marks an unplayed string. ModifyChordFretsBasedOnTabFretHarmony takes the
 * harmony of a TabFrets, maps it to a ChordType and picks a shape. It first tries a shape with the
 * same root, then shifts a transposable shape up the neck to the target root. Reassign writes the
 * chosen frets and mute flags back onto the tab notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicXMLUtils.Structure;
using MusicScore;

/// <summary>
/// Colletion of knowledge about chords.
/// </summary>
public static class ChordLibrary {
	/// <summary>
	/// The explicit values start at -1 for None, so a chord kind that cannot be mapped is told
	/// apart from Major, which is 0.
	/// </summary>
	public enum ChordType {
		None                = -1,
		Major               = 0,
		Minor               = 1,
		Fifth               = 2,
		Seventh             = 3,
		MajorSeventh        = 4,
		MinorSeventh        = 5,
		SeventhSharp9       = 6,
		Sus4                = 7,
		Add9                = 8,
		Sus2                = 9,
		SeventhSus4         = 10,
		Seventh9            = 11,
		MajorFirstInversion = 12,
		MinorFirstInversion = 13,
		Augmented           = 14,
		Diminished          = 15,
		DiminishedSeventh   = 16,
		HalfDiminished      = 17,
		AugmentedSeventh    = 18,
		MinorMajor7th       = 19,
		MajorSixth          = 20,
		MinorSixth          = 21,
		MajorNinth          = 22,
		MinorNinth          = 23,
		Dominant11th        = 24,
		Major11th           = 25,
		Minor11th           = 26,
		Dominant13th        = 27,
		Major13th           = 28,
		Minor13th           = 29,
	}

	/// <summary>
	/// Returns the suffix written after the root note, so Major gives an empty string and an A
	/// minor seventh reads "A" + "m7". None, MajorFirstInversion, MinorFirstInversion and any value
	/// outside the enum all fall to the default and also give an empty string.
	/// </summary>
	public static string DisplayString(this ChordType aT) {
		switch (aT) {
			case ChordType.Major:              return string.Empty;
			case ChordType.Minor:              return "m";
			case ChordType.Fifth:              return "5";
			case ChordType.Seventh:            return "7";
			case ChordType.MajorSeventh:       return "maj7";
			case ChordType.MinorSeventh:       return "m7";
			case ChordType.SeventhSharp9:      return "7#9";
			case ChordType.Sus4:               return "sus4";
			case ChordType.Add9:               return "add9";
			case ChordType.Sus2:               return "sus2";
			case ChordType.SeventhSus4:        return "7sus4";
			case ChordType.Seventh9:           return "9";
			case ChordType.Augmented:          return "aug";
			case ChordType.Diminished:         return "dim";
			case ChordType.DiminishedSeventh:  return "dim7";
			case ChordType.HalfDiminished:     return "m7b5";
			case ChordType.AugmentedSeventh:   return "aug7";
			case ChordType.MinorMajor7th:      return "min(maj7)";
			case ChordType.MajorSixth:         return "6";
			case ChordType.MinorSixth:         return "m6";
			case ChordType.MajorNinth:         return "maj9";
			case ChordType.MinorNinth:         return "m9";
			case ChordType.Dominant11th:       return "11";
			case ChordType.Major11th:          return "maj11";
			case ChordType.Minor11th:          return "m11";
			case ChordType.Dominant13th:       return "13";
			case ChordType.Major13th:          return "maj13";
			case ChordType.Minor13th:          return "m13";
			default:                           return string.Empty;
		}
	}

	/// <summary>
	/// Returns -1 for null, empty or a first letter outside A to G; otherwise a pitch class from 0
	/// to 11 with C as 0.
	/// </summary>
	public static int GetPitchClassForChordName(string aChordName) {
		if (string.IsNullOrEmpty(aChordName)) return -1;

		int lResult;
		// Only the first character is upper-cased, so "a" and "A" both give 9, but the accidental
		// check below is case-sensitive and accepts only '#' and a lowercase 'b'.
		switch (char.ToUpper(aChordName[0])) {
			case ('C'): lResult = 0; break;
			case ('D'): lResult = 2; break;
			case ('E'): lResult = 4; break;
			case ('F'): lResult = 5; break;
			case ('G'): lResult = 7; break;
			case ('A'): lResult = 9; break;
			case ('B'): lResult = 11; break;
			default: return -1;
		}

		// Any other second character, such as the "m" in "Am", leaves the natural pitch unchanged
		// and the rest of the string is ignored.
		if (aChordName.Length > 1) {
			var lSecondChar = aChordName[1];
			switch (lSecondChar) {
				case ('#'): lResult = lResult + 1; break;
				case ('b'): lResult = lResult - 1; break;
			}
		}

		// An accidental moves the value at most one step outside 0..11, so one correction wraps it
		// back: "Cb" gives 0 - 1 = -1, then 11; "B#" gives 11 + 1 = 12, then 0.
		if (lResult < 0) lResult += 12;
		else if (lResult >= 12) lResult -= 12;

		return lResult;
	}

	/// <summary>
	/// Kinds with no case here give ChordType.None, which makes
	/// ModifyChordFretsBasedOnTabFretHarmony give up. Add9, SeventhSus4, SeventhSharp9 and both
	/// inversions are never produced by this mapping.
	/// </summary>
	public static ChordType MapChordKindToChordType(KindValue aValue) {
		switch (aValue) {
			case (KindValue.Major):             return ChordType.Major;
			case (KindValue.Minor):             return ChordType.Minor;
			case (KindValue.Power):             return ChordType.Fifth;
			case (KindValue.MajorSeventh):      return ChordType.MajorSeventh;
			case (KindValue.MinorSeventh):      return ChordType.MinorSeventh;
			case (KindValue.Dominant):          return ChordType.Seventh;
			case (KindValue.Augmented):         return ChordType.Augmented;
			case (KindValue.Diminished):        return ChordType.Diminished;
			case (KindValue.DiminishedSeventh): return ChordType.DiminishedSeventh;
			case (KindValue.HalfDiminished):    return ChordType.HalfDiminished;
			case (KindValue.AugmentedSeventh):  return ChordType.AugmentedSeventh;
			case (KindValue.MajorMinor):        return ChordType.MinorMajor7th;
			case (KindValue.MajorSixth):        return ChordType.MajorSixth;
			case (KindValue.MinorSixth):        return ChordType.MinorSixth;
			case (KindValue.DominantNinth):     return ChordType.Seventh9;
			case (KindValue.MajorNinth):        return ChordType.MajorNinth;
			case (KindValue.MinorNinth):        return ChordType.MinorNinth;
			case (KindValue.dominant11th):      return ChordType.Dominant11th;
			case (KindValue.major11th):         return ChordType.Major11th;
			case (KindValue.minor11th):         return ChordType.Minor11th;
			case (KindValue.dominant13th):      return ChordType.Dominant13th;
			case (KindValue.major13th):         return ChordType.Major13th;
			case (KindValue.minor13th):         return ChordType.Minor13th;
			case (KindValue.SuspendedFourth):   return ChordType.Sus4;
			case (KindValue.SuspendedSecond):   return ChordType.Sus2;
			default:                            return ChordType.None;
		}
	}

	/// <summary>
	/// One fingering: Frets[i] is the fret on string index i, the same index that
	/// IsValidFretAssignment and Reassign read from each tab note. A negative entry means the
	/// string is not played.
	/// </summary>
	public class FretboardChord {
		/// <summary>
		/// Frets is still null on entry, so a new array is always allocated and the caller's array
		/// is copied into it. Changing the caller's array later does not affect this chord.
		/// </summary>
		public FretboardChord(ChordType aType, PitchClass aPitchClass, int[] aFrets, bool aTransposable = true) {
			Type = aType;
			RootPitchClass = aPitchClass;
			Transposable = aTransposable;

			int lCount = aFrets.Length;
			if (Frets == null || lCount != Frets.Length) {
				Frets = new int[lCount];
			}
			Array.Copy(aFrets, Frets, lCount);

			// Recompute takes Min and Max over the played frets, and LINQ Min throws
			// InvalidOperationException on an empty sequence, so aFrets must hold at least one
			// non-negative entry.
			Recompute();
		}

		/// <summary>
		/// Copies through the main constructor, so the copy owns its own fret array and can be
		/// transposed without touching the prototype it came from.
		/// </summary>
		public FretboardChord(FretboardChord aCopy) : this(aCopy.Type, aCopy.RootPitchClass, aCopy.Frets, aCopy.Transposable) { ;}

		public ChordType Type { get; private set; }
		public PitchClass RootPitchClass { get; private set; }
		public int[] Frets { get; private set; }

		private int MinimumFret { set; get; }
		private int MaximumFret { set; get; }

		public bool Transposable { get; private set; }

		/// <summary>
		/// Shifts every played fret by the same amount and leaves negative (unplayed) entries as
		/// they are, then moves the root by the same number of semitones. For example, the A major
		/// shape 0,2,2,2,0,-1 moved by 3 becomes 3,5,5,5,3,-1.
		/// </summary>
		public void TransposeBySemitones(int aSemitones) {
			for (int i = 0, count = Frets.Length; i < count; ++i) {
				if (Frets[i] >= 0) Frets[i] += aSemitones;
			}

			Recompute();

			RootPitchClass = RootPitchClass.Add(aSemitones);
		}

		/// <summary>
		/// Must run after any change to Frets; see the constructor for the precondition that at
		/// least one fret is played.
		/// </summary>
		void Recompute() {
			MinimumFret = Frets.Where(x => x >= 0).Min();
			MaximumFret = Frets.Where(x => x >= 0).Max();
		}
	}

	/// <summary>
	/// Returns a new list on every call, so callers may transpose its entries in place without
	/// affecting later calls. Several shapes can share a type and root, and their order matters
	/// because ModifyChordFretsBasedOnTabFretHarmony tries only the first match for an exact root.
	/// </summary>
	public static List<FretboardChord> CreateDefaultGuitarChordPrototypes() {
		var lChords = new List<FretboardChord>();
		// Adds only six-entry shapes and marks them transposable; an array of any other length is
		// skipped without an error.
		Action<ChordType, PitchClass, int[]> lAdd = (aType, aPitch, aFrets) => {
			if (aFrets.Length == 6) lChords.Add(new FretboardChord(aType, aPitch, aFrets));
		};

		lAdd(ChordType.Major, PitchClass.C, new int[] { 0, 1, 0, 2, 3, -1 });
		lAdd(ChordType.Major, PitchClass.A, new int[] { 0, 2, 2, 2, 0, -1 });
		lAdd(ChordType.Major, PitchClass.E, new int[] { 0, 0, 1, 2, 2, 0 });
		lAdd(ChordType.Major, PitchClass.E, new int[] { -1, 0, 1, 2, 2, -1 });
		lAdd(ChordType.Major, PitchClass.E, new int[] { 0, 0, 1, 2, -1, -1 });
		lAdd(ChordType.Major, PitchClass.E, new int[] { -1, -1, 1, 2, 2, 0 });
		lAdd(ChordType.Major, PitchClass.D, new int[] { 2, 3, 2, 0, -1, -1 });
		// Added directly, without lAdd, so that this G major shape is stored as not transposable
		// and is used only for a G major chord itself.
		lChords.Add(new FretboardChord(ChordType.Major, PitchClass.G, new int[] { 3, 0, 0, 0, 2, 3 }, false));

		lAdd(ChordType.Minor, PitchClass.A, new int[] { 0, 1, 2, 2, 0, -1 });
		lAdd(ChordType.Minor, PitchClass.E, new int[] { 0, 0, 0, 2, 2, 0 });
		lAdd(ChordType.Minor, PitchClass.D, new int[] { 1, 3, 2, 0, -1, -1 });

		lAdd(ChordType.Fifth, PitchClass.A, new int[] { -1, -1, 2, 2, 0, -1 });
		lAdd(ChordType.Fifth, PitchClass.A, new int[] { -1, -1, -1, 2, 0, -1 });
		lAdd(ChordType.Fifth, PitchClass.E, new int[] { -1, -1, -1, 2, 2, 0 });
		lAdd(ChordType.Fifth, PitchClass.E, new int[] { -1, -1, -1, -1, 2, 0 });
		lAdd(ChordType.Fifth, PitchClass.D, new int[] { -1, 3, 2, 0, -1, -1 });
		lAdd(ChordType.Fifth, PitchClass.D, new int[] { -1, -1, 2, 0, -1, -1 });
		lAdd(ChordType.Fifth, PitchClass.G, new int[] { 3, 3, 0, -1, -1, -1 });
		lAdd(ChordType.Fifth, PitchClass.G, new int[] { -1, 3, 0, -1, -1, -1 });
		lAdd(ChordType.Fifth, PitchClass.B, new int[] { 2, 0, -1, -1, -1, -1 });

		lAdd(ChordType.Seventh, PitchClass.B, new int[] { -1, 0, 2, 1, 2, -1 });
		lAdd(ChordType.Seventh, PitchClass.A, new int[] { 0, 2, 0, 2, 0, -1 });
		lAdd(ChordType.Seventh, PitchClass.E, new int[] { 0, 0, 1, 0, 2, 0 });
		lAdd(ChordType.Seventh, PitchClass.D, new int[] { 2, 1, 2, 0, -1, -1 });

		lAdd(ChordType.MajorSeventh, PitchClass.C, new int[] { 0, 0, 0, 2, 3, -1 });
		lAdd(ChordType.MajorSeventh, PitchClass.A, new int[] { 0, 2, 1, 2, 0, -1 });
		lAdd(ChordType.MajorSeventh, PitchClass.E, new int[] { -1, 0, 1, 1, -1, 0 });
		lAdd(ChordType.MajorSeventh, PitchClass.D, new int[] { 2, 2, 2, 0, -1, -1 });
		lAdd(ChordType.MajorSeventh, PitchClass.F, new int[] { 0, 1, 2, 3, -1, -1 });

		lAdd(ChordType.MinorSeventh, PitchClass.A, new int[] { 0, 1, 0, 2, 0, -1 });
		lAdd(ChordType.MinorSeventh, PitchClass.E, new int[] { 0, 0, 0, 0, 2, 0 });
		lAdd(ChordType.MinorSeventh, PitchClass.D, new int[] { 1, 1, 2, 0, -1, -1 });

		lAdd(ChordType.Sus4, PitchClass.A, new int[] { 0, 3, 2, 2, 0, -1 });
		lAdd(ChordType.Sus4, PitchClass.E, new int[] { 0, 0, 2, 2, 2, 0 });
		lAdd(ChordType.Sus4, PitchClass.D, new int[] { 3, 3, 2, 0, -1, -1 });

		lAdd(ChordType.Add9, PitchClass.C, new int[] { 0, 3, 0, 2, 3, -1 });
		lAdd(ChordType.Add9, PitchClass.E, new int[] { 2, 0, 1, 2, -1, -1 });

		lAdd(ChordType.Sus2, PitchClass.A, new int[] { 0, 0, 2, 2, 0, -1 });
		lAdd(ChordType.Sus2, PitchClass.D, new int[] { 0, 3, 2, 0, -1, -1 });

		lAdd(ChordType.SeventhSus4, PitchClass.A, new int[] { 0, 3, 0, 2, 0, -1 });
		lAdd(ChordType.SeventhSus4, PitchClass.E, new int[] { 0, 0, 2, 0, 2, 0 });
		lAdd(ChordType.SeventhSus4, PitchClass.D, new int[] { 3, 1, 2, 0, -1, -1 });

		lAdd(ChordType.Augmented, PitchClass.G, new int[] { -1, 0, 0, 1, 2, 3 });
		lAdd(ChordType.Augmented, PitchClass.B, new int[] { -1, 0, 0, 1, 2, -1 });
		lAdd(ChordType.Augmented, PitchClass.E, new int[] { 0, 1, 1, 2, -1, -1 });

		lAdd(ChordType.Diminished, PitchClass.A, new int[] { -1, 1, 2, 1, 0, -1 });
		lAdd(ChordType.Diminished, PitchClass.E, new int[] { 0, 2, 0, 2, -1, -1 });

		// The same shape is listed under four roots three semitones apart (A#, C#, E, G), so a
		// matching root is found without transposing. The next group does the same for D, F, G#
		// and B.
		lAdd(ChordType.DiminishedSeventh, PitchClass.ASharp, new int[] { -1, 2, 0, 2, 1, -1 });
		lAdd(ChordType.DiminishedSeventh, PitchClass.CSharp, new int[] { -1, 2, 0, 2, 1, -1 });
		lAdd(ChordType.DiminishedSeventh, PitchClass.E, new int[] { -1, 2, 0, 2, 1, -1 });
		lAdd(ChordType.DiminishedSeventh, PitchClass.G, new int[] { -1, 2, 0, 2, 1, -1 });
		lAdd(ChordType.DiminishedSeventh, PitchClass.D, new int[] { 1, 0, 1, 0, -1, -1 });
		lAdd(ChordType.DiminishedSeventh, PitchClass.F, new int[] { 1, 0, 1, 0, -1, -1 });
		lAdd(ChordType.DiminishedSeventh, PitchClass.GSharp, new int[] { 1, 0, 1, 0, -1, -1 });
		lAdd(ChordType.DiminishedSeventh, PitchClass.B, new int[] { 1, 0, 1, 0, -1, -1 });

		lAdd(ChordType.HalfDiminished, PitchClass.D, new int[] { 1, 1, 1, 0, -1, -1 });
		lAdd(ChordType.HalfDiminished, PitchClass.A, new int[] { -1, 1, 0, 1, 0, -1 });

		lAdd(ChordType.AugmentedSeventh, PitchClass.D, new int[] { 2, 1, 3, 0, -1, -1 });
		lAdd(ChordType.AugmentedSeventh, PitchClass.A, new int[] { 1, 2, 0, 3, 0, -1 });

		lAdd(ChordType.MinorMajor7th, PitchClass.A, new int[] { 0, 1, 1, 2, 0, -1 });
		lAdd(ChordType.MinorMajor7th, PitchClass.D, new int[] { 1, 2, 2, 0, -1, -1 });

		lAdd(ChordType.MajorSixth, PitchClass.A, new int[] { 2, 2, 2, 2, 0, -1 });
		lAdd(ChordType.MajorSixth, PitchClass.B, new int[] { -1, 0, 1, 1, 2, -1 });

		lAdd(ChordType.MinorSixth, PitchClass.D, new int[] { 1, 0, 2, 0, -1, -1 });
		lAdd(ChordType.MinorSixth, PitchClass.F, new int[] { -1, 1, 1, 0, -1, 1 });

		lAdd(ChordType.Seventh9, PitchClass.ASharp, new int[] { 1, 1, 1, 0, 1, -1 });
		lAdd(ChordType.MajorNinth, PitchClass.ASharp, new int[] { 1, 1, 2, 0, 1, -1 });
		lAdd(ChordType.MajorNinth, PitchClass.F, new int[] { -1, 1, 0, 2, 0, 1 });
		lAdd(ChordType.MinorNinth, PitchClass.B, new int[] { -1, 2, 2, 0, 2, -1 });

		lAdd(ChordType.Dominant11th, PitchClass.B, new int[] { 0, 2, 2, -1, 2, -1 });
		lAdd(ChordType.Major11th, PitchClass.B, new int[] { 0, 2, 3, -1, 2, -1 });
		lAdd(ChordType.Minor11th, PitchClass.B, new int[] { 0, 3, 2, -1, 2, -1 });

		lAdd(ChordType.Dominant13th, PitchClass.ASharp, new int[] { 3, 1, 1, 0, 1, -1 });
		lAdd(ChordType.Major13th, PitchClass.A, new int[] { 2, 2, 1, -1, 0, -1 });
		lAdd(ChordType.Minor13th, PitchClass.A, new int[] { 2, 1, 0, -1, 0, -1 });

		lAdd(ChordType.MajorFirstInversion, PitchClass.C, new int[] { 0, 1, 0, -1, -1, 0 });
		lAdd(ChordType.MajorFirstInversion, PitchClass.C, new int[] { 0, 1, 0, 2, -1, -1 });
		lAdd(ChordType.MajorFirstInversion, PitchClass.G, new int[] { -1, 3, 0, 0, 2, -1 });

		lAdd(ChordType.SeventhSharp9, PitchClass.ASharp, new int[] { -1, 2, 1, 0, 1, -1 });
		lAdd(ChordType.SeventhSharp9, PitchClass.DSharp, new int[] { 2, 2, 0, 1, -1, -1 });

		return lChords;
	}

	/// <summary>
	/// Same scheme as the guitar list, but with four entries per shape; a fresh list is returned on
	/// every call.
	/// </summary>
	public static List<FretboardChord> CreateDefaultSopranoUkuleleChordPrototypes() {
		var lChords = new List<FretboardChord>();
		
		// Adds only four-entry shapes, all marked transposable.
		Action<ChordType, PitchClass, int[]> lAdd = (aType, aPitch, aFrets) => {
			if (aFrets.Length == 4) lChords.Add(new FretboardChord(aType, aPitch, aFrets));
		};

		lAdd(ChordType.Major, PitchClass.C, new int[] { 3, 0, 0, 0 });
		// The D, F and G major shapes with all four strings played are added directly as not
		// transposable. The D and F shapes are each followed by a transposable variant with the
		// last string unplayed, which can serve other roots.
		lChords.Add(new FretboardChord(ChordType.Major, PitchClass.D, new int[] { 0, 2, 2, 2 },false));
		lAdd(ChordType.Major, PitchClass.D, new int[] { 0, 2, 2, -1 });
		lChords.Add(new FretboardChord(ChordType.Major, PitchClass.F, new int[] { 0, 1, 0, 2 }, false));
		lAdd(ChordType.Major, PitchClass.F, new int[] { 0, 1, 0, -1 });
		lChords.Add(new FretboardChord(ChordType.Major, PitchClass.G, new int[] { 2, 3, 2, 0 }, false));
		lAdd(ChordType.Major, PitchClass.A, new int[] { 0, 0, 1, 2 });

		lAdd(ChordType.Minor, PitchClass.A, new int[] { 0, 0, 0, 2 });
		lAdd(ChordType.Minor, PitchClass.D, new int[] { 0, 1, 2, 2 });
		lAdd(ChordType.Minor, PitchClass.FSharp, new int[] { 0, 2, 1, -1 });
		
		lAdd(ChordType.Fifth, PitchClass.E, new int[] { 2, 0, -1, -1 });
		lAdd(ChordType.Fifth, PitchClass.C, new int[] { -1, 3, 0, -1 });
		lAdd(ChordType.Fifth, PitchClass.C, new int[] { -1, -1, 0, 0 });
		lAdd(ChordType.Fifth, PitchClass.F, new int[] { -1, 1, 0, -1 });
		lAdd(ChordType.Fifth, PitchClass.E, new int[] { 2, 0, -1, -1 });

		lAdd(ChordType.Seventh, PitchClass.C, new int[] { 1, 0, 0, 0 });
		lAdd(ChordType.Seventh, PitchClass.D, new int[] { 3, 2, 2, 2 });
		lAdd(ChordType.Seventh, PitchClass.E, new int[] { 2, 0, 2, 1 });
		lAdd(ChordType.Seventh, PitchClass.F, new int[] { 0, 1, 3, 2 });
		lAdd(ChordType.Seventh, PitchClass.G, new int[] { 2, 1, 2, 0 });
		lAdd(ChordType.Seventh, PitchClass.ASharp, new int[] { 1, 1, 2, 1 });
		lAdd(ChordType.Seventh, PitchClass.A, new int[] { 0, 0, 1, 0 });

		lAdd(ChordType.MinorSeventh, PitchClass.C, new int[] { 3, 3, 3, 3 });
		lAdd(ChordType.MinorSeventh, PitchClass.D, new int[] { 3, 1, 2, 2 });
		lAdd(ChordType.MinorSeventh, PitchClass.E, new int[] { 2, 0, 2, 0 });
		lAdd(ChordType.MinorSeventh, PitchClass.G, new int[] { 1, 1, 2, 0 });
		lAdd(ChordType.MinorSeventh, PitchClass.A, new int[] { 0, 0, 0, 0 });

		lAdd(ChordType.MajorSeventh, PitchClass.C, new int[] { 2, 0, 0, 0 });
		lAdd(ChordType.MajorSeventh, PitchClass.D, new int[] { 4, 2, 2, 2 });
		lAdd(ChordType.MajorSeventh, PitchClass.E, new int[] { 2, 0, 3, 1 });
		lAdd(ChordType.MajorSeventh, PitchClass.G, new int[] { 2, 2, 2, 0 });
		lAdd(ChordType.MajorSeventh, PitchClass.A, new int[] { 0, 0, 1, 1 });
		lAdd(ChordType.MajorSeventh, PitchClass.B, new int[] { 2, 2, 3, 3 });

		lAdd(ChordType.Sus4, PitchClass.G, new int[] { 3, 3, 2, 0 });
		lAdd(ChordType.Sus4, PitchClass.A, new int[] { 0, 0, 2, 2 });
		lAdd(ChordType.Sus4, PitchClass.C, new int[] { 3, 1, 0, 0 });

		lAdd(ChordType.Augmented, PitchClass.A, new int[] { 0, 1, 1, 2 });
		// The A, C# and F augmented entries use one shape, since those roots lie four semitones
		// apart.
		lAdd(ChordType.Augmented, PitchClass.CSharp, new int[] { 0, 1, 1, 2 });
		lAdd(ChordType.Augmented, PitchClass.F, new int[] { 0, 1, 1, 2 });

		lAdd(ChordType.Diminished, PitchClass.DSharp, new int[] { 0, 2, 3, -1 });

		lAdd(ChordType.DiminishedSeventh, PitchClass.G, new int[] { 1, 0, 1, 0 });
		lAdd(ChordType.DiminishedSeventh, PitchClass.CSharp, new int[] { 1, 0, 1, 0 });
		lAdd(ChordType.DiminishedSeventh, PitchClass.E, new int[] { 1, 0, 1, 0 });
		lAdd(ChordType.DiminishedSeventh, PitchClass.ASharp, new int[] { 1, 0, 1, 0 });

		lAdd(ChordType.HalfDiminished, PitchClass.G, new int[] { 1, 1, 1, 0 });

		lAdd(ChordType.AugmentedSeventh, PitchClass.C, new int[] { 1, 0, 0, 1 });

		lAdd(ChordType.MinorMajor7th, PitchClass.G, new int[] { 1, 2, 2, 0 });

		lAdd(ChordType.MajorSixth, PitchClass.G, new int[] { 2, 0, 2, 0 });

		lAdd(ChordType.MinorSixth, PitchClass.G, new int[] { 1, 0, 2, 0 });

		lAdd(ChordType.Seventh9, PitchClass.GSharp, new int[] { 1, 2, 0, 1 });
		lAdd(ChordType.MajorNinth, PitchClass.GSharp, new int[] { 1, 3, 0, 1 });
		lAdd(ChordType.Seventh9, PitchClass.GSharp, new int[] { 2, 3, 0, 2 });

		lAdd(ChordType.Dominant11th, PitchClass.C, new int[] { 1, 1, 0, 0 });
		lAdd(ChordType.Major11th, PitchClass.E, new int[] { 0, 2, 3, 4 });
		lAdd(ChordType.Minor11th, PitchClass.E, new int[] { 0, 3, 2, -1 });

		lAdd(ChordType.Dominant13th, PitchClass.C, new int[] { 0, 0, 0, 3 });
		lAdd(ChordType.Major13th, PitchClass.CSharp, new int[] { 1, 1, 0, -1 });
		lAdd(ChordType.Minor13th, PitchClass.D, new int[] { 2, 1, 0, -1 });


		return lChords;
	}

	/// <summary>
	/// Scans the shapes in list order and returns a transposed copy of the first one whose pattern
	/// matches aFrets, or null if none does. The prototypes in aAvailableChords are never modified.
	/// </summary>
	public static FretboardChord FindFretboardChordForFrets(IList<int> aFrets, List<FretboardChord> aAvailableChords) {
		for (int i = 0, count = aAvailableChords.Count; i < count; ++i) {
			var lChord = aAvailableChords[i];
			var lDistance = GetJointSemitoneDistanceBetweenFrets(aFrets, lChord.Frets);
			if (lDistance == null) continue;

			// The default range used by the distance call already rejects negative shifts, so a
			// shape is only ever moved up. A shift of 0 is accepted for any shape, but a positive
			// shift only for a transposable one. Example: frets 2,3,2,4,5,-1 against C major
			// 0,1,0,2,3,-1 give a distance of 2, so the result is the C major copy moved to root C
			// plus 2 semitones.
			if ((lDistance.Value == 0) || (lChord.Transposable && (lDistance.Value > 0))) {
				var lTransposedChord = new FretboardChord(lChord);
				lTransposedChord.TransposeBySemitones(lDistance.Value);
				return lTransposedChord;
			}
		}
		return null;
	}

	/// <summary>
	/// Computes a distance in semitones between two chords.
	/// A positive number indicates that chord <paramref name="aChordFrets"/> is higher on the fret board than chord <paramref name="aOtherFrets"/>.
	/// If the two chords do not follow the same fingering pattern, null is returned.
	/// </summary>
	/// <param name="aChordFrets">The chord frets to compare.</param>
	/// <param name="aOtherFrets">The other chord frets to compare.</param>
	/// <returns>The number of semitones between the chords, or null if they don't follow the same pattern.</returns>
	public static int? GetJointSemitoneDistanceBetweenFrets(IList<int> aChordFrets, IList<int> aOtherFrets, int aAcceptableFretDifferenceMin = 0, int aAcceptableFretDifferenceMax = 12) {
		// Lists of different length can never share a pattern.
		if (aChordFrets.Count != aOtherFrets.Count) return null;

		// Stays null until the first string that is played in both lists; if every string is
		// unplayed in both, null is returned, not 0.
		int? lRetVal = null;
		for (int i = 0, count = aOtherFrets.Count; i < count; ++i) {
			var lRefFret = aOtherFrets[i];
			var lCompFret = aChordFrets[i];
			bool lRefConsidered = lRefFret >= 0;
			bool lCompConsidered = lCompFret >= 0;
			// A string played in one list and unplayed in the other breaks the pattern.
			if (lRefConsidered != lCompConsidered) return null;
			if (!lCompConsidered) continue;
			int lDistance = aChordFrets[i] - aOtherFrets[i];
			// With the defaults, every per-string offset must lie in 0..12. Example: 3,5,5,5,3,-1
			// against 0,2,2,2,0,-1 gives 3 on every played string, so the result is 3.
			if (lDistance < aAcceptableFretDifferenceMin || lDistance > aAcceptableFretDifferenceMax) return null;
			// The first played string fixes the shift; every later played string must show exactly
			// the same offset or the result is null.
			if (!lRetVal.HasValue) lRetVal = lDistance;
			else if (lRetVal != lDistance || !lRetVal.HasValue) return null;
		}

		return lRetVal;
	}

	/// <summary>
	/// Any tuning with six or more open strings is treated as a guitar, and any with fewer as a
	/// soprano ukulele, which selects the prototype list used.
	/// </summary>
	static Instrument GetInstrument(StringTuning aTuning) {
		return aTuning.OpenStringMidiNotes.Length >= 6 ? Instrument.Guitar : Instrument.SopranoUkulele;
	}

	/// <summary>
	/// Counts tab notes that fall on a string the shape plays; notes on strings beyond the shape's
	/// length or on its unplayed strings do not count. Two notes on the same string are counted
	/// twice.
	/// </summary>
	static bool IsValidFretAssignment(FretboardChord aChord, TabFrets aTabFrets, int aMinimumUsedStrings = 1) {
		int lUsedStrings = 0;
		foreach (var n in aTabFrets.Notes) {
			int lStringIndex = n.StringAndFret.StringIndex;
			if (aChord.Frets.Length > lStringIndex && aChord.Frets[lStringIndex] >= 0) ++lUsedStrings;
		}
		return lUsedStrings >= aMinimumUsedStrings;
	}

	/// <summary>
	/// Given a tab chord, this method attempts to place notes on the fretboard to accommodate for the tab chord.
	/// </summary>
	/// <returns><c>true</c> if a matching placement was found and the fret and note settings were modified, <c>false</c> otherwise.</returns>
	public static bool ModifyChordFretsBasedOnTabFretHarmony(TabFrets aTabFrets, StringTuning aTuning) {
		// Determine the instrument type
		Instrument lInstrument = GetInstrument(aTuning);
		// Determine the chord intended
		PitchClass lTargetPitchClass = aTabFrets.Harmony.Root.GetPitchClass();
		// The root pitch class comes from the harmony's root, and the chord type from its MusicXML
		// kind. An unmappable kind ends the search before any note is changed.
		var lTargetChordType = MapChordKindToChordType(aTabFrets.Harmony.ChordType);
		if (lTargetChordType == ChordType.None) return false;

		// Get all chord shapes
		var lChords = lInstrument == Instrument.SopranoUkulele ? CreateDefaultSopranoUkuleleChordPrototypes() : CreateDefaultGuitarChordPrototypes();
		// Shapes stored at the target root, in prototype order; these need no transposing.
		List<FretboardChord> lCandidates = lChords.Where(c => c.Type == lTargetChordType && c.RootPitchClass == lTargetPitchClass).ToList();

		// If the root note matches, don't transpose
		if(lCandidates.Count > 0) {
			// Only the first exact-root shape is tried. If fewer than two of the tab's notes land
			// on strings it plays, the method moves on to transposing, not to the next exact-root
			// shape.
			var lFinalFrets = lCandidates[0];
			if (IsValidFretAssignment(lFinalFrets, aTabFrets, 2)) {
				Reassign(aTabFrets, lFinalFrets.Frets);
				return true;
			}
		}

		// We don't have a placement; transpose
		List<FretboardChord> lTransposables = lChords.Where(c => c.Type == lTargetChordType && c.Transposable && c.RootPitchClass != lTargetPitchClass).ToList();
		// Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
		// Transposing moves only frets, so checking the untransposed shape's played strings gives
		// the same answer as checking the moved shape.
		for (int i = lTransposables.Count - 1; i >= 0; --i) {
			var lChord = lTransposables[i];
			if (!IsValidFretAssignment(lChord, aTabFrets, 2)) lTransposables.RemoveAt(i);
		}

		// When nothing qualifies, the tab notes are left untouched and false is returned.
		if (lTransposables.Count <= 0) return false;

		// Get the transposables based on the distance to the target pitch
		var lFinalChord = GetTransposablesBasedOnDistance(lTransposables, lTargetPitchClass);

		// We have a transposed chord which fits the bill; apply it!
		Reassign(aTabFrets, lFinalChord.Frets);
		return true;
	}

	/// <summary>
	/// Filters and transposes a given list of chords based on their distance to a given pitch.
	/// </summary>
	private static FretboardChord GetTransposablesBasedOnDistance(List<FretboardChord> lTransposables, PitchClass lTargetPitchClass) {

		// The caller passes a non-empty list; Min below would throw on an empty one.
		List<FretboardChord> lFinalCandidates = new List<FretboardChord>();

		// Calculate shortest pitch distance for all tranposable chords 
		int[] lTransposeSteps = new int[lTransposables.Count];

		// For each shape, finds how many semitones upward (0 to 11, wrapping at 12) move its root
		// onto the target. Example: root E to target G needs 3 steps, since (4 + 3) % 12 = 7; root
		// A to target C also needs 3, since (9 + 3) % 12 = 0.
		for (int i = 0; i < lTransposables.Count; i++) {

			// Count Semitone Steps to Target Pitch
			int lTransSteps = 0;

			// Up to 12 steps
			for (int lPitchStep = 0; lPitchStep < 12; lPitchStep++) {
				// Check if base pitch matches target pitch
				if ((((int)lTransposables[i].RootPitchClass) + lPitchStep) % 12 == (int)lTargetPitchClass) {
					// Positive transposing, set lTransSteps for chord i
					lTransSteps = lPitchStep;
					break;
				}
			}

			// Stays 0 if no step count in 0..11 lands on the target.
			lTransposeSteps[i] = lTransSteps;
		}

		// Find lowest positive step count
		int lShortestStep = lTransposeSteps.Min();

		// Filter for shortest distance
		for (int i = 0; i < lTransposeSteps.Length; i++) {
			// Keeps every shape that needs the fewest upward semitones, so the result sits as low
			// on the neck as the shapes allow.
			if (lTransposeSteps[i] == lShortestStep)
				lFinalCandidates.Add(lTransposables[i]);
		}

		// If we have multiple Candidates with same shortest distance, get the one with most notes placed
		lFinalCandidates = lFinalCandidates.OrderByDescending(c => c.Frets.Count(IsUsedFret)).ToList();

		// Pick first candidate after sorting
		FretboardChord lBestTransposable = lFinalCandidates[0];

		// Transpose
		lBestTransposable.TransposeBySemitones(lShortestStep);

		return lBestTransposable;
	}

	/// <summary>
	/// Same rule as everywhere in this file: only a non-negative fret is played.
	/// </summary>
	private static bool IsUsedFret(int aFret) => aFret >= 0;

	/// <summary>
	/// Reassigns all notes in aTabFrets to the frets in the given chord.
	/// </summary>
	private static void Reassign(TabFrets aTabFrets, IList<int> aFrets) {
		// Assign the frets accordingly
		foreach (var n in aTabFrets.Notes) {
			// Strings whose shape entry is negative are written as fret 0 and flagged muted, so
			// muting alone decides silence. Notes on strings beyond the shape's length are
			// treated the same way.
			if (aFrets.Count <= n.StringAndFret.StringIndex || !IsUsedFret(aFrets[n.StringAndFret.StringIndex])) {
				n.StringAndFret.Fret = 0;
				n.StringAndFret.IsMuted = true;
				continue;
			}
			// Played strings take the shape's fret, and the mute flag is cleared so that a note
			// muted by an earlier assignment sounds again.
			n.StringAndFret.Fret = aFrets[n.StringAndFret.StringIndex];
			n.StringAndFret.IsMuted = false;
		}
	}
}
