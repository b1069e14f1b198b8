/*
 * Builds and edits per-measure alignment metadata, made of parallel arrays of measure index, audio
 * start time in seconds and confidence, which ties a score's measures to points in an audio track.
 * It also reads tempo back out of the time grid. Metadata is either regenerated from the time grid
 * or adjusted by adding a time offset to existing start times. Edits that move a sync point or
 * change its speed first change the shared time grid and recalculate its sync points. Only then do
 * they regenerate metadata and store it on the song through SetAlignmentMetaData, so the grid must
 * be updated before GetDefaultMetaData reads it.
 */
using Analysis.Alignments;
using MusicScore;
using Drasaren.VectorToolsAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.Sound.DSP.MusicRepresentation.MusicScore;

public static class SyncMetaDataChangeManager
{
    /* Metadata required for playing without alignment info.
     */
    public static AlignmentMetaData GetDefaultMetaData(Score score, MusicScoreTimeGrid timeGrid)
    {
        // The measure count comes from the first part only. Each entry gets the grid time at that
        // measure with a second argument of 0, and a confidence of 1.
        int measureCount = score.Parts[0].Measures.Count;
        int[] measureIndexes = new int[measureCount];
        float[] measureStartTimesInAudioSec = new float[measureCount];
        float[] alignmentConfidences = new float[measureCount];

        for (int i = 0; i < measureCount; i++)
        {
            measureIndexes[i] = i;
            measureStartTimesInAudioSec[i] = (float)timeGrid.GetAudioTimeForMusicScoreTime(i, 0).TotalSeconds;
            alignmentConfidences[i] = 1f;
        }

        return new AlignmentMetaData(measureIndexes, measureStartTimesInAudioSec, alignmentConfidences);
    }

    // Metadata generated from existing with added measures when transposed.
    public static AlignmentMetaData GetTransposedMetaData(Score score, AlignmentMetaData metaData, MusicScoreTimeGrid timeGrid)
    {
        // With null metadata the offset stays 0, so the result matches GetDefaultMetaData.
        int offset = 0;

        // Need to increment meature start indexes if original measures removed
        if (metaData != null)
        {
            offset = metaData.measureIndexes[0];
            if (offset < 0)
            {
                offset = 0;
            }
        }

        // Example: 20 measures with an existing first index of 3 give 17 entries, indexed 3 to 19.
        int measureCount = score.Parts[0].Measures.Count - offset;
        int[] measureIndexes = new int[measureCount];
        float[] measureStartTimesInAudioSec = new float[measureCount];
        float[] alignmentConfidences = new float[measureCount];

        for (int i = 0; i < measureCount; i++)
        {
            measureIndexes[i] = i + offset;
            measureStartTimesInAudioSec[i] = (float)timeGrid.GetAudioTimeForMusicScoreTime(i + offset, 0).TotalSeconds;
            alignmentConfidences[i] = 1f;
        }

        return new AlignmentMetaData(measureIndexes, measureStartTimesInAudioSec, alignmentConfidences);
    }

    public static void MoveMetaData(this MusicScoreTrackedTabData trackedSong, float secondDelta, MusicScoreTimeGrid timeGrid)
    {
        // Existing start times are discarded and rebuilt from the grid. Only the existing first
        // index survives, as the offset.
        var ad = GetTransposedMetaData(trackedSong.Score, trackedSong.AlignmentMetaDataInfo, timeGrid);

        // Every start time moves by the same amount, so with a secondDelta of 0.5 a start of 2.0
        // becomes 2.5.
        VectorAPI.AddScalarToVector(ad.measureStartTimesInAudioSec, secondDelta);

        trackedSong.SetAlignmentMetaData(ad);
    }

    /*
     * MeasureIndex is scored measure index whereas AllignmentMetaData measure index is rolled out measure index.
     * Different format which needs conversion.
     */
    public static void MoveMetaData(this MusicScoreTrackedTabData trackedSong, int measureIndex, TimeSpan newTime, MusicScoreTimeGrid timeGrid)
    {
        // If no sync point has this rolled-out index, the grid and the metadata are both left
        // unchanged.
        var syncPointAndIndex = timeGrid.synchronizationPoints.Find(x => x.rolledOutMeasureIndex == measureIndex);

        if (syncPointAndIndex == null)
        {
            return;
        }

        syncPointAndIndex.AudioPosition = newTime;

        // The speeds of all sync points are recalculated from the new position before metadata is
        // regenerated from the grid.
        MusicScoreTimeGrid.RecalculateSpeedsForSyncPoints(timeGrid.synchronizationPoints);

        var ad = GetDefaultMetaData(trackedSong.Score, timeGrid);

        trackedSong.SetAlignmentMetaData(ad);
    }

    public static void ShiftMetaData(this MusicScoreTrackedTabData trackedSong, int measureIndex, TimeSpan newTime, MusicScoreTimeGrid timeGrid)
    {
        // A sync point is only looked up here for its current position. The grid itself is never
        // changed.
        var syncPointAndIndex = timeGrid.synchronizationPoints.Find(x => x.rolledOutMeasureIndex == measureIndex);

        if (syncPointAndIndex == null)
        {
            return;
        }

        var metaData = trackedSong.AlignmentMetaDataInfo;

        if (metaData == null)
        {
            metaData = GetDefaultMetaData(trackedSong.Score, timeGrid);
        }

        // Example: a sync point at 10 s moved to 12 s gives a delta of +2 s.
        var delta = newTime - syncPointAndIndex.AudioPosition;
        var index = Array.IndexOf(metaData.measureIndexes, measureIndex);
        if (index < 0)
        {
            return;
        }
        // This array belongs to the existing metadata, so it is changed in place before being
        // stored again.
        var metaTimes = metaData.measureStartTimesInAudioSec;

        // from meta data measure index to end
        for (int i = index; i < metaData.measureIndexes.Length; i++)
        {
            metaTimes[i] += (float)delta.TotalSeconds;
        }

        trackedSong.SetAlignmentMetaData(metaData);
    }

