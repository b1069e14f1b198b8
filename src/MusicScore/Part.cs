using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ChromaSources;
using JetBrains.Annotations;
using MusicXMLUtils.Structure;

namespace MusicScore
{
    public class Part : ITrack
    {
        /// <summary>
        /// Accumulates the notes of one annotated region from its start group until an end
        /// annotation closes it.
        /// </summary>
        private sealed class RegionChordInfo
        {
            private readonly string _rawAnnotation;
            private readonly ScoreRegionType _regionType;
            private readonly Note _regionRootChordNote;

            private readonly List<Note> _regionChordNotes;

            public RegionChordInfo(string rawAnnotation, ScoreRegionType regionType, Note regionRootChordNote)
            {
                this._rawAnnotation = rawAnnotation;
                this._regionType = regionType;
                this._regionRootChordNote = regionRootChordNote;
                _regionChordNotes = new List<Note>();
            }

            public void AddChordNotes(IEnumerable<Note> chordNotes)
            {
                _regionChordNotes.AddRange(chordNotes);
            }

            public ScoreRegion ToScoreRegion(Note lastRegionChordNote)
            {
                return new ScoreRegion(_rawAnnotation, _regionType, _regionRootChordNote, lastRegionChordNote,
                    _regionChordNotes);
            }
        }

        private class ChromaNote : INote
        {
            public ChromaNote(Measure measure, Note note)
            {
                // Ticks are converted to quarter-note units, e.g. onset 960 at 480 ticks per
                // quarter gives 2.0.
                Onset = (float)note.OnsetTick / measure.TicksPerQuarter;
                Duration = (float)note.Duration / measure.TicksPerQuarter;
                // A note without pitch is a rest, given zero amplitude and the default pitch
                // class.
                if (note.NotePitch != null)
                {
                    Amplitude = 1f;
                    PitchClass = note.NotePitch.GetPitchClass();
                }
                else
                {
                    Amplitude = 0f;
                }
            }

            public float Onset { get; }

            public float Duration { get; }

            public float Amplitude { get; }

            public PitchClass PitchClass { get; }
        }

        /// <summary>
        /// Information stating which part of the musicXml file this
        /// score.part is derived from.
        /// </summary>
        private readonly ScorePart _scorePart;
       
        public readonly StringTuning StringTuning;

        /// <summary>
        /// List of the measures in the score
        /// </summary>
        public ReadOnlyCollection<Measure> Measures { get; }

        /// <summary>
        /// Links the tied notes of every measure to the notes they are tied to, in this measure or
        /// the next. Ties already linked are kept, so calling it again changes nothing.
        /// </summary>
        public void CreateTiedNoteReferences()
        {
            for (int i = 0; i < Measures.Count; i++)
            {
                Measures[i].CreateTiedNoteReferences(i > 0 ? Measures[i - 1] : null);
            }
        }

        private readonly List<Measure> _measures;

        /// <summary>
        /// Whether this part contains percussion clefs (i,e. this part contains drums).
        /// </summary>
        public readonly bool ContainsPercussion = false;
        public readonly List<ScoreRegion> ScoreRegions = new List<ScoreRegion>();

        /// <summary>
        /// Staff count comes from the first measure only; zero for an empty part cannot occur since
        /// the constructor requires a measure.
        /// </summary>
        public int StaffCount => _measures.FirstOrDefault()?.Staves ?? 0;

        /// <summary>
        /// The name of this score part, from the musicXml file.
        /// </summary>
        public PartName PartName => _scorePart.PartName;

        /// <summary>
        /// The instrument to use when notating. For a guitar track, this
        /// should indicate a guitar.
        /// </summary>
        /// <remarks>
        /// This should be a singleton array.
        /// </remarks>
        public ScoreInstrument[] ScoreInstrument => _scorePart.ScoreInstrument;

        /// <summary>
        /// The instrument to use for playback.
        /// </summary>
        /// <remarks>
        /// This should be a singleton array.
        /// </remarks>
        public MidiInstrument[] MidiInstrument => _scorePart.MidiInstrument;
      
      

