/*
 * Builds a chord chart for each song section from a score. It reads a chord name, fret shape and
 * beat from each harmony event that has notes and drops a leading pickup measure. It then merges
 * in chords taken from the chord part's arpeggio regions, matched by absolute measure index. Each
 * measure is then normalized: at most one chord per whole beat, chords moved onto whole beats, and
 * empty beats filled by carrying the previous chord forward. GetSongParts runs these steps in a
 * fixed order, and they change MeasureData and ChordData objects in place. Rounding can also move
 * a chord into the next measure of the same section.
 */
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using UnityEngine;

public static class ChordChart {
    /// <summary>
    /// One section's title and its finished measures.
    /// </summary>
    public class SongPartData {
        public SongPartData(string title, List<MeasureData> measures) {
            Title = title;
            Measures = measures;
        }
        public string Title { get; private set; }

        public List<MeasureData> Measures { get; private set; }
    }

    public class PatternData {
        public PatternData(MeasureData[] measures, int repetitions) {
            Measures = measures;
            Repetitions = repetitions;
        }

        public MeasureData[] Measures { get; private set; }

        public int Repetitions { get; private set; }
    }

    /// <summary>
    /// Id is the absolute index of the measure in the score; CleanupChartWithMeasureRegions uses it
    /// to match chart measures with arpeggio-region measures.
    /// </summary>
    public class MeasureData : ITimeSignature {
        public MeasureData(int id, List<ChordData> chords, int numerator, int denominator) {
            Id = id;
            Chords = chords;
            Numerator = numerator;
            Denominator = denominator;
        }

        public int Id { get; private set; }

        public List<ChordData> Chords { get; set; }

        public int Numerator { get; private set; }

        public int Denominator { get; private set; }

        public ChordData[] GetChordArray() {
            // Each chord goes into the slot at the floor of its beat, and a later chord in the
            // same slot overwrites an earlier one. In 4/4, chords at 0 and 2.5 fill slots 0 and 2;
            // a negative beat, or one of Numerator or more, throws.
            ChordData[] chordArr = new ChordData[Numerator];
            foreach (var c in Chords) {
                var index = Mathf.FloorToInt(c.Beat);
                chordArr[index] = c;
            }
            return chordArr;
        }

        public bool Equal(MeasureData other) {
            // Chords are compared position by position, so the same chords in a different order
            // count as different; Id is not compared.
            if (other.Chords.Count != Chords.Count || other.Numerator != Numerator || other.Denominator != Denominator) {
                return false;
            }

            for (int i = 0; i < Chords.Count; i++) {
                if (!ChordData.AreEqual(Chords[i], other.Chords[i])) {
                    return false;
                }
            }

            return true;
        }
    }

    public class ChordData {
        public ChordData(string name, float beat, sbyte[] frets) {
            Name = name;
            Beat = beat;
            // The frets are copied, so later changes to the caller's array do not reach this
            // chord.
            Frets = new sbyte[frets.Length];
            System.Array.Copy(frets, Frets, frets.Length);
        }

        public string Name { get; private set; }

        public float Beat { get; set; }

        public sbyte[] Frets { get; private set; }

        public static bool AreEqual(ChordData a, ChordData b) {
            // Reference equality also covers the case where both are null; after the two one-sided
            // null checks, both values are non-null.
            if (a == b) {
                return true;
            }

            if (a == null && b != null) {
                return false;
            }

            if (a != null && b == null) {
                return false;
            }

            return a.Name.Equals(b.Name) &&
                   a.Beat == b.Beat &&
                   a.Frets.SequenceEqual(b.Frets);
        }

        // for chord cleanup
        public bool IsBetweenBeats() {
            // True only when there is a fractional part: 2.5 gives true, 3.0 gives false.
            return (Beat % 1f) != 0;
        }
    }

    public static readonly YLog Log = new YLog("ChordChart", YLog.Level.Info);

