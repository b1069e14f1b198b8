/*
 * Wraps a parsed MusicXML partwise score as a Score that builds one Part per XML part and serves
 * both direct callers and the ChromaSources.IScore view. Most of that view reads tempo and measure
 * data from the first part. Time grids come from a chosen tempo source part, then from the other
 * parts, and finally from a default 60 BPM grid. The tablature types beside it build on each
 * other: string and fret positions become TabNotes with hammer-on, pull-off, slide and bend data,
 * TabNotes are grouped in TabFrets, and TabFrets are placed in time by TabEvent.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using MusicXMLUtils.Structure;
using System.Text;
using System.Linq;
using System.Xml.Serialization;
using Ionic.Zip;


namespace MusicScore
{
	public partial class Score : ChromaSources.IScore
	{
		/// <summary>
		/// Kept so GetXmlBytes serializes this same object, while Parts is built from it once in
		/// the constructor.
		/// </summary>
		private readonly MusicXMLUtils.ScorePartwise _xmlScorePartwise;
		public readonly List<Part> Parts;

		public Score(MusicXMLUtils.ScorePartwise scorePartwise)
		{
			// A null score is rejected with ArgumentException, not ArgumentNullException.
			if (scorePartwise == null)
			{
				throw new ArgumentException("ScorePartwise is null, can't construct Score.");
			}

			_xmlScorePartwise = scorePartwise;
			// Each XML part is paired with the score-part header that has the same Id, and Parts
			// keeps the XML order, so a partIndex here matches the part's position in the
			// document.
			Parts = _xmlScorePartwise.Part.Select(xmlScorePartwisePart =>
			{
				ScorePart xmlScorePart = _xmlScorePartwise.GetScorePart(xmlScorePartwisePart.Id);
				return new Part(xmlScorePartwisePart, xmlScorePart);
			}).ToList();
		}

		/// <summary>
		/// partIndex is not range-checked here, so an invalid index throws from the List indexer.
		/// </summary>
		public int StaffCount(int partIndex)
		{
			return Parts[partIndex].StaffCount;
		}

		public StringTuning GetStringTuning(int partIndex)
		{
			return Parts[partIndex].StringTuning;
		}

		/// <summary>
		/// Passes the UTF-8 XML bytes to Utilities.CompressMusicXmlToMxl, with content.xml as the
		/// entry name.
		/// </summary>
		public byte[] GetFileData()
		{
			return Utilities.CompressMusicXmlToMxl("content.xml", GetXmlBytes());
		}

		public byte[] GetXmlBytes()
		{
			return PrivarenMusicXmlParser.SerializeXmlToBytes(_xmlScorePartwise, Encoding.UTF8);
		}

		public int TrackCount
		{
			get { return Parts.Count; }
		}

		[NotNull]
		public ScoreTimeGrid CreateTimeGrid([CanBeNull] AlignmentMetaData metaData, int tempoSourcePartIndex = 0, bool preferChordSeparation = true)
		{
			// The tempo source part is tried first and the rest follow in their original order;
			// with 3 parts and tempoSourcePartIndex 1 the order is 1, 0, 2. Because the query is
			// lazy, parts after the first non-null grid never build one.
			// Parts[tempoSourcePartIndex] is read as the query is built, so a bad index throws at
			// once.
			var timeGrid = Parts
				.Where((part, partIndex) => partIndex != tempoSourcePartIndex)
				.Prepend(Parts[tempoSourcePartIndex])
				.Select(part => part.CreateTimeGrid(metaData, preferChordSeparation))
				.FirstOrDefault(t => t != null);
			// When no part yields a grid, the measure structure of the tempo source part is
			// combined with one 60 BPM tempo at position (0, 0, 0).
			if (timeGrid == null)
			{
				var measureStructure = Parts[tempoSourcePartIndex].CreateMeasureStructure();
				var defaultTempo = new ScorePositioned<Tempo>(new ScorePosition(0, 0, 0), new Tempo(60));
				timeGrid = new ScoreTimeGrid(measureStructure, defaultTempo.WrapToArray());
			}

			return timeGrid;
		}

		public List<MusicScoreTimeSection> CreateTimeSections(AlignmentMetaData metaData, int partIndex = 0)
		{
			// Alignment metadata supplies the measure order when present; otherwise the plain
			// 0..n-1 sequence is used.
			var measuresIndexes = metaData != null ? metaData.measureIndexes : (this as ChromaSources.IScore).RolledOutMeasureIndices();
			// One rehearsal mark, possibly null, is taken per measure of the chosen part, in
			// measure order.
			var measureRehearsalMarks = Parts[partIndex].Measures.Select(measure => measure.RehearsalMark).ToList();
			return MusicScoreTimeSection.GetSections(measureRehearsalMarks, measuresIndexes);
		}

		void ChromaSources.IScore.GetTempoChangesInMeasure(int rolledOutMeasureIndex, List<float> outTempos)
		{
			// The list is cleared first so the caller can reuse one buffer across measures.
			outTempos.Clear();
			// Only part 0 is read, and the rolled-out index is used directly as a measure index,
			// which holds because RolledOutMeasureIndices yields 0..n-1.
			List<MusicChangeEvent<Tempo>> tempoEvents = Parts[0].Measures[rolledOutMeasureIndex].TempoChanges;
			if (tempoEvents != null)
			{
				outTempos.AddRange(from musicChangeEvent in tempoEvents
								   select (float)musicChangeEvent.Item.BeatsPerMinute);
			}
		}

		/// <summary>
		/// First() throws InvalidOperationException when the score has no parts.
		/// </summary>
		int[] ChromaSources.IScore.RolledOutMeasureIndices()
		{
			// This only creates indices for just one track which is good enough for now as all tracks must have the same number of measures.
			// Note that repeats are not handled in any way - simple 0 to n indices are returned.
			return Enumerable.Range(0, _xmlScorePartwise.Part.First().Measure.Count).ToArray();
		}

		int ChromaSources.IScore.Tempo
		{
			// Truncates the BPM of the earliest tempo change in part 0, so 120.7 gives 120; with
			// no tempo change at all, First throws.
			get { return (int)Parts[0].Measures.SelectMany(measure => measure.TempoChanges).First().Item.BeatsPerMinute; }
		}

		IEnumerable<ChromaSources.ITrack> ChromaSources.IScore.Tracks()
		{
			// Cast is lazy, so each Part is cast to ITrack only as the sequence is enumerated.
			return Parts.Cast<ChromaSources.ITrack>();
		}

		IEnumerable<ITimeSignature> ChromaSources.IScore.Measures()
		{
			// Measures come from part 0 only.
			return Parts[0].Measures.Cast<ITimeSignature>();
		}

	}
}

namespace MusicScore
{
	/// <summary>
	/// Equality compares string index, fret and muted flag together.
	/// </summary>
	public class StringAndFret : IEquatable<StringAndFret>
	{
		public StringAndFret(int stringIndex, int fret, bool isMuted = false)
		{
			this.StringIndex = stringIndex;
			this.Fret = fret;
			this.IsMuted = isMuted;
		}

		public StringAndFret(StringAndFret watcher)
			: this(watcher.StringIndex, watcher.Fret, watcher.IsMuted)
		{
		}

		public int StringIndex { get; set; }
		public int Fret { get; set; }
		public bool IsMuted { get; set; }

		public override string ToString()
		{
			return string.Format("[StringAndFret: StringIndex={0}, Fret={1}, IsMuted:{2}]", StringIndex, Fret, IsMuted);
		}

		public bool Equals(StringAndFret other)
		{
			// A null other is never equal.
			if (other == null)
			{
				return false;
			}

			return StringIndex == other.StringIndex && Fret == other.Fret && IsMuted == other.IsMuted;
		}

		public int ToMidi(StringTuning tuning)
		{
			// MIDI note is the open string's note plus fret plus capo: an open note of 40, fret 3
			// and capo 2 give 45. StringIndex is a zero-based index into OpenStringMidiNotes.
			return (tuning.OpenStringMidiNotes[StringIndex] + Fret + tuning.Capo);
		}

		public MusicXMLUtils.Structure.String CreateString()
		{
			MusicXMLUtils.Structure.String @string = new MusicXMLUtils.Structure.String();
			// MusicXML string numbers start at 1, so StringIndex 0 is written as "1".
			@string.Value = (StringIndex + 1).ToString();

			return @string;
		}

		public MusicXMLUtils.Structure.Fret CreateFret()
		{
			MusicXMLUtils.Structure.Fret fret = new MusicXMLUtils.Structure.Fret();
			fret.Value = Fret.ToString();

			return fret;
		}

		public MusicXMLUtils.Structure.Technical CreateTechnical()
		{
			MusicXMLUtils.Structure.Technical technical = new MusicXMLUtils.Structure.Technical();
			// The string element is added before the fret element, and the using block disposes
			// the adder once both are in.
			using (ItemHolder<TechnicalItem>.ItemAdder itemAdder = technical.GetItemAdder())
			{
				itemAdder.Add(TechnicalItem.String, CreateString());
				itemAdder.Add(TechnicalItem.Fret, CreateFret());
			}

			return technical;
		}
	}
	/// <summary>
	/// A span of ticks that carries one group of simultaneous fretted notes.
	/// </summary>
	public class TabEvent : MeasureTickable
	{
		public readonly TabFrets Frets;

		public TabEvent(int onsetTick, int duration, TabFrets frets)
			: base(onsetTick, duration)
		{
			if (frets == null)
			{
				throw new ArgumentException("TabFrets can't be null");
			}

			Frets = frets;
		}

		/// <summary>
		/// Deep copy: the frets go through the TabFrets copy constructor rather than being shared.
		/// </summary>
		public TabEvent(TabEvent watcher)
			: this(watcher.OnsetTick, watcher.Duration, new TabFrets(watcher.Frets))
		{
		}

		public bool IsChord
		{
			get { return (Frets.Notes.Count > 1); }
		}

		/// <summary>
		/// Both are needed: overlapping time alone is not enough, at least one string must also be
		/// shared.
		/// </summary>
		public bool IsOverlappingInTimeAndStrings(TabEvent other)
		{
			return IsOverlappingInTime(other) && Frets.HasOverlappingStrings(other.Frets);
		}

		public override string ToString()
		{
			return string.Format("[TabEvent: {0}, {1}]", Frets, base.ToString());
		}

		/// <summary>
		/// Keeps OnsetTick + Duration fixed: onset 10 with duration 20 and newOnsetTick 15 gives
		/// missingTicks -5 and duration 15, still summing to 30. An earlier newOnsetTick lengthens
		/// the event instead.
		/// </summary>
		public void ShortenFromStart(int newOnsetTick)
		{
			int missingTicks = OnsetTick - newOnsetTick;
			OnsetTick = newOnsetTick;
			Duration += missingTicks;
		}

		public void ShortenFromEnd(int newEndTick)
		{
			// With EndTick 30, a newEndTick of 24 gives -6 and cuts the duration by 6; a
			// newEndTick of 40 changes nothing.
			int missingTicks = newEndTick - EndTick;
			// Don't shorten if we would lengthen
			if (missingTicks < 0)
			{
				Duration += missingTicks;
			}
		}
	}
	public class TabNote
	{
		/// <summary>
		/// Cached delegates, picked by CopyHammerOnPullOffTo and CopySlideTo according to
		/// StartStop.
		/// </summary>
		private static readonly Func<Connection, bool> startFunction = ConnectionExtensions.Starts;
		private static readonly Func<Connection, bool> stopFunction = ConnectionExtensions.Stops;
		public readonly StringAndFret StringAndFret;

		public TabNote(StringAndFret stringAndFret)
		{
			this.StringAndFret = stringAndFret;
		}

		/// <summary>
		/// Null when the note has no bends, which lets Bend and AddBendsTo treat that case cheaply.
		/// </summary>
		private readonly List<MusicXMLUtils.Structure.Bend> _bends;

		public TabNote(Note note)
		{
			this.StringAndFret = new StringAndFret(note.StringAndFret);
			HammerOn = note.HammerOn;
			PullOff = note.PullOff;
			Slide = note.Slide;
			// Connection flags from adjacent tied notes are OR-merged, so a technique marked on
			// any note of the tie lands on this one.
			foreach (Note adjacentTiedNote in note.GetAdjacentTiedNotes(true))
			{
				HammerOn |= adjacentTiedNote.HammerOn;
				PullOff |= adjacentTiedNote.PullOff;
				Slide |= adjacentTiedNote.Slide;
			}

			// Applied after the merge, as the copy constructor also does.
			PreserveOnly(Connection.Start);

			// Bends are stored only when at least one exists, so _bends is never an empty list.
			var bendsAsList = note.XmlNote.GetBends().ToList();
			if (bendsAsList.Count > 0)
			{
				_bends = bendsAsList;
			}
		}

		/// <summary>
		/// The note's first MusicXML bend, or null without a bend.
		/// </summary>
		public MusicXMLUtils.Structure.Bend Bend
		{
			get { return _bends == null ? null : _bends[0]; }
		}

		public TabNote(TabNote watcher)
		{
			this.StringAndFret = new StringAndFret(watcher.StringAndFret);
			HammerOn = watcher.HammerOn;
			PullOff = watcher.PullOff;
			Slide = watcher.Slide;

			PreserveOnly(Connection.Start);
		}

		public Connection HammerOn { get; private set; }
		public Connection PullOff { get; private set; }
		public Connection Slide { get; private set; }

		/// <summary>
		/// Rebuilds the connection between this note and the next one on the same line of notes: at
		/// most one of slide, hammer-on or pull-off ends up starting here and stopping on the
		/// successor.
		/// </summary>
		public void ConnectWith([CanBeNull] TabNote successiveNote)
		{
			if (successiveNote == null)
			{
				// Without a successor no connection can start here, so every start marker is
				// dropped.
				RemoveConnectionPrefix(Connection.Start);
				return;
			}

			// Any stop the successor already has is cleared first, so it only receives what this
			// call sets.
			successiveNote.RemoveConnectionPrefix(Connection.Stop);

			bool slideStart = Slide.Starts();
			bool hammerOnStart = HammerOn.Starts();
			bool pullOffStart = PullOff.Starts();
			// Nothing starts here, so only the successor's stops needed clearing.
			if (!slideStart && !hammerOnStart && !pullOffStart)
			{
				return;
			}

			// All start markers are cleared so exactly one is set below.
			RemoveConnectionPrefix(Connection.Start);

			// A slide takes priority over hammer-on and pull-off.
			if (slideStart)
			{
				Slide |= Connection.Start;
				successiveNote.Slide |= Connection.Stop;
			}
			else
			{
				// Fret 5 to 7 becomes a hammer-on and fret 7 to 5 a pull-off; equal frets also
				// fall to pull-off.
				bool isFromLowerToHigherFret = StringAndFret.Fret < successiveNote.StringAndFret.Fret;
				if (isFromLowerToHigherFret)
				{
					HammerOn |= Connection.Start;
					successiveNote.HammerOn |= Connection.Stop;
				}
				else // isFromHigherToLowerFret
				{
					PullOff |= Connection.Start;
					successiveNote.PullOff |= Connection.Stop;
				}
			}
		}

		public void AddBendsTo(MusicXMLUtils.Structure.Technical technical)
		{
			// Without bends the technical element is left untouched.
			if (_bends == null)
			{
				return;
			}
			using (ItemHolder<TechnicalItem>.ItemAdder itemAdder = technical.GetItemAdder())
			{
				foreach (MusicXMLUtils.Structure.Bend bend in _bends)
				{
					itemAdder.Add(TechnicalItem.Bend, bend);
				}
			}
		}

		public void CopyHammerOnPullOffTo(MusicXMLUtils.Structure.Technical technical, StartStop startStop)
		{
			// A start request tests Starts and a stop request tests Stops; each matching flag adds
			// an element of that same StartStop type.
			Func<Connection, bool> connectionFunction = startStop == StartStop.Start
														? startFunction
														: stopFunction;

			using (ItemHolder<TechnicalItem>.ItemAdder itemAdder = technical.GetItemAdder())
			{
				if (connectionFunction(this.HammerOn))
				{
					itemAdder.Add(TechnicalItem.HammerOn, MusicXmlFactory.CreateHammerOn(startStop));
				}
				if (connectionFunction(this.PullOff))
				{
					itemAdder.Add(TechnicalItem.PullOff, MusicXmlFactory.CreatePullOff(startStop));
				}
			}
		}

		public void CopySlideTo(MusicXMLUtils.Structure.Note note, StartStop startStop)
		{
			Func<Connection, bool> connectionFunction = startStop == StartStop.Start
														? startFunction
														: stopFunction;

			// A slide is written as a notation item on the note, not as a technical element.
			if (connectionFunction(this.Slide))
			{
				note.AddNotationItem(new MusicXMLUtils.Structure.Slide { Type = startStop });
			}
		}

		public bool OnSameStringWith(TabNote other)
		{
			return this.StringAndFret.StringIndex == other.StringAndFret.StringIndex;
		}

		/// <summary>
		/// The same prefix is applied to all three connection kinds together.
		/// </summary>
		public void PreserveOnly(Connection prefix)
		{
			HammerOn = HammerOn.PreserveOnly(prefix);
			PullOff = PullOff.PreserveOnly(prefix);
			Slide = Slide.PreserveOnly(prefix);
		}

		private void RemoveConnectionPrefix(Connection prefix)
		{
			HammerOn = HammerOn.Remove(prefix);
			PullOff = PullOff.Remove(prefix);
			Slide = Slide.Remove(prefix);
		}

		public Pitch ToPitch(StringTuning tuning, bool useFlat)
		{
			// Pitch is derived from the MIDI number, so tuning and capo both affect it; useFlat is
			// passed on to choose the spelling.
			var midiNote = StringAndFret.ToMidi(tuning);
			return Utilities.GetPitchForMidiNote(midiNote, useFlat);
		}
	}

	/// <summary>
	/// The notes that sound together in one event, plus an optional harmony.
	/// </summary>
	public class TabFrets
	{
		public const string MutedStringChar = "X";
		/// <summary>
		/// Returned by the minimum and maximum string queries when there are no notes.
		/// </summary>
		public const int UndefinedStringIndex = -1;

		public TabFrets(Harmony harmony = null)
		{
			Notes = new List<TabNote>();
			this.Harmony = harmony;
		}

		public TabFrets(TabFrets watcher)
		{
			// Deep copy: every note and the harmony are cloned, so changing the copy leaves the
			// source alone.
			Notes = watcher.Notes.Select(note => new TabNote(note)).ToList();
			this.Harmony = watcher.Harmony != null ? new Harmony(watcher.Harmony) : null;
		}

		public void AddNote(StringAndFret stringAndFret)
		{
			Notes.Add(new TabNote(stringAndFret));
		}

		public List<TabNote> Notes { get; set; }
		public Harmony Harmony { get; set; }

		public bool HasOverlappingStrings(TabFrets other)
		{
			// Compares every pair, so the cost grows with the product of both note counts; true on
			// the first shared string index.
			for (int i = 0; i < Notes.Count; i++)
			{
				for (int j = 0; j < other.Notes.Count; j++)
				{
					if (Notes[i].StringAndFret.StringIndex == other.Notes[j].StringAndFret.StringIndex)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool HasNoteOnString(StringAndFret stringAndFret)
		{
			return Notes.Any(note => note.StringAndFret.StringIndex == stringAndFret.StringIndex);
		}

		private bool IsEmpty()
		{
			return (Notes.Count == 0);
		}

		public int GetMinimumStringIndex()
		{
			// For notes on strings 2, 0 and 4 this gives 0 and the maximum gives 4; with no notes
			// both give -1.
			return GetMinOrMaxString(Enumerable.Min);
		}

		public int GetMaximumStringIndex()
		{
			return GetMinOrMaxString(Enumerable.Max);
		}

		private int GetMinOrMaxString(Func<IEnumerable<int>, int> minOrMax)
		{
			if (IsEmpty())
			{
				return UndefinedStringIndex;
			}

			return minOrMax(from note in Notes
							select note.StringAndFret.StringIndex);
		}

		/// <summary>
		/// The first note on a string wins. Since Notes grows inside the loop, two incoming notes
		/// on the same string also keep only the first.
		/// </summary>
		public void AddNotes(IEnumerable<TabNote> tabNotes)
		{
			foreach (var tabNote in tabNotes)
			{
				// Add only if not already existing note on the same string.
				bool hasString = HasNoteOnString(tabNote.StringAndFret);
				if (!hasString)
				{
					Notes.Add(tabNote);
				}
			}
		}

		public override string ToString()
		{
			return string.Format("[TabFrets: Notes={0}, Harmony={1}]", string.Join(";", (from note in Notes select note.StringAndFret.ToString()).ToArray()), this.Harmony != null ? this.Harmony.ToString() : "null");
		}
	}

	/// <summary>
	/// A measure placed on the tick axis by MeasureStartTick, with its duration taken from the time
	/// signature; the key starts as 0 with "major".
	/// </summary>
	public class TabMeasure : ITimeSignature
	{
		public TabMeasure(TimeSignature time)
		{
			Time = time;
			Key = new KeySignature(0, "major");
		}

		public int MeasureStartTick { get; set; }

		public TimeSignature Time { get; set; }

		public KeySignature Key { get; set; }

		public int Numerator
		{
			get { return Time.Numerator; }
		}

		public int Denominator
		{
			get { return Time.Denominator; }
		}

		public string RehearsalMark { get; set; }

		public bool DoesIncludeTick(int onsetTick, int divisionsInQuarterNote)
		{
			// Half-open range: with start 1920 and duration 1920, ticks 1920 to 3839 belong to the
			// measure and 3840 does not.
			return (onsetTick >= MeasureStartTick && onsetTick < GetMeasureEndTick(divisionsInQuarterNote));
		}

		public int GetMeasureDurationInTicks(int divisionsInQuarterNote)
		{
			return Time.GetMeasureDurationInTicks(divisionsInQuarterNote);
		}

		public int GetMeasureEndTick(int divisionsInQuarterNote)
		{
			return (MeasureStartTick + GetMeasureDurationInTicks(divisionsInQuarterNote));
		}
	}

	public class Tempo
	{
		/// <summary>
		/// Fixed tick resolution used only to compare a beat's note value with a quarter note.
		/// </summary>
		private const int MasterDivisionsInQuarterNote = 3360;
		public readonly double BeatsPerMinute;
		public readonly double QuarterNotesPerMinute;

		/// <summary>
		/// NotationDuration is a bit unintuitive here since what we are actually saying is how much one beat accounts for, a fact needed to defined a tempo.<br/>
		/// Think of it in a way that notationDuration is there to tell in which note values do we count/measure the beats. There really is no point in using notation duration to express the fact that we are using a whole note for measuring the beat as this tempo class only understands beats.<br/>
		/// So if you want to say that you are using a tempo of 120 bpm beats are half notes use NoteType = NoteTypeValue.Half.
		/// If you want to say that only 30 beats happen in a minute and that one beat is a half note use the same notation duration.
		/// </summary>
		/// <param name="beatsPerMinute">Number of beats per minute</param>
		/// <param name="notationDuration">Note values denoting how much are measured in one beat.</param>
		public Tempo(double beatsPerMinute, NotationDuration notationDuration = null)
		{
			if (notationDuration == null)
			{
				// Without a notation duration a beat is a quarter note, so beats and quarter notes
				// per minute are equal.
				notationDuration = new NotationDuration(MusicXMLUtils.Structure.NoteTypeValue.Quarter, 0, null); // Quarter notes per beat as default
			}
			BeatsPerMinute = beatsPerMinute;

			int quarterNoteDurationTicks = notationDuration.ToTicks(MasterDivisionsInQuarterNote);
			// Scales BPM by the beat length measured in quarter notes: if the beat converts to
			// 6720 ticks, twice 3360, then 60 BPM gives 120 quarter notes per minute.
			QuarterNotesPerMinute = (BeatsPerMinute * quarterNoteDurationTicks) / MasterDivisionsInQuarterNote;
		}

		public double SecondsPerQuarterNote
		{
			// 120 quarter notes per minute gives 0.5 seconds per quarter note.
			get { return 60.0 / QuarterNotesPerMinute; }
		}

		public double QuarterNotesPerSecond
		{
			get
			{
				return (QuarterNotesPerMinute / 60.0);
			}
		}

		public static MusicChangeEvent<Tempo> CreateTempoChange(double bpm, int onsetTick)
		{
			// The change always uses a quarter-note beat.
			return new MusicChangeEvent<Tempo>(new Tempo(bpm), 0, onsetTick);
		}

		public static double ToBeatsPerMinute(double beatsPerSecond)
		{
			// 2 beats per second gives 120 BPM.
			return (60.0 * beatsPerSecond);
		}

		public override string ToString()
		{
			return string.Format("Tempo BPM = {0}, quarter notes per minute = {1}", BeatsPerMinute, QuarterNotesPerMinute);
		}
	}

}
