/*
 * Extension helpers for reading and building MusicXML object trees, where many elements keep their
 * children in two parallel arrays, `ItemsElementName` for the tags and `Items` for the values. The
 * generic `GetItems` picks values out by tag, and most readers here (pitch, duration, ties,
 * technicals, fingerings, string and fret, key, time) are built on it. Other methods turn raw
 * elements into score values such as tempo, key signature, string tuning and fractions, or change
 * notes in place by adding ties, notations, dots, beams and stems. The class keeps no state of its
 * own, and most readers are lazy `IEnumerable` queries that run only when they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MusicXMLUtils.Structure;

namespace MusicScore {
	public static class MusicXmlExtensions {

		/// <summary>
		/// Walks the tag array by index and yields the `Items` entry at the same index wherever the
		/// tag equals `name`, so `Items` must be at least as long as `ItemsElementName`. A null
		/// holder or tag array yields nothing. Because this is an iterator, the null check runs
		/// only when the result is enumerated.
		/// </summary>
		public static IEnumerable<object> GetItems<T>( this ItemHolder<T> holder , T name )
		{
			if (holder?.ItemsElementName != null) {
				for (int i = 0; i < holder.ItemsElementName.Length; i++) {
					if (EqualityComparer<T>.Default.Equals (holder.ItemsElementName [i], name)) {
						yield return holder.Items [i];
					}
				}
			}
		}
		public static IEnumerable<object> GetNotationItems( this MusicXMLUtils.Structure.Note  note )
		{
			if (note?.Notations == null) {
				return Enumerable.Empty<object> ();
			} else {
				// Flattens the `Items` of every `Notations` element into one sequence, and a null
				// `Notations` entry or null item list adds nothing.
				return note.Notations.SelectMany (n => n?.Items ?? new List<object> ());
			}
		}
		public static IEnumerable<Technical> GetTechnicals( this MusicXMLUtils.Structure.Note  note )
		{
			return note.GetNotationItems ().OfType<Technical> ();
		}
		public static IEnumerable<MusicXMLUtils.Structure.Fingering> GetFingerings( this MusicXMLUtils.Structure.Note  note )
		{
			// Goes from note to technical elements, then to their fingering-tagged items, and
			// keeps only those that really are `Fingering` objects.
			return note.GetTechnicals ().SelectMany(t => t.GetItems(TechnicalItem.Fingering)).OfType<MusicXMLUtils.Structure.Fingering>();
		}

		public static Connection HammerOn( this MusicXMLUtils.Structure.Note  note )
		{
			return note.Connect (TechnicalItem.HammerOn);
		}

		public static Connection PullOff( this MusicXMLUtils.Structure.Note  note )
		{
			return note.Connect (TechnicalItem.PullOff);
		}

		private static Connection Connect( this MusicXMLUtils.Structure.Note  note , TechnicalItem item )
		{
			// Collects the hammer-on or pull-off entries under the given tag from all technical
			// elements and hands their start/stop types to `ToConnection`.
			return note.GetTechnicals ()
				.SelectMany(t => t.GetItems(item))
				.OfType<HammerOnPullOff> ()
				.Select(t => t.Type)
				.ToConnection ();
		}

		public static Connection Slide( this MusicXMLUtils.Structure.Note  note )
		{
			return note.GetNotationItems ().OfType<Slide> ().Select (s => s.Type).ToConnection ();
		}

		public static Grace Grace( this MusicXMLUtils.Structure.Note  note )
		{
			return note.GetItems (NoteItem.Grace).OfType<Grace> ().FirstOrDefault ();
		}

		public static IEnumerable<MusicXMLUtils.Structure.Bend> GetBends( this MusicXMLUtils.Structure.Note  note )
		{
			return note.GetTechnicals ().SelectMany(t => t.GetItems(TechnicalItem.Bend)).OfType<MusicXMLUtils.Structure.Bend> ();
		}

		public static MusicXMLUtils.Structure.Note AddTie( this MusicXMLUtils.Structure.Note  note , StartStop type )
		{
			// Writes the tie twice, as a note-level `Tie` item and as a `Tied` notation. `Start`
			// becomes `Start`, and any other value becomes `Stop`.
			note.AddItem (NoteItem.Tie, new MusicXMLUtils.Structure.Tie { Type = type });
			note.AddNotationItem (new Tied { Type = type == StartStop.Start ? StartStopContinue.Start : StartStopContinue.Stop });
			return note;
		}

		public static IEnumerable<object> GetItems<T>( this IEnumerable<ItemHolder<T>> holders , T name )
		{
			// A null sequence of holders gives an empty result, but a null holder inside the
			// sequence is handled by the single-holder overload.
			return holders?.SelectMany (h => h.GetItems (name)) ?? Enumerable.Empty<object>();
		}

		public static IEnumerable<FormattedText> GetTextDirections( this IEnumerable<ItemHolder<DirectionTypeItem>> holders )
		{
			return holders.GetItems ( DirectionTypeItem.Words ).OfType<FormattedText> ();
		}

		public static IEnumerable<Metronome> GetMetronomes( this IEnumerable<ItemHolder<DirectionTypeItem>> holders )
		{
			return holders.GetItems ( DirectionTypeItem.Metronome ).OfType<Metronome> ();
		}

		public static IEnumerable<OctaveShift> GetOctaveShifts( this IEnumerable<ItemHolder<DirectionTypeItem>> holders )
		{
			return holders.GetItems ( DirectionTypeItem.OctaveShift ).OfType<OctaveShift> ();
		}

		public static string GetRehearsalMark( this IEnumerable<ItemHolder<DirectionTypeItem>> holders )
		{
			// Returns the first rehearsal text with surrounding whitespace trimmed, or null if
			// there is none or its value is null.
			return holders.GetItems ( DirectionTypeItem.Rehearsal ).OfType<FormattedText> ().FirstOrDefault()?.Value?.Trim();
		}

		public static int? ToInt (this string str) {
			int parsed;
			// Returns null for null, empty, non-numeric or out-of-range text, so "12" gives 12 and
			// "x" gives null.
			return int.TryParse(str, out parsed) ? parsed : (int?)null;
		}

		private static float? ToFloat (this string str) {
			float parsed;
			// `float.TryParse` without a culture argument uses the current culture, so the decimal
			// separator it accepts depends on the machine.
			return float.TryParse(str, out parsed) ? parsed : (float?)null;
		}

		private static int? GetIntItem(this Time  time , TimeItem name )
		{
			// Only string-valued items count, and the first one wins, so a missing or non-numeric
			// beats value gives null.
			return time.GetItems (name).OfType<string> ().FirstOrDefault()?.ToInt();
		}

		public static int? GetBeats( this Time  time )
		{
			return time.GetIntItem (TimeItem.Beats);
		}

		public static int? GetBeatType( this Time  time )
		{
			return time.GetIntItem (TimeItem.BeatType);
		}

		public static ScorePart GetScorePart( this MusicXMLUtils.ScorePartwise doc , string id )
		{
			// `First` throws `InvalidOperationException` when no part has the given id.
			return doc.PartList.Items.OfType<ScorePart> ().First (p => p.Id == id);
		}

		public static IEnumerable<Attributes> GetAttributes( this ScorePartwisePartMeasure mes ) {
			return mes.Items.OfType<Attributes> ();
		}

		public static MusicXMLUtils.Structure.Root ToRoot( this Pitch  pitch )
		{
			return new MusicXMLUtils.Structure.Root (pitch.Step, pitch.Alter);
		}

		public static PitchClass GetPitchClass( this MusicXMLUtils.Structure.Root  root )
		{
			return root.ToPitch ().GetPitchClass ();
		}

		private static int ToStaffIndex(this string  staff )
		{
			// Turns a 1-based staff number in text into a 0-based index. Null or unparsable text
			// counts as staff 1, so "2" gives 1, null gives 0 and "0" gives -1.
			return (staff?.ToInt () ?? 1) - 1;
		}

		public static int StaffIndex( this MusicXMLUtils.Structure.Harmony h )
		{
			return h.Staff.ToStaffIndex ();
		}

		public static int StaffIndex( this Direction d )
		{
			return d.Staff.ToStaffIndex ();
		}

		public static int StaffIndex( this Clef clef )
		{
			return clef.Number.ToStaffIndex ();
		}

		public static int StaffIndex( this Key key )
		{
			return key.Number.ToStaffIndex();
		}

		public static int StaffIndex( this MusicXMLUtils.Structure.Note  note )
		{
			return note.Staff.ToStaffIndex ();
		}

		public static int Voice( this MusicXMLUtils.Structure.Note  note )
		{
			// Unlike the staff index, the voice stays 1-based, and a null note, a missing voice or
			// an unparsable voice all give 1.
			return note?.Voice?.ToInt () ?? 1;
		}

		public static void SetDivisions( this Attributes  attr , int divisions )
		{
			// `XmlSerializer` writes a value type only when its matching `Specified` flag is true,
			// so both fields must be set together.
			attr.Divisions = divisions;
			attr.DivisionsSpecified = true;
		}

		public static IEnumerable<int> AdvancingTicks( this ScorePartwisePartMeasure mes ) {
			// Yields one value per measure item, except notes marked as chord members, because
			// they share the onset of the note before them. Non-note items yield 0, and a note
			// without a duration that is not a grace note makes `Duration` throw during
			// enumeration.
			foreach (var item in mes.Items) {
				var note = item as MusicXMLUtils.Structure.Note;
				if( note?.GetItems(NoteItem.Chord).Any() ?? false ) {
					continue;
				}
				yield return note?.Duration() ?? 0;
			}
		}

		public static void SetNotationDuration (this MusicXMLUtils.Structure.Note note, NotationDuration duration) {
			if(duration == null) {
				// The argument name is passed as the message text, not as the parameter name.
				throw new ArgumentException("duration");
			}
			note.Type = new NoteType { Value = duration.Type };
			note.TimeModification = duration.Modification;
			// Adds one `EmptyPlacement` per dot, so 2 dots give a two-entry array. With 0 dots any
			// existing `Dot` array is left as it was.
			if (duration.Dots > 0)
			{
				// http://usermanuals.musicxml.com/MusicXML/Content/EL-MusicXML-dot.htm
				note.Dot = Enumerable.Range (0, duration.Dots).Select (_ => new EmptyPlacement()).ToArray ();
			}
		}

		/// <summary>
		/// Always appends to the first `Notations` element, creating the list, the element or its
		/// item list only when they are missing.
		/// </summary>
		public static void AddNotationItem( this MusicXMLUtils.Structure.Note note , Object o ) {
			if( note.Notations == null ) {
				note.Notations = new List<Notations> ();
			}
			if(note.Notations.Count == 0) {
				note.Notations.Add( new Notations () { Items = new List<Object> () } );
			}
			if( note.Notations[ 0 ].Items == null ) {
				note.Notations[ 0 ].Items = new List<Object> ();
			}
			note.Notations[ 0 ].Items.Add (o);
		}

		public static bool MayHaveBeam( this NoteTypeValue noteValue )
		{
			// The comparisons here and below treat a smaller enum value as a shorter note, so
			// `Eighth` and every shorter value may be beamed.
			return noteValue <= NoteTypeValue.Eighth;
		}

		public static bool MayHaveStem( this NoteTypeValue noteValue )
		{
			return noteValue < NoteTypeValue.Whole;
		}

		public static int ExpectedBeamsCount( this NoteTypeValue noteValue )
		{
			// Counts steps below `Quarter`: a value one below gives 1 beam, two below gives 2, and
			// `Quarter` or longer gives 0 or less.
			return (int)NoteTypeValue.Quarter - (int)noteValue;
		}

		public static void CreateBeams( this MusicXMLUtils.Structure.Note  note , int beamCount )
		{
			// A zero or negative count removes all beams instead of leaving an empty array.
			if (beamCount < 1) {
				note.Beam = null;
				return;
			}

			// Numbers the beams from 1 as strings, so a count of 3 gives "1", "2" and "3".
			note.Beam = Enumerable.Range (1, beamCount).Select (bi => new Beam { Number = bi.ToString () }).ToArray ();
		}

		public static int Duration( this MusicXMLUtils.Structure.Note  note )
		{
			var duration = note.GetItems (NoteItem.Duration).FirstOrDefault ();
			if (duration == null) {
				// Grace notes don't have duration, since they don't occupy time.
				if( note.Grace() != null ) {
					return 0;
				}
				throw new ArgumentException (string.Format("Note {0} has no duration specified.", note ));

			}
			// The first duration item is converted to decimal and then truncated toward zero, so
			// 2.5 would become 2.
			return (int)Convert.ToDecimal (duration);
		}

		public static Pitch Pitch( this MusicXMLUtils.Structure.Note  note )
		{
			return note.GetItems (NoteItem.Pitch).OfType<Pitch> ().FirstOrDefault ();
		}

		public static Unpitched Unpitched( this MusicXMLUtils.Structure.Note  note )
		{
			return note.GetItems (NoteItem.Unpitched).OfType<Unpitched> ().FirstOrDefault ();
		}

		private static bool UnpitchedEquals(this Unpitched  n1,Unpitched  n2)
		{
			if (n2 == null) {
				return false;
			}
			// `n1` must not be null, and callers reach this method only through a null-conditional
			// call.
			return n1.DisplayStep == n2.DisplayStep && n1.DisplayOctave == n2.DisplayOctave;
		}

		private static bool PercussionEquals(this MusicXMLUtils.Structure.Note n1 , MusicXMLUtils.Structure.Note n2 )
		{
			if (n2 == null) {
				return false;
			}
			// Noteheads must match, where two missing noteheads count as equal. `n1` must also
			// have an unpitched element that matches `n2`'s, so when `n1` has none the result is
			// false.
			return n1.Notehead?.Value == n2.Notehead?.Value && (n1.Unpitched()?.UnpitchedEquals(n2.Unpitched())) == true;
		}

		public static bool PitchOrPercussionEquals(this MusicXMLUtils.Structure.Note n1,MusicXMLUtils.Structure.Note n2)
		{
			var n1pitch = n1.Pitch ()?.GetRoundedMidiPitch ();
			var n2pitch = n2.Pitch ()?.GetRoundedMidiPitch ();
			// Only when neither note has a pitch is the percussion comparison used. If one note is
			// pitched and the other is not, the rounded MIDI values differ (one is null) and the
			// result is false.
			if (n1pitch == null && n2pitch == null) {
				return n1.PercussionEquals (n2);
			}
			return n1pitch == n2pitch;
		}

		public static Rest Rest( this MusicXMLUtils.Structure.Note  note )
		{
			return note.GetItems (NoteItem.Rest).OfType<Rest> ().FirstOrDefault ();
		}

		public static Direction CreateDirection( this DirectionType dt , string staff = "1" )
		{
			return new Direction { Staff = staff, DirectionType = dt.WrapToArray () };
		}

		public static T[] WrapToArray<T>( this T el )
		{
			return new T[] { el };
		}

		public static IEnumerable<Tie> Ties( this MusicXMLUtils.Structure.Note note )
		{
			// Each serialized tie is turned into a score-level `Tie` carrying the same start/stop
			// type.
			return note.GetItems (NoteItem.Tie).OfType<MusicXMLUtils.Structure.Tie> ().Select (t => new Tie (t.Type));
		}

		public static  bool InChord( this MusicXMLUtils.Structure.Note note )
		{
			return note.GetItems (NoteItem.Chord).Any();
		}

		public static int StepDifferenceTo( this Pitch pitch, Pitch other ) {
			// Counts diatonic steps using the enum order of `Step` plus whole octaves, so the same
			// step one octave higher gives `NumberOfPitchSteps`.
			int octaveDiff = pitch.Octave - other.Octave;
			int stepDiff = pitch.Step - other.Step;
			return Utilities.NumberOfPitchSteps * octaveDiff + stepDiff;
		}
		public static IEnumerable<List<MusicXMLUtils.Structure.Note>> GroupSimultaneous( this IEnumerable<MusicXMLUtils.Structure.Note> notes )
		{
			List<MusicXMLUtils.Structure.Note> group = null;
			foreach( var n in notes ) {
				// A chord-marked note joins the current group, and any other note closes that
				// group and starts a new one. A chord note that comes first still starts its own
				// group, and the last group is yielded after the loop.
				if( n.InChord () && ( group != null ) ) {
					group.Add( n );
				} else {
					if( group != null ) {
						yield return group;
					}
					group = new List<MusicXMLUtils.Structure.Note> { n };
				}
			}
			if( group != null ) {
				yield return group;
			}
		}

		public static bool ArePitchesAboveStaffCenterLine(this IEnumerable<Pitch> pitches, Pitch middleLine)
		{
			// Sums the signed step distances from the middle line, so a pitch 3 steps above and
			// one 2 below give 1, which counts as above. A sum of exactly zero also counts as
			// above.
			return pitches.Sum(p => p.StepDifferenceTo(middleLine)) >= 0;
		}

		public static void SetStemValue(this IEnumerable<MusicXMLUtils.Structure.Note> notes, StemValue value)
		{
			foreach (var n in notes)
				n.Stem = new Stem { Value = value };
		}

		public static int DotCount( this MusicXMLUtils.Structure.Note  n ) 
		{
			// A null note or a missing dot array gives 0.
			return n?.Dot?.Length ?? 0;
		}

		public static Fingering? GetFingering( this MusicXMLUtils.Structure.Fingering f )
		{
			// Only the texts "0" to "5" map to a finger. Any other number, unparsable text or a
			// null fingering gives null.
			switch (f?.Value?.ToInt ()) {
			case 0:
				return Fingering.NoFinger;
			case 1:
				return Fingering.Thumb;
			case 2:
				return Fingering.Index;
			case 3:
				return Fingering.MiddleFinger;
			case 4:
				return Fingering.RingFinger;
			case 5:
				return Fingering.LittleFinger;
			default:
				return null;
			}
		}

		// We get string number and fret number from notations of a note. 
		public static StringAndFret GetStringAndFret(this MusicXMLUtils.Structure.Note  note)
		{
			// The method group resolves to the `Technical` overload below, and the first technical
			// element that yields a string and fret wins. The muted flag comes from an X notehead,
			// and the result is null when no technical element qualifies.
			var w = note.GetTechnicals()
				.Select(GetStringAndFret)
				.FirstOrDefault(p => p != null);

			if (w != null)
			{
				w.IsMuted = note.Notehead.IsX();
			}
			return w;
		}

		public static StringTuning GetStringTuning(this StaffDetails staffDetails)
		{
			if (staffDetails?.StaffTuning == null) {
				return null;
			}
			// The tuning lines are reversed, so the output order is the opposite of document
			// order. `int.Parse` throws if a tuning octave is not numeric, and a missing or
			// unparsable capo counts as 0.
			var t = Enumerable.Reverse (staffDetails.StaffTuning).Select (st => {
				var p = new Pitch (st.TuningStep, int.Parse (st.TuningOctave), st.TuningAlter);
				return p.GetRoundedMidiPitch ();
			});
			var capo = staffDetails.Capo.ToInt () ?? 0;
			return new StringTuning (t, capo);
		}

		public static KeySignature GetKeySignature( this Key  key )
		{
			// A missing or unparsable fifths value gives 0, and a missing mode gives "major".
			var fifths = key.GetFifths () ?? 0;
			return new KeySignature(fifths, key.GetMode () ?? "major");
		}

		private static int? GetFifths(this Key  key )
		{
			return key?.GetItems (KeyItem.Fifths).OfType<string> ().FirstOrDefault()?.ToInt ();
		}

		private static string GetMode(this Key  key )
		{
			return key?.GetItems (KeyItem.Mode).OfType<string> ().FirstOrDefault ();
		}

		public static StringAndFret GetStringAndFret(this Technical  technical)
		{
			// An open-string marker forces the fret to 0 even when a fret value is present. With
			// no usable fret the result is null.
			var f = technical.GetItems (TechnicalItem.Fret).OfType<Fret> ().FirstOrDefault ()?.Value?.ToInt ();
			if (technical.GetItems (TechnicalItem.OpenString).OfType<EmptyPlacement> ().Any()) {
				f = 0;
			}
			if (!f.HasValue) {
				return null;
			}
			// The string number becomes 0-based like staves, so string "1" with fret "3" gives
			// string 0 and fret 3. A missing string gives null.
			var i = technical.GetItems (TechnicalItem.String).OfType<MusicXMLUtils.Structure.String> ().FirstOrDefault ()?.Value?.ToStaffIndex ();
			return i != null ? new StringAndFret( i.Value, f.Value, false ) : null;
		}

		public static Tempo ToTempo( this Metronome  el )
		{
			// The tempo needs both a parsable per-minute value and a note type, and `Empty` items
			// count the dots of the beat unit.
			var bpm = el.Items?.OfType<PerMinute> ().FirstOrDefault ()?.Value.ToFloat ();
			var unit = el.Items?.OfType<NoteTypeValue> ().FirstOrDefault();
			var dots = el.Items?.OfType<Empty> ().Count();
			if ( unit == null || bpm == null ) {
				throw new InvalidMusicScoreException( "Invalid metronome element, missing bpm and/or note type" );
			}
			var duration = new NotationDuration( unit.Value, dots ?? 0 );
			return new Tempo( bpm.Value, duration );
		}

		public static Tempo GetTempoIfAny(this Sound  el )
		{
			// Only a tempo whose `Specified` flag is set is used, and it is returned with no
			// beat-unit duration.
			if( el?.TempoSpecified == true ) {
				return new Tempo( (double)el.Tempo, null );
			} else {
				return null;
			}
		}

		public static bool IsX(this Notehead  nh)
		{
			if(nh == null) {
				return false;
			}
			return nh.Value == NoteheadValue.X;
		}

		public static int ShiftInSteps(this OctaveShift  os)
		{
			// Seven diatonic steps per octave: size "8" up gives 7 and size "15" down gives -14.
			return os.GetCoef () * 7;
		}

		public static int DifferenceTo(this NoteTypeValue v1, NoteTypeValue v2)
		{
			return (int)v1 - (int)v2;
		}

		public static Fraction ToFraction(this NoteTypeValue v)
		{
			// Passes the signed enum distance from `Quarter` to `PowerOfTwoFraction`, so `Quarter`
			// itself gives a distance of 0.
			var diff = v.DifferenceTo (NoteTypeValue.Quarter);
			return Fraction.PowerOfTwoFraction (diff);
		}

		public static bool IsLongerThan(this NoteTypeValue v1, NoteTypeValue v2)
		{
			return v1.DifferenceTo (v2) > 0;
		}

		private static int GetCoef(this OctaveShift  os)
		{
			int octaveShiftDir = os.GetShiftDirection ();
			// Sizes other than "8" and "15", and the stop or continue types, give no shift.
			switch (os.Size) {
			case "8":
				return octaveShiftDir;
			case "15":
				return 2 * octaveShiftDir;
			default:
				return 0;
			}
		}

		private static int GetShiftDirection(this OctaveShift  os )
		{
			switch (os.Type) {
			case UpDownStopContinue.Up:
				return 1;
			case UpDownStopContinue.Down:
				return -1;
			default:
                    return 0;
            }
		}

		public static IEnumerable<object> ToMeasureItems( this IEnumerable<MusicChangeEvent<Tempo>> tempoEvents, string staff = "1") {
			foreach (var tempoEvent in tempoEvents) {
				// An event at tick 0 also emits an `Attributes` item that sets the divisions to
				// `TicksPerBeat` before its direction. Every event's direction carries its onset
				// as `OffsetTicks`.
				if (tempoEvent.OnsetTick == 0)
					yield return new Attributes {
						Divisions = (decimal)ScorePosition.TicksPerBeat,
						DivisionsSpecified = true
					};
				yield return new Direction(tempoEvent.Item.ToDirectionType())
					{ Staff = staff, OffsetTicks = tempoEvent.OnsetTick };
			}
		}

		public static Fraction ToFraction(this TimeModification  tm)
		{
			// Normal notes over actual notes, so a triplet (3 played in the time of 2) gives 2/3.
			return new Fraction (tm.NormalNotes, tm.ActualNotes);
		}

		public static string ToDisplayString(this TimeModification  tm)
		{
			return tm.ToFraction ().ToString ();
		}

		public static bool HasSimilarFraction(this TimeModification  tm1,TimeModification  tm2)
		{
			// Both fractions are simplified before comparing, so 4/6 and 2/3 count as similar.
			var f1 = tm1.ToFraction ().Simplify ();
			var f2 = tm2.ToFraction ().Simplify ();
			return f1.Numerator == f2.Numerator && f1.Denominator == f2.Denominator;
		}
	}
}