    public static List<SongPartData> GetSongParts(List<MusicScoreTimeSection> sectionsSortedByOnsetTimeAscending, List<Measure> scoreMeasures, Part chordPart) {
        var songParts = new List<SongPartData>();

        // The arpeggio measures are built once for the whole part and reused for every section.
        var measures = GetMeasuresForChordChart(chordPart);
        foreach (var partition in sectionsSortedByOnsetTimeAscending) {
            // The count includes both end measures: a section from measure 4 to 7 takes 4
            // measures. GetRange throws if the range falls outside scoreMeasures.
            var measureRange = scoreMeasures.GetRange(partition.FirstMeasureIndex, partition.LastMeasureIndex - partition.FirstMeasureIndex + 1);
            var measureData = GetMeasureData(measureRange, partition.FirstMeasureIndex);

            // Only a section that starts at score measure 0 can lose its first measure as a
            // pickup.
            if (IsPickup(measureData, partition.FirstMeasureIndex)) {
                measureData.RemoveAt(0);
            }

            // Rounding runs after the merge so that region chords are trimmed and rounded too. Gap
            // filling runs last because it indexes chords by whole beat.
            measureData = CleanupChartWithMeasureRegions(measures, measureData);
            SmoothChartWithRounding(measureData);
            SmoothChartFillGaps(measureData);
            var d = new SongPartData(partition.SectionId, measureData);
            songParts.Add(d);
        }

        return songParts;
    }

    static List<MeasureData> GetMeasureData(List<Measure> measures, int indexOffset) {
        var measureData = new List<MeasureData>();
        for (int i = 0; i < measures.Count; i++) {
            Measure m = measures[i];

            List<ChordData> chordData = GetChordsInMeasured(m);

            int numerator = m.Numerator;
            int denominator = m.Denominator;
            var measure = new MeasureData(indexOffset + i, chordData, numerator, denominator);
            measureData.Add(measure);
        }
        return measureData;
    }

    /// <summary>
    /// Each onset group gives at most one chord: the group's first HarmonyEvent supplies the name,
    /// and its notes supply the frets. Groups without notes are skipped, because there would be
    /// nothing to read frets from.
    /// </summary>
    static List<ChordData> GetChordsInMeasured(Measure m) {
        var chordData = new List<ChordData>();

        // Get the notes grouped by their onset time
        var harmonyGroups = m.GetNoteAndHarmonyEventGroups();
        foreach (var g in harmonyGroups) {
            // skip them if they don't have a harmony event
            var harmonyEvent = g.OfType<HarmonyEvent>().FirstOrDefault();
            if (harmonyEvent == null) {
                continue;
            }

            // Get the name of the chord ("C" "Cm" etc
            var key = harmonyEvent.Item.GetDisplayString();
            var notes = g.OfType<Note>().ToList();
            if (notes.Count < 1) {
                continue;
            }
            var chordEntry = new ChordData(key, m.TicksToBeats(harmonyEvent.OnsetTick), notes.GetFrets());
            chordData.Add(chordEntry);
        }
        return chordData;
    }

    /// <summary>
    /// For each arpeggio-with-diagram region, adds one MeasureData per spanned measure, with chords
    /// at the start note's beat, at the end note's beat and at each whole beat between them.
    /// Example in 4/4: a region from beat 1.5 of measure 3 to beat 2 of measure 4 gives measure 3
    /// the chords 1.5, 2, 3 and measure 4 the chords 2, 0, 1. A measure covered by several regions
    /// appears several times.
    /// </summary>
    static List<MeasureData> GetMeasuresForChordChart(Part part) {
        var arpMeasures = new List<MeasureData>();
        foreach (var region in part.ScoreRegions) {
            if (region.RegionType != ScoreRegionType.ArpeggioAreaWithDiagram) {
                continue;
            }

            if (region.EndNote == null) {
                Log.Error("Region EndNote is null");
                continue;
            }

            var startChord = region.StartNote.ParentMeasure;
            var endChord = region.EndNote.ParentMeasure;

            int startIndex = part.Measures.IndexOf(startChord);
            int endIndex = part.Measures.IndexOf(endChord);

            for (int j = startIndex; j <= endIndex; j++) {
                List<ChordData> chordsList = new List<ChordData>();

                var measure = part.Measures[j];
                bool isStartMeasure = measure == startChord;
                bool isEndMeasure = measure == endChord;

                int chordStart = 0;
                int chordEnd = measure.Numerator;

                // beginning of the measured portion
                if (isStartMeasure) {
                    float startBeats = measure.TicksToBeats(region.StartNote.OnsetTick);
                    chordsList.Add(new ChordData(region.Name, startBeats, region.Frets));
                    // The fill starts at the whole beat after the start chord, so the start
                    // chord's own beat is not duplicated.
                    chordStart = Mathf.FloorToInt(startBeats) + 1;
                }

                // the end of the measure
                if (isEndMeasure) {
                    // When a region starts and ends on the same tick, only the start chord is
                    // kept; a chordEnd of 0 then stops the fill loop.
                    if (isStartMeasure && region.StartNote.OnsetTick == region.EndNote.OnsetTick) {
                        chordEnd = 0;
                    } else {
                        float endBeats = measure.TicksToBeats(region.EndNote.OnsetTick);
                        chordsList.Add(new ChordData(region.Name, endBeats, region.Frets));
                        chordEnd = Mathf.FloorToInt(endBeats);
                    }
                }

                // add the rest of the measure as a full chord
                for (int b = chordStart; b < chordEnd; b++) {
                    chordsList.Add(new ChordData(region.Name, b, region.Frets));
                }

                var result = new MeasureData(j, chordsList, measure.Numerator, measure.Denominator);
                arpMeasures.Add(result);
            }
        }
        return arpMeasures;

    }