        public Part(ScorePartwisePart scorePartwisePart, ScorePart scorePart)
        {   
            if (scorePartwisePart == null)
            {
                throw new ArgumentException("ScorePartwisePart is null.");
            }
            if (scorePart == null)
            {
                throw new ArgumentException("ScorePart is null.");
            }
            if (scorePartwisePart.Measure == null || scorePartwisePart.Measure.Count == 0)
            {
                throw new ArgumentException("ScorePartwisePart must have at least one measure.");
            }

            this._scorePart = scorePart;

            var attributes = scorePartwisePart.Measure.First().GetAttributes().FirstOrDefault();
            // Only the first measure's first attributes are examined, and the first staff detail
            // yielding a tuning wins; null when none does.
            StringTuning = attributes?.StaffDetails?.Select(MusicXmlExtensions.GetStringTuning).FirstOrDefault(stringTuning => stringTuning != null);

            // The tuning-based clef only applies where a measure gives no clef of its own; with no
            // tuning there is no fallback.
            Clef fallbackClef = StringTuning != null ? Clef.GuessClefBasedOnTuning(StringTuning) : null;
            _measures = new List<Measure>
            {
                new Measure(scorePartwisePart.Measure.First(), null, fallbackClef)
            };
            foreach (var measure in scorePartwisePart.Measure.Skip(1))
            {
                // Each measure is built with the previous one so it can inherit state; measures
                // must therefore be created strictly in order.
                _measures.Add(new Measure(measure, _measures.Last(), fallbackClef));
            }
            
            // A single percussion clef change anywhere marks the whole part as percussion, which
            // also disables chroma.
            ContainsPercussion = _measures
                .SelectMany(measure => measure.MeasureElements.OfType<MusicChangeEvent<Clef>>())
                .Any(clefChange => clefChange.Item.Sign == ClefSign.Percussion);

            // Link up fingerings:
            // For each staff (there'll be 1 for guitar)
            //  for each pitch
            //      find an explicit fingering if there is one
            //      if there is, give all notes of this pitch will be given this fingering
            var staves = _measures.SelectMany(measure => measure.MeasureElements.OfType<IStaffIndexable>())
                .Select(element => element.Staff)
                .Distinct();
            foreach (var staff in staves)
            {
               LinkUpFingerings(_measures, staff);
            }

            Measures = _measures.AsReadOnly();

            FindScoreRegions();
        }

        private void FindScoreRegions()
        {
            RegionChordInfo currentRegion = null;

            // Groups are formed per measure, so notes with equal onset ticks in different measures
            // stay in separate groups; each group is processed in measure order.
            var notesGroupedByOnsetTime = _measures.SelectMany(measure => measure.Notes.GroupBy(note => note.OnsetTick));
            foreach (var notesGroup in notesGroupedByOnsetTime)
            {
                var regionStart =
                    notesGroup.Where(note => note.Directions != null).Select(note => new { Note = note, Direction = note.Directions.FirstOrDefault(ChordRegionAnnotations.AnnotationParser.IsRegionStart) })
                        .FirstOrDefault(candidate => candidate.Direction != null);

                bool containsRegionEnd = notesGroup.Where(note => note.Directions != null).SelectMany(note => note.Directions)
                    .Any(ChordRegionAnnotations.AnnotationParser.IsRegionEnd);

                if (regionStart != null)
                {
                    //try start new region
                    var regionTypeOrNull = ChordRegionAnnotations.AnnotationParser.GetRegionType(regionStart.Direction);
                    // A start annotation of unknown type is skipped entirely, so any region
                    // already open stays open and this group's notes are not added to it.
                    if (regionTypeOrNull == null)
                        continue; //unknown region type -> continue (ignore the region start annotation)
                    var regionType = regionTypeOrNull.Value;

                    var rawAnnotation = ChordRegionAnnotations.AnnotationParser.RemoveStrummingRegionAnnotations(regionStart.Direction);
                    currentRegion = new RegionChordInfo(rawAnnotation, regionType, regionStart.Note);
                }

                if (currentRegion == null)
                {
                    //only notes in region are added
                    continue;
                }
                
                currentRegion.AddChordNotes(notesGroup);

                if (!containsRegionEnd)
                    continue;

                // The group's first note marks the region end; a group holding both a start and an
                // end annotation yields a one-group region that starts and ends there, and a later
                // start before any end replaces the open region without emitting it.
                ScoreRegions.Add(currentRegion.ToScoreRegion(notesGroup.First()));      //notesGroup.First() = last note of region
                currentRegion = null;
            }
        }

        /// <summary>
        /// Creates a music measure view to this object.
        /// </summary>
        public IEnumerable<ITimeSignature> GetIMusicMeasureView()
        {
            return _measures.Cast<ITimeSignature>();
        }

