/*
 * Turns a chord chart into exercise data for one stave, making one timed chord event for every
 * beat a chart chord covers. Convert maps each score time section to a time range using the
 * score's measure indices. It then hands the chart to FlattenChordChartToTimedChordEvents, which
 * also returns the chord regions. Both go into ExerciseData together with the stave's string
 * tuning and an annotation list that starts empty.
 */
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using UnityEngine;

public static class ChordChartToExercise
{
    public static ExerciseData Convert(
        List<ChordChart.SongPartData> sections,
        Score score, int staveIdx,
        ScoreTimeGrid scoreTimeGrid,
        AlignmentMetaData alignmentMetadata,
        Instrument inst, int targetArrangement
    )
    {
        var annotationsAll = new List<ExerciseAnnotation>();

        var fretsOfEachStringOfStave = score.GetStringTuning(staveIdx).GetOldFormat();

        var msSectionsUnpadded =
            score.CreateTimeSections(alignmentMetadata, staveIdx);
        var sectionIds = Enumerable.Range(0, msSectionsUnpadded.Count);

        var sectionTimeRanges = new List<TimeRange>();
        foreach (var sectionIndex in sectionIds)
        {
            var msSection = msSectionsUnpadded[sectionIndex];
            // A section runs from beat 0 of its first measure to beat 0 of the measure after its
            // last, so measures 4 to 7 span from the start of 4 up to the start of 8.
            var start = scoreTimeGrid.FromScorePosition(msSection.FirstMeasureIndex, 0);
            var end = scoreTimeGrid.FromScorePosition(msSection.LastMeasureIndex + 1, 0);
            sectionTimeRanges.Add(TimeRange.FromStartAndEnd(start, end));
        }

        List<ScoreRegion> eventRegions;
        // Half a beat: each event's finish time passes (int)(0.5 * 3360) = 1680 as the third
        // position argument.
        float padBeats = 0.5f;
        var timedEvents = FlattenChordChartToTimedChordEvents(
            sections, out eventRegions, scoreTimeGrid, targetArrangement,
            padBeats
        );

        return new ExerciseData(
            score,
            staveIdx,
            sectionIds,
            inst,
            fretsOfEachStringOfStave,
            timedEvents,
            annotationsAll,
            scoreTimeGrid,
            msSectionsUnpadded,
            sectionTimeRanges,
            eventRegions
        );
    }

    static List<ExerciseEvent> FlattenChordChartToTimedChordEvents(
        List<ChordChart.SongPartData> sections,
        out List<ScoreRegion> chordRegions,
        ScoreTimeGrid scoreTimeGrid,
        int targetArrangement,
        float padBeats
    )
    {
        var votechords = new List<ExerciseEvent>();
        chordRegions = new List<ScoreRegion>();

        // Chains every event to the one before it through previousChord, across measure and
        // section borders, in section order.
        ExerciseEvent previousChord = null;

        foreach (var measure in sections.SelectMany(s => s.Measures))
        {
            for (var chordIndex = 0; chordIndex < measure.Chords.Count; ++chordIndex)
            {
                var chordChartChord = measure.Chords[chordIndex];
                var startLocalBeat = Mathf.FloorToInt(chordChartChord.Beat);
                // A chord lasts until the floored beat of the next chord, or until the measure's
                // numerator for the last chord. With 4 beats and chords at 0 and 2.5, the first
                // covers beats 0 and 1 and the second covers beats 2 and 3. Two chords that floor
                // to the same beat leave the first with no events and no region.
                var endLocalBeat = chordIndex == measure.Chords.Count - 1
                    ? measure.Numerator
                    : Mathf.FloorToInt(measure.Chords[chordIndex + 1].Beat);

                for (var measureBeat = startLocalBeat; measureBeat < endLocalBeat; ++measureBeat)
                {
                    var onsetTime = scoreTimeGrid.FromScorePosition(measure.Id, measureBeat);

                    var finishTime = scoreTimeGrid.FromScorePosition(measure.Id, measureBeat, (int)( padBeats * 3360));

                    var evData = ChordChartEventData.FromFrets(chordChartChord.Frets, onsetTime, finishTime);

                    //region
                    if (targetArrangement != 3 && measureBeat == startLocalBeat)
                    {
                        var regionEnd = scoreTimeGrid.FromScorePosition(measure.Id, endLocalBeat);
                        var timeRange = TimeRange.FromStartAndEnd(onsetTime, regionEnd);

                        chordRegions.Add(ScoreRegion.ForChordChartData(evData.Name, timeRange));
                    }

                    var vote = evData.CreateTimedChordEvent(previousChord);
                    votechords.Add(vote);
                    previousChord = vote;
                }
            }
        }

        return votechords;
    }
}