    /// <summary>
    /// Each chart measure is paired with every region measure that has the same Id. A region chord
    /// is added unless the chart already has a chord from the floor of its beat up to the chord
    /// itself. A region chord at 2.5 is skipped if the chart has a chord at 2.0 or 2.25, but added
    /// if the chart's chord is at 2.75. The region ChordData objects are added by reference, and
    /// the same list is returned.
    /// </summary>
    static List<MeasureData> CleanupChartWithMeasureRegions(List<MeasureData> arpMeasures, List<MeasureData> chartMeasures) {

        // by putting the arpeggiated entries where the chart already has chord changes,
        // arpeggio changes "take over"
        var threeMeasures = from chartm in chartMeasures
                            join arpm in arpMeasures
                            on chartm.Id equals arpm.Id
                            select new { ChordMeasure = chartm, RegionMeasure = arpm };

        foreach (var m in threeMeasures) {
            // replace the chords in the chord chart with the arpeggios, if they fall within the
            // beats of the arpeggio measure
            foreach (var c in m.RegionMeasure.Chords) {
                if (m.ChordMeasure.Chords.Any(d => d.Beat >= Mathf.Floor(c.Beat) && d.Beat <= c.Beat)) {
                    continue;
                }

                m.ChordMeasure.Chords.Add(c);
            }
        }

        return chartMeasures;

    }

    // chord changes that are between two beats should be either before or after those beats
    // between beats is usually caused by transcription errors
    static void SmoothChartWithRounding(List<MeasureData> songPart) {
        // A chord on a strong beat is always rounded down. Any other chord between beats is
        // rounded up or down, or moved into the next measure, depending on the chords that follow
        // it.
        for (int i = 0; i < songPart.Count; i++) {
            var measure = songPart[i];
            measure.Chords = OrderChordsInMeasureAndTrim(measure);
            // In 4/4 a chord at 2.5 floors to beat 2, which IsOnEven accepts, so it is rounded
            // down to 2.0.
            var betweenBeatChords = measure.Chords.Where(c => IsOnEven(Mathf.FloorToInt(c.Beat), measure.Numerator)).ToList();

            // round these down so they are previous constant
            foreach (var chord in betweenBeatChords) {
                if (!chord.IsBetweenBeats()) {
                    continue;
                }

                chord.Beat = RoundBeat(chord.Beat, RoundingDirection.Down);
            }

            // the other chords need some work
            var remainingChords = measure.Chords.Except(betweenBeatChords).ToList();
            foreach (var chord in remainingChords) {
                if (!chord.IsBetweenBeats()) {
                    continue;
                }

                // look at this chord to see if we should round up or down on this one
                var beatToCheckForRoundingUp = Mathf.FloorToInt(chord.Beat);
                var hasNextBeat = beatToCheckForRoundingUp + 1 < measure.Numerator;
                var nextMeasure = i + 1 < songPart.Count ? songPart[i + 1] : null;

                // HasChordAtBeat is true when no chord at that whole beat has different frets.
                // Example in 4/4: a chord at 1.5 with nothing at beat 2 gives true here, so it is
                // rounded up to 2.
                bool nextChordIsDifferent = hasNextBeat && HasChordAtBeat(chord, measure.Chords, beatToCheckForRoundingUp + 1);
                bool isFirstChordInNextMeasureDifferent = nextMeasure == null || HasChordAtBeat(chord, nextMeasure.Chords, 0);
                bool roundUp = nextChordIsDifferent || isFirstChordInNextMeasureDifferent;
                var roundingDirection = roundUp ? RoundingDirection.Up : RoundingDirection.Down;

                // Rounding up only when nextChordIsDifferent is true keeps the ceiling below
                // Numerator. Otherwise the chord, such as one at 3.5 in 4/4, moves to beat 0 of
                // the next measure. If there is no next measure, it is dropped.
                if (roundingDirection == RoundingDirection.Down || nextChordIsDifferent) {
                    chord.Beat = RoundBeat(chord.Beat, roundingDirection);
                } else if (isFirstChordInNextMeasureDifferent) {
                    if (nextMeasure != null) {
                        chord.Beat = 0;
                        // The chord is inserted at the front of the list, and the trim's OrderBy
                        // is stable. So when the next measure is processed, this chord wins among
                        // chords at exactly beat 0.
                        nextMeasure.Chords.Insert(0, chord);
                    }
                    // Removing the chord is safe during the loop, because the loop walks
                    // remainingChords, which is a separate list.
                    measure.Chords.Remove(chord);
                }
            }
        }
    }

