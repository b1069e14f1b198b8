/*
 * Builds MusicXML object-model pieces for a single-instrument score: pitched, percussion and rest
 * notes, hammer-on/pull-off marks, rehearsal and metronome directions, keys, measures,
 * first-measure attributes, score parts and the top-level partwise score. Note builders fill the
 * note's items inside a using block on the item adder and only then call SetNotationDuration, so
 * the drawn type, dots and tuplet come from a NotationDuration while Duration holds raw ticks.
 * Drum notes and drum score parts both take their instrument ids from ToInstrumentId, which ties
 * each note's Instrument to a MidiInstrument/ScoreInstrument pair in the part.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static MidiUtilities;
using MusicXMLUtils;
using MusicXMLUtils.Structure;
using MusicScore;

namespace MusicScore
{
	public static class MusicXmlFactory
	{
		/// <summary>
		/// Ticks go straight into Duration, so they must be in the units set as Divisions by
		/// CreateFirstMeasureAttributes; chord marks the note as sounding with the previous note.
		/// </summary>
		public static MusicXMLUtils.Structure.Note CreatePitchedNote(Pitch pitch, int ticks, NotationDuration notation, bool chord, string voice = "1")
		{
			MusicXMLUtils.Structure.Note note = new MusicXMLUtils.Structure.Note
			{
				Voice = voice,
			};

			// Items are added inside this block so the adder is disposed before
			// SetNotationDuration runs on the note.
			using (var items = note.GetItemAdder())
			{
				// The chord marker is added before the pitch, matching the MusicXML element order
				// in which chord precedes pitch and duration.
				if (chord)
				{
					items.Add(NoteItem.Chord, new Empty());
				}

				items.Add(NoteItem.Pitch, pitch);
				items.Add(NoteItem.Duration, (decimal)ticks);
			}

			note.SetNotationDuration(notation);
			return note;
		}

		public static HammerOnPullOff CreateHammerOn(StartStop type)
		{
			return CreateHammerOnPullOff(type, TechnicalItem.HammerOn);
		}

		public static HammerOnPullOff CreatePullOff(StartStop type)
		{
			return CreateHammerOnPullOff(type, TechnicalItem.PullOff);
		}

		/// <summary>
		/// Only HammerOn and PullOff are accepted; any other technical item throws
		/// ArgumentException. Number is always "1", so these marks are not numbered apart from each
		/// other.
		/// </summary>
		public static HammerOnPullOff CreateHammerOnPullOff(StartStop type, TechnicalItem item)
		{
			if (item != TechnicalItem.HammerOn && item != TechnicalItem.PullOff)
			{
				throw new ArgumentException("Invalid technical item " + item);
			}

			var hammerOnPullOff = new HammerOnPullOff
			{
				Number = "1",
				Type = type
			};
			// A stop element carries no text; only the start gets its letter.
			if (type == StartStop.Start)
			{
				// We need this value to distinguish the tab "H" letter from hammeron "H"
				hammerOnPullOff.Value = item == TechnicalItem.HammerOn ? "H" : "P";
			}

			return hammerOnPullOff;
		}

		/// <summary>
		/// Same item order as a pitched note with Rest in place of Pitch, and no chord option.
		/// </summary>
		public static MusicXMLUtils.Structure.Note CreateRest(int ticks, NotationDuration notation, string voice = "1")
		{
			MusicXMLUtils.Structure.Note note = new MusicXMLUtils.Structure.Note
			{
				Voice = voice,
			};

			using (var items = note.GetItemAdder())
			{
				items.Add(NoteItem.Rest, new Rest());
				items.Add(NoteItem.Duration, (decimal)ticks);
			}

			note.SetNotationDuration(notation);
			return note;
		}

		private static Unpitched Unpitched(Step displayStep, string displayOctave)
		{
			return new Unpitched
			{
				DisplayStep = displayStep,
				DisplayOctave = displayOctave
			};
		}

		// Midi percussions >> MusicXML Unpitched see http://musicxml.com/extended-for-percussion/percussion-pitch-to-staff/
		private static Unpitched PercussionUnpitched(MidiPercussion percussion)
		{
			// Maps each kit piece to a staff position; pieces sharing a position are told apart by
			// PercussionNotehead, e.g. HighTom and RideCymbalOne both sit at F5, but only the ride
			// gets an X notehead.
			switch (percussion)
			{
				case MidiPercussion.AcousticBassDrum:
					return Unpitched(Step.E, "4");
				case MidiPercussion.BassDrum1:
					return Unpitched(Step.F, "4");
				case MidiPercussion.SideStick:
				case MidiPercussion.AcousticSnare:
				case MidiPercussion.ElectricSnare:
					return Unpitched(Step.C, "5");
				case MidiPercussion.ClosedHiHat:
				case MidiPercussion.OpenHiHat:
					return Unpitched(Step.G, "5");
				case MidiPercussion.PedalHiHat:
					return Unpitched(Step.D, "4");
				case MidiPercussion.HighTom:
					return Unpitched(Step.F, "5");
				case MidiPercussion.HiMidTom:
					return Unpitched(Step.E, "5");
				case MidiPercussion.LowMidTom:
					return Unpitched(Step.D, "5");
				case MidiPercussion.LowTom:
					return Unpitched(Step.B, "4");
				case MidiPercussion.HighFloorTom:
					return Unpitched(Step.A, "4");
				case MidiPercussion.LowFloorTom:
					return Unpitched(Step.G, "4");
				case MidiPercussion.RideCymbalOne:
				case MidiPercussion.RideBell:
					return Unpitched(Step.F, "5");
				case MidiPercussion.RideCymbalTwo:
					return Unpitched(Step.D, "5");
				case MidiPercussion.CrashCymbalOne:
				case MidiPercussion.CrashCymbalTwo:
					return Unpitched(Step.A, "5");
				case MidiPercussion.SplashCymbal:
					return Unpitched(Step.B, "5");
				case MidiPercussion.ChineseCymbal:
					return Unpitched(Step.C, "6");
			}

			// Any percussion not listed above falls back to C4 with no error.
			return Unpitched(Step.C, "4");
		}

		// Midi percussions >> MusicXML Notehead Value see http://musicxml.com/extended-for-percussion/drum-chart/
		private static Notehead PercussionNotehead(MidiPercussion percussion)
		{
			// Only the listed cymbals, hi-hats and side stick get a special notehead; drums and
			// toms fall through to null.
			switch (percussion)
			{
				case MidiPercussion.OpenHiHat:
				case MidiPercussion.RideBell:
					return new Notehead { Value = NoteheadValue.CircleX };
				case MidiPercussion.ClosedHiHat:
				case MidiPercussion.PedalHiHat:
				case MidiPercussion.CrashCymbalOne:
				case MidiPercussion.RideCymbalOne:
				case MidiPercussion.ChineseCymbal:
				case MidiPercussion.SplashCymbal:
				case MidiPercussion.CrashCymbalTwo:
				case MidiPercussion.RideCymbalTwo:
				case MidiPercussion.SideStick:
					return new Notehead { Value = NoteheadValue.X };
			}

			// We expect default value Normal if Notehead is NULL
			return null;
		}

		/// <summary>
		/// The Instrument id must match an id created by CreateDrumsScorePart for the same
		/// percussion, since both come from ToInstrumentId.
		/// </summary>
		public static MusicXMLUtils.Structure.Note CreatePercussionNote(MidiPercussion percussion, int ticks, NotationDuration notation, bool chord, string voice = "1")
		{
			MusicXMLUtils.Structure.Note note = new MusicXMLUtils.Structure.Note
			{
				Voice = voice,
				Instrument = new MusicXMLUtils.Structure.Instrument
				{
					Id = percussion.ToInstrumentId()
				}
			};

			using (var items = note.GetItemAdder())
			{
				if (chord)
				{
					items.Add(NoteItem.Chord, new Empty());
				}

				items.Add(NoteItem.Unpitched, PercussionUnpitched(percussion));

				var notehead = PercussionNotehead(percussion);
				// A null notehead leaves the note's Notehead unset rather than writing an explicit
				// normal value.
				if (notehead != null)
				{
					// Notehead is set as a note property, not through the item adder like the
					// other parts.
					note.Notehead = notehead;
				}
				items.Add(NoteItem.Duration, (decimal)ticks);
			}

			note.SetNotationDuration(notation);
			return note;
		}

		public static Direction CreateRehearsalDirection(string text)
		{
			// Callers get null for a null or empty text and must check before adding the
			// direction.
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}

			var directionType = new DirectionType();
			directionType.AddItem(DirectionTypeItem.Rehearsal, new FormattedText { Value = text });

			return MusicXmlExtensions.CreateDirection(directionType);
		}

		/// <summary>
		/// Formats integers without culture-specific digits or signs, so a fifths value of -3 is
		/// written as "-3" everywhere.
		/// </summary>
		private static string ToStringInvariant(this int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <param name="fifths">
		/// -1 = F, +1 = G, +2 = D, -2 = Bb, -3 = Eb, +3 = A, -4 = Ab, +4 = E, -5 = Db, +5 = B, -6 = Gb, +6 = F#, -7 = Cb, +7 = C#
		/// </param>
		/// <param name="mode">MODE: "major" (default) or "minor".</param>
        public static Key CreateKey(int fifths, string mode)
        {
            var key = new Key();
            using (var itemAdder = key.GetItemAdder())
            {
                // Fifths goes in before Mode, matching the MusicXML key element order.
                itemAdder.Add(KeyItem.Fifths, fifths.ToStringInvariant());
                // Mode is passed through unchecked.
                itemAdder.Add(KeyItem.Mode, mode);
            }
            return key;
        }

        public static IEnumerable<ScorePartwisePartMeasure> CreateMeasures(int count)
        {
            // Measures are numbered 1 to count; count 0 gives no measures and a negative count
            // throws. The sequence is lazy, so each enumeration builds new measure objects.
            return Enumerable.Range(1, count).Select(CreateMeasure);
        }

        public static ScorePartwisePartMeasure CreateMeasure(int number)
        {
            return new ScorePartwisePartMeasure(number, new List<object>());
        }

        public static Attributes CreateFirstMeasureAttributes(
            int timesPerWholeNote,
            StringTuning tuning,
            Clef clef,
            ITimeSignature time,
            KeySignature keySignature)
        {
            // StaffDetails is written only when a tuning is given; clef, time and key are each
            // wrapped as single-element arrays.
            return new Attributes
            {
                // Number of staves used to represent single instrument score.
                Staves = "1",
                Divisions = timesPerWholeNote,
                DivisionsSpecified = true,
                Clef = clef.WrapToArray(),
                StaffDetails = tuning == null
                    ? null
                    : tuning
                        .ToStaffDetails(1)
                        .WrapToArray(),
                Time = time
                    .CreateXmlTime()
                    .WrapToArray(),
                Key = CreateKey(keySignature.Fifths, keySignature.Mode).WrapToArray()
            };
        }

        public static ScorePartwise CreateScorePartwise(
            string movementTitle,
            ScorePartwisePart part,
            ScorePart scorePart)
        {
            // The score holds exactly one part and one part-list entry; version is fixed at "3.0".
            return new ScorePartwise
            {
                Version = "3.0",
                MovementTitle = movementTitle,
                PartList = new PartList { Items = new object[] { scorePart } },
                Part = part.WrapToArray()
            };
        }

        /// <summary>
        /// Create a relatively simple score part.
        /// Later it is possible to upgrade to more complex gm instrument indirect selection.
        /// By setting the second <see cref="ScoreInstrument"/> and <see cref="MidiDevice"/> it is possible to use the Equalizer device.
        /// </summary>
        /// <param name="partName">Name of the part</param>
        /// <param name="partNumber">Number of the part</param>
        /// <param name="midiInstrument">Musical notes played by midi instrument</param>
        /// <param name="volume">Volume of the instrument [0, 100] default 0</param>
        /// <param name="pan">Pan of the instrument [-100, 100] default 0</param>
        /// <returns></returns>
        public static ScorePart CreateScorePart(
            string partName,
            int partNumber,
            MidiUtilities.MidiInstrument midiInstrument,
            decimal? volume = null,
            decimal? pan = null)
        {
            // For partNumber 2 the part id is "P2" and the instrument id "P2-I2"; the MIDI and
            // score instruments share that id to link them.
            string id = "P" + partNumber;
            string scoreInstrumentId = id + "-I" + partNumber;

            return new ScorePart
            {
                Id = id,
                PartName = new PartName { Value = partName },
                MidiInstrument = new[]
                {
                    new MusicXMLUtils.Structure.MidiInstrument
                    {
                        // Adds one to the enum's integer value, so an enum value of 0 is written
                        // as program "1".
                        Id = scoreInstrumentId,
                        MidiProgram = ((int)midiInstrument + 1).ToString("d"), // [1;129]
                        Volume = volume.HasValue ? volume.Value : 0,
                        VolumeSpecified = volume.HasValue,
                        Pan = pan.HasValue ? pan.Value : 0,
                        PanSpecified = pan.HasValue
                    }
                },
                ScoreInstrument = new[]
                {
                    new ScoreInstrument
                    {
                        Id = scoreInstrumentId,
                        InstrumentName = midiInstrument.ToString()
                    }
                }
            };
        }

        public static ScorePart CreateDrumsScorePart(string partName, int partNumber, IEnumerable<MidiPercussion> drumKit)
        {
            string id = "P" + partNumber;

            // Materialized once so the score instruments below reuse the same MidiInstrument
            // objects and ids.
            var midiInstruments = drumKit
                .Select(CreateDrumMidiInstrument)
                .ToArray();

            // One ScoreInstrument per kit entry, in the same order, each carrying its MIDI
            // instrument's id.
            var scoreInstruments = midiInstruments
                .Select(CreateDrumScoreInstrument);

            return new ScorePart
            {
                Id = id,
                PartName = new PartName { Value = partName },
                MidiInstrument = midiInstruments,
                ScoreInstrument = scoreInstruments.ToArray()
            };
        }

		/// <summary>
		/// The tempo is written as quarter notes per minute.
		/// </summary>
		public static Direction CreateMetronomeDirection(float tempo, string voice = "1")
		{
			var directionType = CreateMetronomeDirectionType(tempo);
			return MusicXmlExtensions.CreateDirection(directionType, voice);
		}

		private static DirectionType CreateMetronomeDirectionType(float tempo)
		{
            var metronome = new Metronome
            {
                Items = new object[]
                {
                    NoteTypeValue.Quarter,
                    new PerMinute { Value = tempo.ToString(CultureInfo.InvariantCulture) }
                }
            };

            var directionType = new DirectionType();
            directionType.AddItem(DirectionTypeItem.Metronome, metronome);
            return directionType;
		}

        private static MusicXMLUtils.Structure.MidiInstrument CreateDrumMidiInstrument(MidiPercussion midiPercussion)
        {
            // Channel 10 is the General MIDI percussion channel; the drum sound is chosen by
            // MidiUnpitched, not by the program.
            return new MusicXMLUtils.Structure.MidiInstrument
            {
                Id = midiPercussion.ToInstrumentId(),
                MidiProgram = "1",
                MidiChannel = "10",
                MidiUnpitched = midiPercussion.ToMidiUnpitched()
            };
        }

        private static ScoreInstrument CreateDrumScoreInstrument(MusicXMLUtils.Structure.MidiInstrument midiInstrument)
        {
            // The instrument name is just the id, as no readable name is available here.
            return new ScoreInstrument
            {
                Id = midiInstrument.Id,
                InstrumentName = midiInstrument.Id
            };
        }
    }
}
