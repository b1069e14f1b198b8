/*
 * Converts a parsed Guitar Pro file into a MusicXML score-partwise tree, which the public entry
 * point then wraps in a Score. ConvertToMusicXml first picks one ticks-per-quarter value per
 * source measure, sized to fit every beat in every track of that measure. It then walks each
 * track's beats in order and emits notes, rests, chord symbols, words, tempo directions and
 * technical markings into measures built by CreateMeasures. Per-string arrays carry tie, slide and
 * hammer-on state from one note on a string to the next, across measure boundaries. Chord-name
 * parsing, bend decomposition and enum mappings are helpers called from this loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static MidiUtilities;
using MusicXMLUtils;
using MusicXMLUtils.Structure;
using PhoneGuitarTab.Tablature.GuitarPro;
using Attributes = MusicXMLUtils.Structure.Attributes;
using Harmony = MusicXMLUtils.Structure.Harmony;
using Bend = MusicXMLUtils.Structure.Bend;
using Slide = MusicXMLUtils.Structure.Slide;
using GpFingering = PhoneGuitarTab.Tablature.GuitarPro.Fingering;

namespace MusicScore
{
    /// <summary>
    /// Static converter; its extension helpers (CreateTempoChanges, CreateMusicXmlPart,
    /// ToNotationDuration and others) are called on Guitar Pro objects from inside
    /// ConvertToMusicXml.
    /// </summary>
    public static class GuitarProToMusicScoreConverter
    {
        /// <summary>
        /// Substrings stripped from a lowercased chord kind before it is matched to a KindValue, so
        /// "7#9" matches as "7"; CreateHarmony adds the removed add-degrees back as Degree
        /// elements. Order matters: "add9" is tried before "addb9", but neither is a substring of
        /// the other.
        /// </summary>
        private static readonly string[] AlterationsToRemoveFromChordKind = new[] { "#9", "add9", "addb9", "add#11" };

        /// <summary>
        /// Splits a chord name into root, kind and bass text. Kind keeps the original case and any
        /// alterations.
        /// </summary>
        private class ParsedChordName
        {
            public readonly string Root;
            public readonly string Kind;
            public readonly string Bass;

            public ParsedChordName(string chordName)
            {
                // A null or empty name throws, so CreateHarmony trims and checks the name before
                // constructing this.
                if (string.IsNullOrEmpty(chordName))
                {
                    throw new ArgumentException($"Can't parse null or empty chord name");
                }

                // A single character is a bare root, such as "E"; kind and bass are set empty
                // rather than left null.
                if (chordName.Length == 1)
                {
                    Root = chordName;
                    Bass = string.Empty;
                    Kind = string.Empty;
                }
                else
                {
                    // The root is two characters when StepAndAlter.GetAlter reports a nonzero
                    // alteration for the second character, otherwise one.
                    var alteration = StepAndAlter.GetAlter(chordName[1]);
                    var rootLength = alteration != 0 ? 2 : 1;
                    Root = chordName.Substring(0, rootLength);
                    // LastIndexOf returns -1 when there is no slash, so slashPos is 0 and no bass
                    // is taken. For "Am/E", with no alteration on 'm': root "A", slashPos 3, Bass
                    // "E", kindLength 4 - 1 - 1 - 1 = 1, Kind "m".
                    var slashPos = chordName.LastIndexOf('/') + 1;
                    Bass = slashPos > 0 ? chordName.Substring(slashPos) : string.Empty;
                    var kindLength = chordName.Length - Root.Length - Bass.Length;
                    if (slashPos > 0) kindLength -= 1; // remove '/' from kind

                    Kind = chordName.Substring(Root.Length, kindLength);
                }
            }
        }

        /// <summary>
        /// Builds one MusicXML measure per entry in measures, adding attributes and directions but
        /// no notes. ticksPerQuarter must run parallel to measures: entry i is the divisions value
        /// for measure i.
        /// </summary>
        private static IEnumerable<ScorePartwisePartMeasure> CreateMeasures(IList<PhoneGuitarTab.Tablature.GuitarPro.Measure> measures,
            IList<int> ticksPerQuarter,
            int? tempo,
            StringTuning stringTuning, Clef clef)
        {
            // Empty input or mismatched list lengths throw before any measure is created.
            var measureCount = measures.Count;
            if (measureCount == 0)
            {
                throw new ArgumentException($"No measures exist");
            }
            if (measures.Count != ticksPerQuarter.Count)
            {
                throw new ArgumentException($"Mismatch in for measure list count {measures.Count} != ticksPerQuarter {ticksPerQuarter.Count}");
            }

            var measureIndex = 0;
            var resultMeasures = MusicXmlFactory.CreateMeasures(measureCount).ToList();
            // Running time signature, key and divisions. Later measures are compared with these,
            // so attributes are written only where a value changes.
            ITimeSignature currentTimeSignature = new TimeSignature(4, 4);
            var currentTonality = 0;
            var currentDivisions = 0;
            foreach (var measure in resultMeasures)
            {
                var gpMeasure = measures[measureIndex];
                var ticksPerQuarterForMeasure = ticksPerQuarter[measureIndex];

                // The first measure always gets full attributes: divisions, string tuning (null
                // for drum tracks), clef, time and key. It also gets a metronome direction when a
                // tempo above zero is given. The key mode is always "major".
                if (measureIndex == 0)
                {
                    currentTimeSignature = new TimeSignature(gpMeasure);
                    currentTonality = (int)gpMeasure.TonalityMeasure;
                    currentDivisions = ticksPerQuarterForMeasure;
                    var attrs = MusicXmlFactory.CreateFirstMeasureAttributes(currentDivisions,
                                                                             stringTuning,
                                                                             clef,
                                                                             currentTimeSignature,
                                                                             new KeySignature(currentTonality, "major"));
                    measure.Add(attrs);
                    if (tempo.HasValue && tempo > 0)
                    {
                        measure.Add(MusicXmlFactory.CreateMetronomeDirection(tempo.Value, "1"));
                    }
                }

                // For the first measure the checks below compare against values just set, so this
                // block only adds something on later measures. Example: divisions 4, 4, 12 gives a
                // divisions change only on the third measure.
                var attributes = new Attributes();

                if (!gpMeasure.IsEqualTo(currentTimeSignature))
                {
                    currentTimeSignature = new TimeSignature(gpMeasure);
                    attributes.Time = new[] { currentTimeSignature.CreateXmlTime() };
                }
                if ((int)gpMeasure.TonalityMeasure != currentTonality)
                {
                    currentTonality = (int)gpMeasure.TonalityMeasure;
                    attributes.Key = MusicXmlFactory.CreateKey(currentTonality, "major").WrapToArray();
                }
                if (currentDivisions != ticksPerQuarterForMeasure)
                {
                    currentDivisions = ticksPerQuarterForMeasure;
                    attributes.SetDivisions(currentDivisions);
                }

                // The attributes element is added only if at least one of divisions, key or time
                // was set, so unchanged measures carry no empty attributes.
                if (attributes.DivisionsSpecified || attributes.Key != null || attributes.Time != null)
                {
                    measure.Add(attributes);
                }

                // A rehearsal direction comes from the measure's marker name, and the factory's
                // null result is skipped.
                var rehearsal = MusicXmlFactory.CreateRehearsalDirection(gpMeasure.PresenceMarker?.Name);
                if (rehearsal != null)
                {
                    measure.Add(rehearsal);
                }
                measureIndex++;
            }
            return resultMeasures;
        }

        /// <summary>
        /// Returns the beats of every track for one source measure, in track order.
        /// MeasureTrackPairs is laid out measure-major: the pair for (measure m, track t) sits at m
        /// * trackCount + t.
        /// </summary>
        private static IEnumerable<Beat> GetAllBeats(GpFile gpFile, int measureIndex)
        {
            return Enumerable.Range(0, gpFile.Body.Tracks.Length).Select(trackIndex =>
                        gpFile.Body.MeasureTrackPairs[measureIndex * gpFile.Body.Tracks.Length
                                                      + trackIndex]
                              .Beats)
                   .SelectMany(beats => beats);
        }

        /// <summary>
        /// Lists the duration of every beat in the measure, across all tracks. It appends one
        /// undotted, untupled duration of the measure's denominator type, so the chosen
        /// ticks-per-quarter can also express the time signature's beat unit.
        /// </summary>
        private static IEnumerable<NotationDuration> GetAllNotationDurations(GpFile gpFile,
                                                                             int measureIndex)
        {
            var durations = GetAllBeats(gpFile, measureIndex).Select(it => it.ToNotationDuration())
                                                             .Append(new NotationDuration(gpFile.Body
                                                                                                .Measures[measureIndex]
                                                                                                .DenominatorType(), 0, null));
            return durations;
        }

        /// <summary>
        /// Builds the whole score-partwise document. Each output measure position maps to a source
        /// measure index through RolledOutMeasureIndices. Tracks are converted one at a time, each
        /// as a separate part sharing the same measure layout.
        /// </summary>
        public static ScorePartwise ConvertToMusicXml(GpFile gpFile)
        {
            var rolledOutMeasureIndices = gpFile.RolledOutMeasureIndices();
            var measures = rolledOutMeasureIndices.Select(index => gpFile.Body.Measures[index]).ToList();
            // Divisions are computed per source measure from all tracks together, then remapped
            // through the index list. Every output copy of a source measure, in every part,
            // therefore uses the same ticks-per-quarter.
            var ticksPerQuarter = Enumerable.Range(0, gpFile.Body.Measures.Length)
                                            .Select(i => GetAllNotationDurations(gpFile, i))
                                            .Select(durations => NotationDuration.GetSufficientTicksPerQuarter(durations.ToList()))
                                            .ToList();
            var ticksPerQuarterForMeasures = rolledOutMeasureIndices.Select(index => ticksPerQuarter[index])
                                             .ToList();

            var scoreParts = new List<ScorePartwisePart>();
            var partListEntries = new List<object>();
            // Declared outside the track loop, so the set passed to each drum part holds
            // percussion sounds from every drum track converted so far.
            var percussionInstruments = new HashSet<MidiPercussion>();
            for (var trackIndex = 0; trackIndex < gpFile.Body.Tracks.Length; trackIndex++)
            {
                var track = gpFile.Body.Tracks[trackIndex];
                // Only the first StringNumber tunings are used, and the capo height is applied.
                // The array lengths below follow this string count.
                var stringTuning = new StringTuning(track.StringTuning.Take(track.StringNumber), track.CapoHeight);
                var measureItems = CreateMeasures(measures,
                                                  ticksPerQuarterForMeasures,
                                                  gpFile.Header
                                                        .AdditionalInfo
                                                        .Tempo,
                                                  track.IsDrumsTrack ? null : stringTuning,
                                                  track.IsDrumsTrack
                                                      ? Clef.CreatePercussionClef()
                                                      : Clef.CreateTabClef()).ToList();

                // Per-string carry-over state, indexed by Guitar Pro string index. tiedNotes holds
                // the last note element emitted on the string and nextTieableNotes its fret.
                // lastSlideIsDown marks that the last note started a slide. slideOnTheFly marks
                // that it had a hammer-on or pull-off. None of these reset between measures.
                var nextTieableNotes = new int[stringTuning.OpenStringMidiNotes.Length];
                MusicXMLUtils.Structure.Note[] tiedNotes = new MusicXMLUtils.Structure.Note[stringTuning.OpenStringMidiNotes.Length];
                var lastSlideIsDown = new bool[stringTuning.OpenStringMidiNotes.Length];
                var slideOnTheFly = new bool[stringTuning.OpenStringMidiNotes.Length];

                for (var measureIndex = 0; measureIndex < measureItems.Count; measureIndex++)
                {
                    var voice = 1;
                    var rolledOutMeasureIndex = rolledOutMeasureIndices[measureIndex];
                    var measure = gpFile.Body.Measures[rolledOutMeasureIndex];
                    var scorePartwisePartMeasure = measureItems[measureIndex];
                    // Despite the name, this holds the measure's ticks-per-quarter (divisions). It
                    // is passed wherever a ticks-per-quarter value is expected, and the measure
                    // length in ticks is measureDuration below.
                    var measureDurationInTicks = ticksPerQuarterForMeasures[measureIndex];

                    // Tempo changes from every track of this source measure are placed at their
                    // onset ticks in voice "1" of each part.
                    scorePartwisePartMeasure.Items.AddRange(
                                                            gpFile.CreateTempoChanges(rolledOutMeasureIndex,
                                                                measureDurationInTicks)
                                                                  .ToMeasureItems("1"));

                    // Sharps or flats for spelling pitches are chosen from the measure's key. A
                    // note flagged IsSwapAccidentals uses the opposite choice.
                    var useSharps = KeySignature.UseSharps((int)measure.TonalityMeasure);

                    var measureDuration = measure.GetMeasureDurationInTicks(measureDurationInTicks);
                    var accumulatedMeasureDuration = 0;

                    // Same index as m * trackCount + t; the -1 and +1 cancel.
                    var beats = gpFile.Body.MeasureTrackPairs[rolledOutMeasureIndex * gpFile.Body.Tracks.Length - 1 + trackIndex + 1].Beats;
                    foreach (var gpBeat in beats)
                    {
                        // Beats for several voices follow one another in the list. When the
                        // running total reaches exactly one full measure, a backup of the measure
                        // length rewinds time and the following beats go to the next voice number.
                        if (accumulatedMeasureDuration == measureDuration)
                        {
                            scorePartwisePartMeasure.Add(new MusicXMLUtils.Structure.Backup() { Duration = measureDuration });
                            accumulatedMeasureDuration -= measureDuration;
                            voice += 1;
                        }
                        // Chord symbols and beat text are added before the beat's notes, so they
                        // are placed at the beat's onset.
                        var harmony = CreateHarmony(gpBeat.ChordDiagram);
                        if (harmony != null)
                        {
                            scorePartwisePartMeasure.Add(harmony);
                        }
                        if (!string.IsNullOrEmpty(gpBeat.Text))
                        {
                            scorePartwisePartMeasure.Add(CreateWordsDirection(gpBeat.Text, "1"));
                        }
                        var notationDuration = gpBeat.ToNotationDuration();
                        var currentNoteDurationInTicks = notationDuration.ToTicks(measureDurationInTicks);
                        accumulatedMeasureDuration += currentNoteDurationInTicks;

                        // Empty and rest beats become a single rest of the beat's duration in the
                        // current voice. Their notes are skipped.
                        if (gpBeat.EmptyBit || gpBeat.RestBit)
                        {
                            scorePartwisePartMeasure.Add(
                                                         MusicXmlFactory.CreateRest(
                                                             currentNoteDurationInTicks,
                                                             notationDuration,
                                                             voice.ToString()));
                            continue;
                        }

                        for (int i = 0, len = gpBeat.Notes.Length; i < len; i++)
                        {
                            var gpNote = gpBeat.Notes[i];
                            var gpNoteFretNumber = gpNote.FretNumber;
                            var hasTie = false;
                            // A tie note takes its fret from the previous note on the same string,
                            // which gets a tie start while this note gets a tie stop. With no
                            // earlier note on that string, the tie is ignored and the note's own
                            // fret is used.
                            if (gpNote.IsTieNote)
                            {
                                var note = tiedNotes[gpNote.StringIndex];
                                if (note != null)
                                {
                                    gpNoteFretNumber = nextTieableNotes[gpNote.StringIndex];
                                    note.AddTie(StartStop.Start);
                                    hasTie = true;
                                }
                            }
                            var stringAndFret = new StringAndFret(gpNote.StringIndex, gpNoteFretNumber, gpNote.IsDeadNote);
                            var midiNote = stringAndFret.ToMidi(stringTuning);
                            // Every note after the first in a beat is marked as a chord member, so
                            // it shares the first note's onset instead of advancing time.
                            var isChord = i > 0;

                            MusicXMLUtils.Structure.Note noteElement;
                            if (track.IsDrumsTrack)
                            {
                                // On drum tracks, the MIDI number computed from string and fret is
                                // used directly as the percussion sound, and no tablature
                                // technical element is produced.
                                var midiPercussion = (MidiPercussion)midiNote;
                                percussionInstruments.Add(midiPercussion);
                                noteElement = MusicXmlFactory.CreatePercussionNote(
                                    midiPercussion,
                                    currentNoteDurationInTicks,
                                    notationDuration,
                                    isChord,
                                    voice.ToString());
                            }
                            else
                            {
                                var pitch = Utilities.GetPitchForMidiNote(
                                    midiNote,
                                    gpNote.IsSwapAccidentals ? !useSharps : useSharps);

                                noteElement = MusicXmlFactory.CreatePitchedNote(pitch, currentNoteDurationInTicks, notationDuration, isChord, voice.ToString());

                                if (gpNote.IsDeadNote)
                                {
                                    // A dead note keeps its computed pitch but is drawn with an X
                                    // notehead.
                                    noteElement.Notehead = new Notehead() { Value = NoteheadValue.X };
                                }
                            }

                            if (hasTie)
                            {
                                noteElement.AddTie(StartStop.Stop);
                            }

                            // A slide started on the previous note of this string ends here. A
                            // note can both end one slide and start another, in that order.
                            if (lastSlideIsDown[gpNote.StringIndex])
                            {
                                noteElement.AddNotationItem(new Slide() { Type = StartStop.Stop });
                                lastSlideIsDown[gpNote.StringIndex] = false;
                            }
                            if (gpNote.HasDownslideOnFinish())
                            {
                                noteElement.AddNotationItem(new Slide() { Type = StartStop.Start });
                                lastSlideIsDown[gpNote.StringIndex] = true;
                            }

                            // Strum direction goes only on the first note of the beat. If the
                            // previous note on this string had a hammer-on or pull-off, that note
                            // is passed so the legato arc can be started on it and stopped on this
                            // one.
                            var technical = track.IsDrumsTrack ? null :
                                CreateTechnical(i == 0 ? StrummingDirectionLoader.ParseBeatDirection(gpBeat).ToTechnicalItem() : null,
                                                gpNote,
                                                stringAndFret,
                                                slideOnTheFly[gpNote.StringIndex] ? tiedNotes[gpNote.StringIndex] : null);
                            if (technical != null)
                            {
                                noteElement.AddNotationItem(technical);
                            }
                            scorePartwisePartMeasure.Add(noteElement);
                            // Recorded after emission so that the next note on this string, in
                            // this or a later measure, can tie, slide or hammer from this one.
                            tiedNotes[gpNote.StringIndex] = noteElement;
                            nextTieableNotes[gpNote.StringIndex] = gpNoteFretNumber;
                            slideOnTheFly[gpNote.StringIndex] = gpNote.HasHammerOn();
                        }
                    }
                    // Fill remainder of the measure (if any) with rest(s)
                    var remainder = measureDuration - scorePartwisePartMeasure.AdvancingTicks().Sum();
                    if (remainder > 0)
                    {
                        var ticksInRest = Utilities.BreakdownTickDurations(remainder, measureDurationInTicks, new[] { Fraction.Unit, new Fraction(3, 2) });
                        foreach (var tick in ticksInRest)
                        {
                            var restType = NotationDuration.FromTicks(tick, measureDurationInTicks);
                            scorePartwisePartMeasure.Add(MusicXmlFactory.CreateRest(tick, restType, "1"));
                            // ignoring specifying voice here since we don't want rests to be accumulated to voices, but Musescore has no problems with that
                        }
                    }
                    // Beams, stems and accidentals are computed only after all notes and padding
                    // rests are in the measure, since both look at the measure's note list as a
                    // whole.
                    var notes = scorePartwisePartMeasure.Items.OfType<MusicXMLUtils.Structure.Note>().ToList();
                    BeamAndStemHelpers.GenerateBeamsAndStems(notes, BeamAndStemHelpers.GetMaxTicksPerBeamGroup(measureDurationInTicks, measure),
                                                             Clef.GuessClefBasedOnTuning(stringTuning).GetStaffCenterLinePitch());
                    Measure.GenerateAccidentals((int)measure.TonalityMeasure, notes);
                }
                // Drum tracks get a part listing the collected percussion sounds. Other tracks get
                // a part built from their MIDI channel. The part id links the part-list entry to
                // the ScorePartwisePart.
                var partId = track.IsDrumsTrack ?
                    MusicXmlFactory.CreateDrumsScorePart(gpFile.Body.Tracks[trackIndex].Name,
                                                                       trackIndex + 1,
                                                                       percussionInstruments) :
                    gpFile.CreateMusicXmlPart(trackIndex);
                partListEntries.Add(partId);
                var scorePart = new ScorePartwisePart() { Id = partId.Id, Measure = measureItems };
                scoreParts.Add(scorePart);
            }
            return new ScorePartwise() { Version = "3.0", MovementTitle = gpFile.Header.Tablature.Title, PartList = new PartList() { Items = partListEntries.ToArray() }, Part = scoreParts.ToArray() };
        }

        /// <summary>
        /// Wraps free text from a beat in a words direction for the given voice.
        /// </summary>
        private static Direction CreateWordsDirection(string text, string voice)
        {
            var words = new FormattedText() { Value = text };
            var directionType = new DirectionType();
            directionType.AddItem(DirectionTypeItem.Words, words);
            return MusicXmlExtensions.CreateDirection(directionType, voice);
        }

        /// <summary>
        /// Collects tempo changes from every track of one source measure. Each change is stamped
        /// with the tick at which its beat starts within its own track, and the result is sorted by
        /// onset. Example: with ticksPerQuarter 4, a tempo change on the third of three quarter
        /// beats has onset 8.
        /// </summary>
        private static List<MusicChangeEvent<Tempo>> CreateTempoChanges(this GpFile gpFile, int measureIndex, int ticksPerQuarter)
        {
            var tempoChanges = new List<MusicChangeEvent<Tempo>>();
            var trackCount = gpFile.Body.Tracks.Length;
            var firstPairIndex = trackCount * measureIndex;
            for (var trackIndex = 0; trackIndex < trackCount; trackIndex++)
            {
                var measureTrackPair = gpFile.Body.MeasureTrackPairs[firstPairIndex + trackIndex];
                var onsetTick = 0;
                foreach (var beat in measureTrackPair.Beats)
                {
                    int? newTempo = beat?.MixTableChange?.Tempo?.NewValue;
                    // Only tempos above zero count; a missing or zero value adds nothing, but the
                    // beat's length still advances the onset.
                    if (newTempo.HasValue && newTempo > 0)
                    {
                        tempoChanges.Add(new MusicChangeEvent<Tempo>(new Tempo(newTempo.Value, null), 0, onsetTick));
                    }
                    var beatTicks = beat.ToNotationDuration().ToTicks(ticksPerQuarter);
                    onsetTick += beatTicks;
                }
            }
            Utilities.SortByOnsetTick(tempoChanges);
            return tempoChanges;
        }

        /// <summary>
        /// Public entry point. It runs the full MusicXML conversion and wraps the result in a
        /// Score.
        /// </summary>
        public static Score ConvertGuitarProToMusicScore(GpFile gpFile)
        {
            var score = new Score(ConvertToMusicXml(gpFile));
            return score;
        }

        /// <summary>
        /// Maps a chord name to a KindValue by its kind text only, ignoring root and bass. Matching
        /// is done on the lowercased kind with the listed alterations removed. Example: "C7#9"
        /// gives kind "7#9", reduced to "7", then matched through GetChordTypeString.
        /// </summary>
        public static KindValue GetChordKindForChordName(string chordName)
        {
            var actualChordName = new ParsedChordName(chordName).Kind.ToLower(CultureInfo.InvariantCulture);
            foreach (var alteration in AlterationsToRemoveFromChordKind)
            {
                actualChordName = actualChordName.Replace(alteration, string.Empty);
            }
            // An empty kind, as in "C" or "C/G", means major. A few spellings are special-cased
            // before the general lookup.
            if (string.IsNullOrEmpty(actualChordName)) return KindValue.Major;
            if (actualChordName == "m7(b5)") return KindValue.HalfDiminished;
            if (actualChordName == "mmaj7") return KindValue.MajorMinor;
            if (actualChordName == "maj6") return KindValue.MajorSixth;
            // Tries every kind value from Major up to, but not including, Other against its
            // canonical string. The sus suffix checks run only when no exact match is found.
            for (var chordType = KindValue.Major; chordType < KindValue.Other; chordType++)
            {
                if (Utilities.GetChordTypeString(chordType) == actualChordName) return chordType;
            }
            if (actualChordName.EndsWith("sus4"))
            {
                return KindValue.SuspendedFourth;
            }
            if (actualChordName.EndsWith("sus2"))
            {
                return KindValue.SuspendedSecond;
            }
            return KindValue.Other;
        }

        /// <summary>
        /// Builds a chord-symbol element from a beat's chord diagram. It returns null when there is
        /// no diagram, no name, no parsable root, or a kind that maps to None or Other, so such
        /// chords are left out of the score.
        /// </summary>
        private static MusicXMLUtils.Structure.Harmony CreateHarmony(ChordDiagram chordDiagram)
        {
            if (chordDiagram == null) return null;
            // Names are trimmed of trailing NUL characters before use, so a name of only NULs
            // counts as empty.
            var chordName = chordDiagram.Name.TrimEnd('\0');
            if (string.IsNullOrEmpty(chordName)) return null;
            // The name "O" is emitted as root E with kind Other and display text "O", skipping
            // normal parsing.
            if (chordName == "O")
            {
                var result = new MusicXMLUtils.Structure.Harmony();
                result.SetSingleRoot(new Root(Step.E, 0));
                result.SetSingleKindValue(KindValue.Other);
                result.Kind.Single().Text = "O";
                return result;
            }

            var parsedChordName = new ParsedChordName(chordName);
            var root = StepAndAlter.CreateFrom(parsedChordName.Root)?.ToRoot();
            if (root == null) return null;

            var kindValue = GetChordKindForChordName(chordName);
            if (kindValue == KindValue.None || kindValue == KindValue.Other) return null;
            var harmony = new MusicXMLUtils.Structure.Harmony();
            harmony.SetSingleRoot(root);
            harmony.SetSingleKindValue(kindValue);
            // The bass is set from the text after the slash and may be null when there is none.
            harmony.SetSingleBass(StepAndAlter.CreateFrom(parsedChordName.Bass)?.ToBass());
            // When the written kind differs from the canonical string, such as "7#9" or a
            // different case, the original text is kept as display text so the symbol reads as
            // written.
            if (Utilities.GetChordTypeString(kindValue) != parsedChordName.Kind)
            {
                var kind = harmony.Kind.Single();
                kind.Text = parsedChordName.Kind;
            }

            // At most one degree is added. The checks run on the original, case-sensitive kind,
            // and the first match wins, so "add9" is tested before "addb9" and "add#11".
            if (parsedChordName.Kind == "7sus4")
            {
                harmony.Degree = new[]
                                 {
                                     new Degree()
                                     {
                                         DegreeValue = new DegreeValue() { Value = "7" },
                                         DegreeAlter = new DegreeAlter() { Value = 0 },
                                         DegreeType = new DegreeType() { Value = DegreeTypeValue.Add }
                                     }
                                 };
            }
            else if (parsedChordName.Kind.Contains("add9"))
            {
                harmony.Degree = new[]
                                 {
                                     new Degree()
                                     {
                                         DegreeValue = new DegreeValue() { Value = "9" },
                                         DegreeAlter = new DegreeAlter() { Value = 0 },
                                         DegreeType = new DegreeType() { Value = DegreeTypeValue.Add }
                                     }
                                 };
            }
            else if (parsedChordName.Kind.Contains("addb9"))
            {
                harmony.Degree = new[]
                                 {
                                     new Degree()
                                     {
                                         DegreeValue = new DegreeValue() { Value = "9" },
                                         DegreeAlter = new DegreeAlter() { Value = -1 },
                                         DegreeType = new DegreeType() { Value = DegreeTypeValue.Add }
                                     }
                                 };
            }
            else if (parsedChordName.Kind.Contains("add#11"))
            {
                harmony.Degree = new[]
                                 {
                                     new Degree()
                                     {
                                         DegreeValue = new DegreeValue() { Value = "11" },
                                         DegreeAlter = new DegreeAlter() { Value = 1 },
                                         DegreeType = new DegreeType() { Value = DegreeTypeValue.Add }
                                     }
                                 };
            }
            return harmony;
        }

        /// <summary>
        /// True only when the note's effects exist and mark a hammer-on or pull-off; a null note or
        /// null effects give false.
        /// </summary>
        private static bool HasHammerOn(this PhoneGuitarTab.Tablature.GuitarPro.Note note) =>
            note?.Effects?.HammerOnPullOff == true;

        /// <summary>
        /// True for a legato or shift slide on the note. ConvertToMusicXml then opens a slide that
        /// the next note on the same string closes.
        /// </summary>
        private static bool HasDownslideOnFinish(this PhoneGuitarTab.Tablature.GuitarPro.Note note) =>
            note?.Effects?.Slide == PhoneGuitarTab.Tablature.GuitarPro.Slide.LegatoSlide ||
            note?.Effects?.Slide == PhoneGuitarTab.Tablature.GuitarPro.Slide.ShiftSlide;

        /// <summary>
        /// Converts a Guitar Pro bend value to semitones at 0.02 per unit: 50 gives 1 semitone, 100
        /// gives 2.
        /// </summary>
        public static float ConvertGpBendValueToSemitones(this int value)
        {
            return 0.02f * value;
        }

        /// <summary>
        /// Scales a bend point position by 100/60. Position 12 gives 20 and 60 gives 100.
        /// </summary>
        private static decimal PitchDifferentialToGpSeconds(int pitchDifferential) =>
            100.0M * pitchDifferential / 60M;

        /// <summary>
        /// Pre-bend for a note that starts already bent. The alter is the negated semitone value of
        /// the point, so a first point of 50 gives -1.
        /// </summary>
        private static Bend GetBendFrom(BendPoint[] bendPoints, int index = 0) => new Bend
                                                                                  {
                                                                                      BendAlter = (decimal)(-ConvertGpBendValueToSemitones(bendPoints[index].Value)),
                                                                                      Item = new Empty(),
                                                                                      ItemElementName = ItemChoiceType1.PreBend
                                                                                  };

        /// <summary>
        /// One rising bend between point index and index + 1. The alter is the semitone difference,
        /// and the first and last beats come from the two positions.
        /// </summary>
        private static Bend GetBendFromSegment(BendPoint[] bendPoints, int index)
        {
            var start = bendPoints[index];
            var end = bendPoints[index + 1];
            return new Bend
                   {
                       BendAlter = (decimal)ConvertGpBendValueToSemitones(end.Value - start.Value),
                       FirstBeatSpecified = true,
                       FirstBeat = PitchDifferentialToGpSeconds(start.Position),
                       LastBeatSpecified = true,
                       LastBeat = PitchDifferentialToGpSeconds(end.Position)
                   };
        }

        /// <summary>
        /// Same as a segment bend, but marked as a release. It is used for falling segments, so the
        /// alter is negative.
        /// </summary>
        private static Bend GetReleaseFrom(BendPoint[] bendPoints, int index)
        {
            var start = bendPoints[index];
            var end = bendPoints[index + 1];
            return new Bend
                   {
                       BendAlter = (decimal)ConvertGpBendValueToSemitones(end.Value - start.Value),
                       Item = new Empty(),
                       ItemElementName = ItemChoiceType1.Release,
                       FirstBeatSpecified = true,
                       FirstBeat = PitchDifferentialToGpSeconds(start.Position),
                       LastBeatSpecified = true,
                       LastBeat = PitchDifferentialToGpSeconds(end.Position)
                   };
        }

        /// <summary>
        /// Pairs each bend point with the next and returns the index of the first point of every
        /// pair whose values satisfy the comparison. Four points give three pairs, indexed 0 to 2.
        /// </summary>
        internal static IEnumerable<int> GetTurningPointIndicesOfCondition(BendPoint[] bendPoints, Func<int, int, bool> cmpStartEndValue) =>
            bendPoints.ZipWith(bendPoints.Skip(1), (start, end, i) => new { StartVal = start.Value, EndVal = end.Value, Index = i })
                      .Where(it => cmpStartEndValue(it.StartVal, it.EndVal))
                      .Select(it => it.Index);

        /// <summary>
        /// Splits a Guitar Pro bend into MusicXML bend elements. A missing bend or one with Value 0
        /// returns null, which the caller treats as none. The result is a deferred query over the
        /// points.
        /// </summary>
        internal static IEnumerable<Bend> GetBends(PhoneGuitarTab.Tablature.GuitarPro.Bend bend)
        {
            if (bend == null || bend.Value == 0) return null;

            var bendPointList = bend.Points;
            // A pre-bend is emitted only when the first point is already above zero. Rising pairs
            // become bends and falling pairs become releases; flat pairs produce nothing.
            var prebends = (bendPointList[0].Value > 0 ? new[] { 0 }.AsEnumerable() : Enumerable.Empty<int>());
            var warps = GetTurningPointIndicesOfCondition(bendPointList, (startVal, endVal) => startVal < endVal);
            var resumes = GetTurningPointIndicesOfCondition(bendPointList, (startVal, endVal) => startVal > endVal);
            var res = prebends.Select(index => new { Index = index, Bend = GetBendFrom(bendPointList, index) })
                              .Concat(warps.Select(index => new { Index = index, Bend = GetBendFromSegment(bendPointList, index) }))
                              .Concat(resumes.Select(index => new { Index = index, Bend = GetReleaseFrom(bendPointList, index) }))
                              .OrderBy(it => it.Index)
                              .Select(it => it.Bend);
            return res;
        }

        /// <summary>
        /// Builds the technical notation for one note: strum direction, string and fret, hammer-on
        /// or pull-off, left-hand fingering, right-hand pluck and bends. It returns null if no item
        /// was added. technical.Items is read only after the item adder has been disposed.
        /// </summary>
        private static MusicXMLUtils.Structure.Technical CreateTechnical(MusicXMLUtils.Structure.TechnicalItem? strumDirection, PhoneGuitarTab.Tablature.GuitarPro.Note gpNote, StringAndFret stringAndFret, MusicXMLUtils.Structure.Note slidePitchSource)
        {
            var technical = new MusicXMLUtils.Structure.Technical();
            using (var technicalItems = technical.GetItemAdder())
            {
                if (strumDirection.HasValue)
                {
                    technicalItems.Add(strumDirection.Value, new EmptyPlacement());
                }
                if (stringAndFret != null)
                {
                    technicalItems.Add(MusicXMLUtils.Structure.TechnicalItem.String, stringAndFret.CreateString());
                    technicalItems.Add(MusicXMLUtils.Structure.TechnicalItem.Fret, stringAndFret.CreateFret());
                    if (slidePitchSource != null)
                    {
                        // When this note's fret is higher than the previous note's, it is a
                        // hammer-on; otherwise, including equal frets, it is a pull-off. The start
                        // marker goes in a new technical element on the previous note, and the
                        // stop marker goes on this one.
                        var down = stringAndFret.Fret > slidePitchSource.GetStringAndFret().Fret;
                        var technicalItem = down ? TechnicalItem.HammerOn : TechnicalItem.PullOff;
                        var value = MusicXmlFactory.CreateHammerOnPullOff(StartStop.Start, technicalItem);
                        var tech = new Technical();
                        tech.AddItem(technicalItem, value);
                        slidePitchSource.AddNotationItem(tech);
                        var endValue = MusicXmlFactory.CreateHammerOnPullOff(StartStop.Stop, technicalItem);
                        technicalItems.Add(technicalItem, endValue);
                    }
                }
                // Left-hand fingering is written as a number. NoFinger maps to 0, which is still
                // written, while Unknown and unlisted values write nothing.
                var gpFingering = ToMusicXmlFingerNumber(gpNote.FingeringLeftHand);
                if (gpFingering.HasValue)
                {
                    technicalItems.Add(TechnicalItem.Fingering, new MusicXMLUtils.Structure.Fingering() { Value = gpFingering.Value.ToString() });
                }
                // Right-hand fingering numbers 1 to 4 become the pluck letters p, i, m and a.
                // NoFinger (0) and the little finger (5) map to no pluck marking.
                var buzzType = ToMusicXmlFingerNumber(gpNote.FingeringRightHand).ToMusicScoreFingerBuzzType();
                if (buzzType != null)
                {
                    technicalItems.Add(TechnicalItem.Pluck, new PlacementText { Value = buzzType });
                }
                var bendInfo = gpNote.Effects?.Bend;
                foreach (var bend in (GetBends(bendInfo) ?? Enumerable.Empty<Bend>()))
                {
                    technicalItems.Add(TechnicalItem.Bend, bend);
                }
            }
            return technical.Items != null ? technical : null;
        }

        /// <summary>
        /// Numbers the Guitar Pro fingers from 0 for no finger to 5 for the little finger; Unknown
        /// and any other value give null.
        /// </summary>
        private static int? ToMusicXmlFingerNumber(GpFingering fingering)
        {
            switch (fingering)
            {
                case GpFingering.NoFinger: return 0;
                case GpFingering.Thumb: return 1;
                case GpFingering.Index: return 2;
                case GpFingering.MiddleFinger: return 3;
                case GpFingering.RingFinger: return 4;
                case GpFingering.LittleFinger: return 5;
                case GpFingering.Unknown:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Turns a finger number into a pluck letter; null or any number outside 1 to 4 gives null.
        /// </summary>
        private static string ToMusicScoreFingerBuzzType(this int? selectedFingerNumber)
        {
            if (selectedFingerNumber == null) return null;
            switch (selectedFingerNumber.Value)
            {
                case 1: return "p";
                case 2: return "i";
                case 3: return "m";
                case 4: return "a";
            }
            return null;
        }

        /// <summary>
        /// Builds a pitched part from the track's MIDI channel. The channel table is indexed by the
        /// track's channel number, and the channel's instrument number is cast directly to a MIDI
        /// instrument.
        /// </summary>
        private static ScorePart CreateMusicXmlPart(this GpFile gpFile, int trackIndex)
        {
            var track = gpFile.Body.Tracks[trackIndex];
            var gpTrackChannel = gpFile.Header.AdditionalInfo.MidiChannels[track.Channel];
            var instrument = (MidiUtilities.MidiInstrument)gpTrackChannel.Instrument;
            return MusicXmlFactory.CreateScorePart(track.Name,
                                                                       trackIndex + 1,
                                                                       instrument,
                                                                       gpTrackChannel.Volume,
                                                                       gpTrackChannel.Balance);
        }

        /// <summary>
        /// Maps the Fingering enum back to the Guitar Pro finger. Thumb has no case, so it gives
        /// null, like any other unlisted value.
        /// </summary>
        public static GpFingering? MusicScoreFingeringToGpFingering(this Fingering fingering)
        {
            switch (fingering)
            {
                case Fingering.NoFinger: return GpFingering.NoFinger;
                case Fingering.Index: return GpFingering.Index;
                case Fingering.MiddleFinger: return GpFingering.MiddleFinger;
                case Fingering.RingFinger: return GpFingering.RingFinger;
                case Fingering.LittleFinger:
                    return GpFingering.LittleFinger;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Any duration not listed, as well as Whole, maps to a whole note type.
        /// </summary>
        private static NoteTypeValue ToNoteType(this Duration noteDurationInTicks)
        {
            switch (noteDurationInTicks)
            {
                case Duration.Whole:
                default:
                    return NoteTypeValue.Whole;
                case Duration.Half: return NoteTypeValue.Half;
                case Duration.Quarter: return NoteTypeValue.Quarter;
                case Duration.Eighth: return NoteTypeValue.Eighth;
                case Duration.Sixteenth: return NoteTypeValue.Item16th;
                case Duration.ThirtySecond: return NoteTypeValue.Item32nd;
                case Duration.SixtyFourth: return NoteTypeValue.Item64th;
                case Duration.HundredTwentyEighth: return NoteTypeValue.Item128th;
            }
        }

        /// <summary>
        /// Combines note type, a single dot when the dotted flag is set, and any tuplet ratio into
        /// one notation duration. Both divisions selection and tick counting use this.
        /// </summary>
        internal static NotationDuration ToNotationDuration(this Beat gpBeat)
        {
            var type = gpBeat.Duration.ToNoteType();
            var dotted = gpBeat.DottedNotes ? 1 : 0;
            var timeModification = gpBeat.GetTimeModification();
            return new NotationDuration(type, dotted, timeModification);
        }

        /// <summary>
        /// Maps a tuplet count to actual-over-normal notes, such as 3 in the time of 2 or 5 in the
        /// time of 4. Counts with no case, including 0 and 2, mean no tuplet.
        /// </summary>
        private static TimeModification GetTimeModification(this Beat gpBeat)
        {
            switch (gpBeat.NTuplet)
            {
                case 3: return new TimeModification(3, 2);
                case 5: return new TimeModification(5, 4);
                case 6: return new TimeModification(6, 4);
                case 7: return new TimeModification(7, 4);
                case 9: return new TimeModification(9, 8);
                case 10: return new TimeModification(10, 8);
                case 11: return new TimeModification(11, 8);
                case 12: return new TimeModification(12, 8);
                case 13: return new TimeModification(13, 8);
                default: return null;
            }
        }
    }
}