    public static void ChangeBPM(this MusicScoreTrackedTabData trackedSong, int measureIndex, double newBPM)
    {
        var index = measureIndex;
        // Index 0 and negative values pass through unchanged.
        if (measureIndex > 0)
        {
            // Meta data is per measure, but BPM change is per beat, match to measure
            index--;
        }

        // The per-minute value becomes per-second, so 120 becomes 2.
        var newBpmPerSecond = newBPM / 60d;

        ChangeBPM(trackedSong, index, newBpmPerSecond, trackedSong.TimeGrid);
    }

    public static void ChangeBPM(this MusicScoreTrackedTabData trackedSong, int measureIndex, double newBPM, MusicScoreTimeGrid timeGrid)
    {
        var syncPointAndIndex = timeGrid.synchronizationPoints.Find(x => x.rolledOutMeasureIndex == measureIndex);

        if (syncPointAndIndex == null)
        {
            return;
        }

        // The value stored in beatsPerSecond is used as is, so callers must pass it per second.
        syncPointAndIndex.beatsPerSecond = newBPM;

        // Only sync points at or after the changed measure have their audio positions
        // recalculated. Earlier points keep theirs.
        var syncPoints = timeGrid.synchronizationPoints.Where(x => x.rolledOutMeasureIndex >= measureIndex).ToList();

        // Update meta data time stamp to match bpm change
        MusicScoreTimeGrid.RecalculateAudioPositionsForSyncPoints(syncPoints);

        //Replace with calculated time grid data
        var ad = GetDefaultMetaData(trackedSong.Score, timeGrid);
        trackedSong.SetAlignmentMetaData(ad);
    }


    public static bool HasErrorMetaData(Part scoredPart, AlignmentMetaData metaData)
    {
        // Null metadata, or fewer than two start times, is never reported as an error.
        if (metaData == null || metaData.measureStartTimesInAudioSec.Length < 2)
        {
            return false;
        }

        float threshold = 0.15f;
        List<float> measureTimes = new List<float>();
        for (int i = 1; i < metaData.measureIndexes.Length; i++)
        {
            var delta = metaData.measureStartTimesInAudioSec[i] - metaData.measureStartTimesInAudioSec[i - 1];
            var tempoIndex = metaData.measureIndexes[i];
            var prevIndex = metaData.measureIndexes[i - 1];

            // Pairs where either index is negative are skipped.
            if (tempoIndex >= 0 && prevIndex >= 0)
            {
                float noteCount = 0;
                for (int j = prevIndex; j < tempoIndex; j++)
                {
                    // The gap between two entries may span several measures, so their quarter-note
                    // durations are summed.
                    noteCount += scoredPart.Measures[j].DurationInQuarterNotes();
                }

                // Example: 2.0 s over 4 quarters gives 0.5 s, and 2.8 s over 4 gives 0.7 s. The
                // spread of 0.2 exceeds 0.15, so the method returns true.
                var secondsPerNote = delta / noteCount;
                measureTimes.Add(secondsPerNote);
            }
        }

        if (measureTimes.Count == 0)
        {
            return false;
        }

        var maxSpeedDiff = measureTimes.Max() - measureTimes.Min();
        return maxSpeedDiff > threshold;
    }

    public static AlignmentMetaData CleanMetaData(MusicScoreTab musicScoreTab, AlignmentMetaData metaData)
    {
        var clean = metaData;
        if (clean != null)
        {
            // Meta data has values outside the measure range
            var maxIndex = musicScoreTab.TabMeasures.Count - 1;
            // If no index passes the last tab measure, the same metadata instance is returned
            // untouched.
            int maxValue = clean.measureIndexes.Max();
            if (maxValue > maxIndex)
            {
                // Keeps only the entries before the first one at or above the last tab measure index,
                // so that entry and all later ones are dropped. With 10 tab measures (last index
                // 9) and indexes 7, 8, 9, 10, only 7 and 8 remain.
                var index = Array.FindIndex(clean.measureIndexes, x => x >= maxIndex);
                clean = new AlignmentMetaData(
                    clean.measureIndexes.Take(index).ToArray(),
                    clean.measureStartTimesInAudioSec.Take(index).ToArray(),
                    clean.alignmentConfidences.Take(index).ToArray()
                    );
            }
        }
        // The result is null, the original instance, or a new instance with all three arrays
        // truncated to the same length.
        return clean;
    }

    public static int GetBPMFromAudioTime(TimeSpan timeSpan, MusicScoreTimeGrid timeGrid)
    {
        // Uses the sync point in force at the given audio time.
        var syncPoint = timeGrid.GetCurrentSyncPointAtAudioTime(timeSpan);
        return GetBPM(syncPoint);
    }

    /*
     * Convert time into beats per minute, useful as the most common measure for musician, MusicScoreTimeSyncPoint for the arg 
     * is from MusicScoreTimeGrid.MusicScoreTimeSyncPoint.
     */
    static int GetBPM(MusicScoreTimeGrid.MusicScoreTimeSyncPoint syncPoint)
    {
        var bpm = syncPoint.GetTempoBeatsPerMinute();
        // Math.Round rounds halves to even by default, so 120.5 gives 120 and 121.5 gives 122.
        return (int)Math.Round(bpm);
    }
}