        /// <summary>
        /// Creates a measure structure for this part.
        /// </summary>
        [NotNull]
        public MeasureStructure CreateMeasureStructure()
        {
            int[] indices = MeasureIndices().ToArray();
            Measure[] measures = GetMeasurePlusOverlap(indices).ToArray();
            return new MeasureStructure(indices, measures);
        }

        private IEnumerable<int> MeasureIndices()
        {
            return Enumerable.Range(0, _measures.Count);
        }

       
        [CanBeNull]
        public ScoreTimeGrid CreateTimeGrid([CanBeNull] AlignmentMetaData align, bool useAllMeasures = true)
        {
            if (align == null)
            {
                // No alignment metadata. Assume offset is zero.
                int[] indices = MeasureIndices().ToArray();
                Measure[] measures = GetMeasurePlusOverlap(indices).ToArray();
                var tempos = Measure.GetTempos(measures).UniqueAdjacentPositions().ToArray();
                var structure = new MeasureStructure(indices, measures);
                // A part with no tempo positions yields no grid, so callers must handle null.
                return tempos.Length == 0 ? null : new ScoreTimeGrid(structure, tempos);
            }

            int[] idxs = useAllMeasures ? MeasureIndices().ToArray() : align.measureIndexes;
            Measure[] meas = GetMeasurePlusOverlap(idxs).ToArray();
            var measureStruct = new MeasureStructure(idxs, meas);

            // Negative alignment indices are clamped to zero; when only the aligned measures are
            // used, positions are relative to that subset, so the first index is zero.
            int firstIndex = useAllMeasures ? Math.Max(align.measureIndexes[0], 0) : 0;
            

            var syncPoints = align.GetScoreToAudioSyncPoints(firstIndex).ToArray();

            // With a single sync point the tempo map supplies all timing and the point only shifts
            // it; two or more points define the timing directly.
            if (syncPoints.Length == 1) //If there is only one extra sync point, use it as offset for all time data!
            {
                var tempos = Measure.GetTempos(meas).UniqueAdjacentPositions().ToArray();
                var offset = new ScorePositioned<TimeSpan>(new ScorePosition(firstIndex, 0, 0), syncPoints[0].Item);
                return new ScoreTimeGrid(measureStruct, tempos, offset);
            }
            return new ScoreTimeGrid(measureStruct, syncPoints);
        }

        private IEnumerable<Measure> GetMeasurePlusOverlap(IEnumerable<int> measureIndexes)
        {
            Measure GetMeasureWithBoundsCheck(int index)
            {
                // Out-of-range indices give null instead of throwing, so alignment indices outside
                // the part produce null measures in the structure.
                return 0 <= index && index < _measures.Count ? this._measures[index] : null;
            }

            return measureIndexes.Select(GetMeasureWithBoundsCheck);
        }

        // Each track has its own finger association, but applies to any pitch value
        private static void LinkUpFingerings(IEnumerable<Measure> measures, int staff)
        {
            // Just go through all the notes in partStaff.
            var fingersMap = new Dictionary<int, Fingering>();          //key = midi pitch without transposition
            // Fingerings carry forward only: a note before the first explicit fingering of its
            // pitch stays unfingered, and a later explicit fingering replaces the one carried from
            // then on.
            foreach (var note in
                measures.SelectMany(measure => measure.Notes.Where(candidate => candidate.Staff == staff && candidate.NotePitch != null)))
            {
                // Pitches are keyed by rounded MIDI number, so enharmonic spellings of one pitch
                // share a fingering.
                int pitch = note.NotePitch.GetRoundedMidiPitch();
                if (note.Finger != null)
                {
                    fingersMap[pitch] = note.Finger.Value;
                }
                else if (fingersMap.ContainsKey(pitch))
                {
                    note.Finger = fingersMap[pitch];
                }
            }
        }

        bool ITrack.HasChroma()
        {
            // Only has chroma if this part does not contain percussion
            return !ContainsPercussion;
        }

        /// <summary>
        /// The notes for the given measure.
        /// </summary>
        /// <param name="measure">The index of the measure.</param>
        IEnumerable<INote> ITrack.NotesForMeasure(int measure)
        {
            // An invalid measure index yields no notes instead of an error.
            Measure currentMeasure = GetMeasurePlusOverlap(new int[] { measure }).First();
            if (currentMeasure == null)
            {
                yield break;
            }

            foreach (Note note in currentMeasure.Notes)
            {
                yield return new ChromaNote(currentMeasure, note);
            }
        }
    }


}