    /// <summary>
    /// A beat with no chords also returns true.
    /// </summary>
    static bool HasChordAtBeat(ChordData chord, IEnumerable<ChordData> chordList, int beatNumber) {
        // Are any chords different using Hub voicing logic?
        return !chordList.Any(d => {
            var beat = Mathf.FloorToInt(d.Beat);

            return (beat == beatNumber && !d.Frets.SequenceEqual(chord.Frets));
        });
    }

    // we need to have a chord for every beat
    static void SmoothChartFillGaps(List<MeasureData> measures) {
        // Each empty slot after a filled one gets a copy of the previous chord at whole beat c, so
        // the fill carries forward step by step. In 4/4, chords at 0 and 2 fill beats 1 and 3.
        // Empty slots before the first chord stay empty.
        foreach (var measure in measures) {
            var chordsInCharts = measure.GetChordArray();

            for (int c = 1; c < chordsInCharts.Length; c++) {
                if (chordsInCharts[c] == null && chordsInCharts[c - 1] != null) {
                    chordsInCharts[c] = new ChordData(chordsInCharts[c - 1].Name, c, chordsInCharts[c - 1].Frets);
                }
            }

            // The rebuilt list is in beat order and has at most one chord per beat.
            measure.Chords = chordsInCharts.Where(i => i != null).ToList();
        }
    }

    /// <summary>
    /// Sorts the chords by beat, then keeps the earliest chord in each beat from 0 up to Numerator.
    /// For example, of 1.2 and 1.7, only 1.2 survives, and chords at negative beats or at Numerator
    /// and above are dropped.
    /// </summary>
    static List<ChordData> OrderChordsInMeasureAndTrim(MeasureData m) {
        var sorted = m.Chords.OrderBy(c => c.Beat);
        var removedDuplicate = new List<ChordData>();
        for (int i = 0; i < m.Numerator; i++) {
            var c = sorted.FirstOrDefault(d => d.Beat >= i && d.Beat < i + 1);
            if (c != null) {
                removedDuplicate.Add(c);
            }
        }

        return removedDuplicate;
    }

    static float RoundBeat(float beat, RoundingDirection direction) {
        switch (direction) {
            case RoundingDirection.Up:
                return Mathf.Ceil(beat);
            case RoundingDirection.Down:
                return Mathf.Floor(beat);
            default:
                // Undefined is the only enum value that reaches this branch.
                throw new System.NotImplementedException("Undefined rounding direction");
        }
    }

    static bool IsOnEven(int index, int numerator) {
        // Numerator 6 makes beats 0 and 3 strong. Numerators below 4 make only beat 0 strong.
        // Every other numerator, including 5, makes beats 0 and 2 strong.
        if (numerator < 4) {
            return index == 0;
        }

        if (numerator == 6) {
            return index == 0 || index == 3;
        }

        return index == 0 || index == 2;
    }

    // a pickup usually happens when the song starts with part of a measure that is not the full numerator
    static bool IsPickup(List<MeasureData> measures, int currentMeasureIndex) {
        // if we're not on the first measure, this is not the pickup
        if (currentMeasureIndex > 0) {
            return false;
        }

        // if there is only one measure, can't be a pickup
        if (measures.Count < 2) {
            return false;
        }

        // The first measure counts as a pickup only when its numerator is below the second
        // measure's.
        return (measures[0].Numerator < measures[1].Numerator);
    }

    public enum RoundingDirection {
        Undefined,
        Up,
        Down
    }
}
