using System;
using System.Collections.Generic;
using System.Linq;
using Drasaren;
using UnityEngine;

/// <summary>
/// Static helpers over one score alignment. The query methods read the static TimeGrid, so it must
/// be assigned before any of them is called. The edit methods take their grid as an argument.
/// </summary>
public static class MusicScoreAlignmentUtility
{

    #region alignement meta data utility methods

    /// <summary>   
    /// Generate alignment meta data from MusicScore.Score and MusicScoreTimeGrid provided as arguments.
    /// </summary>
    /// <param name="musicScore">The MusicXML score as acquired from the <see cref="MusicXmlImport.MusicXmlImporter"/>.</param>
    /// <param name="timeGrid">The timing grid for the current sheet music.</param>
    /// <returns>Alignemnet meta data whose output deirectly corresponds to the given time grid.</returns>
    public static AlignmentMetaData GenerateAlignmentMetaData(MusicScore.Score musicScore, MusicScoreTimeGrid timeGrid)
    {
        // The measure count comes from the first part only, so every part is taken to have the
        // same number of measures.
        int numMeasures = musicScore.Parts[0].Measures.Count;

        // The three arrays are parallel: entry i of each describes the same measure.
        var measureIndexes = new int[numMeasures];
        var measureStartTimesInAudioSec = new float[numMeasures];
        var alignmentConfidences = new float[numMeasures];

        for (var i = 0; i < numMeasures; i++)
        {
            measureIndexes[i] = i;
            // Beat offset 0 gives the audio time at which measure i begins.
            measureStartTimesInAudioSec[i] = (float)timeGrid.GetAudioTimeForMusicScoreTime(i, 0).TotalSeconds;
            // Timings here come straight from the grid rather than from detection, so every entry
            // gets full confidence.
            alignmentConfidences[i] = 1.0f;
        }

        return new AlignmentMetaData(measureIndexes, measureStartTimesInAudioSec, alignmentConfidences);
    }

    /// <summary>   
    /// Generate alignment meta data from MusicScore.Score and MusicScoreTimeGrid provided as arguments.
    /// The output is based only on the given time grid, but only for the measures that come 
    /// after the start of the given alignment.
    /// </summary>
    public static AlignmentMetaData GenerateAlignmentMetaData(MusicScore.Score musicScore, AlignmentMetaData existingMetaData, MusicScoreTimeGrid timeGrid)
    {
        // The existing alignment's first measure index sets where the output begins. A null
        // alignment starts at measure 0, and a negative first index is clamped to 0.
        int firstMeasureIndex = existingMetaData != null ? existingMetaData.measureIndexes[0] : 0;
        if (firstMeasureIndex < 0)
        {
            firstMeasureIndex = 0;
        }

        // For example, a 20-measure score whose alignment starts at measure 3 gives 17 entries,
        // numbered 3 to 19.
        int numMeasures = musicScore.Parts[0].Measures.Count - firstMeasureIndex;
        var measureIndexes = new int[numMeasures];
        var measureStartTimesInAudioSec = new float[numMeasures];
        var alignmentConfidences = new float[numMeasures];

        for (var i = 0; i < numMeasures; i++)
        {
            measureIndexes[i] = i + firstMeasureIndex;
            measureStartTimesInAudioSec[i] = (float)timeGrid.GetAudioTimeForMusicScoreTime(i + firstMeasureIndex, 0).TotalSeconds;
            alignmentConfidences[i] = 1.0f;
        }

        return new AlignmentMetaData(measureIndexes, measureStartTimesInAudioSec, alignmentConfidences);
    }

    /// <summary>
    /// Adjust the timings of a score based on a constant time offset.
    /// </summary>
    /// <param name="existingMetaData">The meta data to adjust.</param>
    /// <param name="offset">The constant time offset to apply to all measure timings.</param>
    /// <param name="timeGrid">The time grid for the current sheet music.</param>
    public static void AdjustAudioScoreOffset(this XmlExerciseData existingMetaData, float offset, MusicScoreTimeGrid timeGrid)
    {
        // The metadata is rebuilt from the grid before the offset is applied, so earlier
        // per-measure edits in the stored metadata are replaced by grid timings.
        var alignmentMetaData = GenerateAlignmentMetaData(existingMetaData.MusicXmlScore, existingMetaData.AlignmentMetaDataInfo, timeGrid);

        //offset all measures by the same amount of time
        Drasaren.VectorToolsAPI.VectorAPI.AddScalarToVector(alignmentMetaData.measureStartTimesInAudioSec,
                                                          offset);
        // An offset of 0.5 turns start times 1.0 and 3.0 into 1.5 and 3.5.
        existingMetaData.SetAlignmentMetaData(alignmentMetaData);
    }

    /// <summary>
    /// Changes the timings of a score to set the start time of a measure to a particular value.
    /// </summary>
    /// <param name="musicScoreAlignmentData">The meta data to adjust.</param>
    /// <param name="measureIndex">The measure whose timing should be modified.</param>
    /// <param name="newAudioTime">The new timing of the measure.</param>
    /// <param name="timeGrid">The time grid for the current sheet music.</param>
    public static void SetMeasureAudioTimingTo(this XmlExerciseData musicScoreAlignmentData, int measureIndex, TimeSpan newAudioTime, MusicScoreTimeGrid timeGrid)
    {
        //check if alignment data needs to be adjusted for sync point changes
        MusicScoreTimeGrid.MusicScoreTimeSyncPoint syncPoint = timeGrid.synchronizationPoints.Find(m => m.rolledOutMeasureIndex == measureIndex);
        // Only a measure that carries a sync point can be moved. Any other index returns without a
        // change.
        if (syncPoint == null) { return; }

        // Moving one sync point changes the length of the segments on both sides of it. Speeds
        // must be recalculated before the metadata is regenerated, because the metadata is read
        // from the grid.
        syncPoint.AudioPosition = newAudioTime;

        //recalculate speeds
        MusicScoreTimeGrid.RecalculateSpeedsForSyncPoints(timeGrid.synchronizationPoints);
        var metaData = GenerateAlignmentMetaData(musicScoreAlignmentData.MusicXmlScore, timeGrid);
        musicScoreAlignmentData.SetAlignmentMetaData(metaData);
    }

    /// <summary>
    /// Adjust the timings of a score to set the start time of a measure and all measures following it
    /// to a particular value. Note: the measures before the given one will not be adjusted.
    /// </summary>
    /// <param name="musicScoreAlignmentData">The meta data to adjust.</param>
    /// <param name="measureIndex">The measure whose timing should be modified.</param>
    /// <param name="audioTime">The new timing of the measure.</param>
    /// <param name="timeGrid">The time grid for the current sheet music.</param>
    public static void SetMeasureAudioTimingAndAllConsecutiveIndexes(this XmlExerciseData musicScoreAlignmentData, int measureIndex, TimeSpan audioTime, MusicScoreTimeGrid timeGrid)
    {
        //find relevant time sync point
        MusicScoreTimeGrid.MusicScoreTimeSyncPoint syncPoint = timeGrid.synchronizationPoints.Find(m => m.rolledOutMeasureIndex == measureIndex);
        if (syncPoint == null)
        {
            return;
        }

        // The stored metadata is edited in place when it exists. It is generated from the grid
        // only when missing.
        var alignmentMetaData = musicScoreAlignmentData.AlignmentMetaDataInfo;
        if (alignmentMetaData == null)
        {
            alignmentMetaData = GenerateAlignmentMetaData(musicScoreAlignmentData.MusicXmlScore, timeGrid);
        }
        //modify the rolled out index for all measures following this one.
        TimeSpan diff = audioTime - syncPoint.AudioPosition;
        // The metadata may start after measure 0, so the array position is looked up rather than
        // taken to equal the measure index.
        int indexOfMeasure = Array.IndexOf(alignmentMetaData.measureIndexes, measureIndex);
        if (indexOfMeasure < 0) { return; }
        for (int i = indexOfMeasure, n = alignmentMetaData.measureIndexes.Length; i < n; i++)
        {
            alignmentMetaData.measureStartTimesInAudioSec[i] += (float)diff.TotalSeconds;
        }
        musicScoreAlignmentData.SetAlignmentMetaData(alignmentMetaData);
    }

    /// <summary>
    /// Sets the beats per second of a given time sync point and recalculates the audio positions
    /// of it and the subsequent time sync points.
    /// </summary>
    /// <param name="musicScoreAlignmentData">The meta data to adjust.</param>
    /// <param name="measureIndex">The measure whose timing should be modified.</param>
    /// <param name="newBeatsPerSecond">The new tempo of the measure with the specified measure index as well as consecutively following measures.</param>
    /// <param name="timeGrid">The time grid for the current sheet music.</param>
    public static void SetMeasureBeatsPerSecond(this XmlExerciseData musicScoreAlignmentData, int measureIndex, double newBeatsPerSecond, MusicScoreTimeGrid timeGrid)
    {
        //Set new beats per second
        var syncPoint = timeGrid.synchronizationPoints.Find(m => m.rolledOutMeasureIndex == measureIndex);
        if (syncPoint == null)
        {
            return;
        }

        // The tempo must be set before positions are recalculated, since the new positions are
        // derived from it.
        syncPoint.beatsPerSecond = newBeatsPerSecond;
        // Only this sync point and later ones are recalculated, so earlier audio positions stay
        // where they are.
        var syncPoints = timeGrid.synchronizationPoints.Where(m => m.rolledOutMeasureIndex >= measureIndex).ToList();

        MusicScoreTimeGrid.RecalculateAudioPositionsForSyncPoints(syncPoints);

        var metaData = GenerateAlignmentMetaData(musicScoreAlignmentData.MusicXmlScore, timeGrid);
        musicScoreAlignmentData.SetAlignmentMetaData(metaData);
    }
    #endregion

    #region boolean checks for measure duration calculation, FORCE ALIGNMENT ONLY

    /// <summary>
    /// Check if the measure timings in the alignment implies the differences between the measure indexes
    /// is more than 1. This situation may arise in cases where the author has deliberately "id-ed"
    /// a couple of measures, therein the mxml defines 4 measures, however in reality there is music applicable
    /// to more than 4 measures. Such a situation may also arise where the pickup measure is actually identified as a full measure.
    /// In such cases, we need to calculate the aggregate of the measures within the time consumed to derive a tempo.
    /// </summary>
    /// <param name="part">The part.</param>
    /// <param name="musicScoreAlignmentData">The music score alignment data.</param>
    /// <returns><c>true</c> if [is sparsely mapped measure case] [the specified part]; otherwise, <c>false</c>.</returns>
    public static bool IsSparselyMappedMeasureCase(MusicScore.Part part, AlignmentMetaData musicScoreAlignmentData)
    {
        // With fewer than two timings there is no interval to compare, so the result is false.
        if (musicScoreAlignmentData == null || musicScoreAlignmentData.measureStartTimesInAudioSec.Length < 2)
        {
            return false;
        }
        // The limit, 0.15, is a spread of seconds per quarter note across the whole alignment.
        var threshold = 0.15f;
        var durationResult = new List<float>();

        //with gap over threshold check this..
        for (int i = 1; i < musicScoreAlignmentData.measureIndexes.Length; i++)
        {
            var dur = musicScoreAlignmentData.measureStartTimesInAudioSec[i] - musicScoreAlignmentData.measureStartTimesInAudioSec[i - 1];
            var currentMeasureIndex = musicScoreAlignmentData.measureIndexes[i];
            var previousMeasureIndex = musicScoreAlignmentData.measureIndexes[i - 1];
            // Negative measure indexes are skipped, so only pairs where both sides are mapped
            // contribute.
            if (currentMeasureIndex >= 0 && previousMeasureIndex >= 0)
            {
                var totalBeatsInMeasures = 0.0f;
                // Every measure from the previous mapped index up to the current one is summed.
                // Measures between two mapped entries therefore count toward the interval.
                for (int j = previousMeasureIndex; j < currentMeasureIndex; j++)
                {
                    totalBeatsInMeasures += (float)MusicScore.TimeSignatureExtensions.MeasureDurationInQuarterNotes(part.Measures[j]);
                }
                // Seconds per quarter note. For example, entries for measures 0 and 2 that are 4 s
                // apart, spanning two 4/4 measures (8 quarters), give 0.5.
                var ratio = dur / totalBeatsInMeasures;
                durationResult.Add(ratio);
            }
        }

        if (durationResult.Count == 0)
        {
            return false;
        }
        var diff = durationResult.Max() - durationResult.Min();
        return diff > threshold;
    }

    #endregion
    #region score length correction methods

    /// <summary>
    /// Corrects the frame selection, specifically designed to remove
    /// orphaned measures due to either transposition or minor discrepancies
    /// in structure.
    /// </summary>
    public static AlignmentMetaData CorrectScoreByFrameSelection(MusicScore.MusicScoreTab musicScoreTab, AlignmentMetaData alignmentMetaData)
    {
        // The passed instance is trimmed in place and returned. A null input is returned as null.
        var metaData = alignmentMetaData;
        if (metaData != null)
        {
            var maxIndex = musicScoreTab.TabMeasures.Count - 1;
            // Trimming happens only when some aligned index points past the last tab measure.
            if (metaData.measureIndexes.Max() > maxIndex)
            {
                // The arrays are cut at the first entry past the last tab index, so that entry and
                // everything after it are dropped. All three arrays are cut together to stay
                // parallel.
                var index = Array.FindIndex(metaData.measureIndexes, x => x > maxIndex);
                metaData.measureIndexes = metaData.measureIndexes.Take(index).ToArray();
                metaData.measureStartTimesInAudioSec = metaData.measureStartTimesInAudioSec.Take(index).ToArray();
                metaData.alignmentConfidences = metaData.alignmentConfidences.Take(index).ToArray();
            }
        }
        return metaData;
    }
    #endregion

    #region query/property methods

    /// <summary>
    /// Gets or sets the time grid.
    /// </summary>
    /// <value>
    /// The time grid.
    /// </value>
    public static MusicScoreTimeGrid TimeGrid { get; set; }

    /// <summary>
    /// Equivalent to TimeGrid.GetAudioTimeForRolledOutBeatTime, which needs to be converted to MSEC/TICKS.
    /// </summary>
    /// <param name="rolledOutBeat">The rolled out beat.</param>
    /// <returns>Audio time.</returns>
    public static TimeSpan GetAudioTimeFromRolledOutBeatTimes(double rolledOutBeat)
    {
        return TimeGrid.GetAudioTimeForRolledOutBeatTime(rolledOutBeat);
    }

    /// <summary>
    /// Gets the rolled out beat from audio time, which needs to be reversed with GetAudioTimeFromRolledOutBeatTimes.
    /// </summary>
    /// <param name="audioTime">The audio time.</param>
    /// <returns><see cref="double"/></returns>
    public static double GetRolledOutBeatFromAudioTime(TimeSpan audioTime)
    {
        // This is the inverse of GetAudioTimeFromRolledOutBeatTimes. Both read the static
        // TimeGrid.
        return TimeGrid.GetRolledOutBeatForAudioTime(audioTime);
    }

    /// <summary>
    /// Gets the score ticks for audio time.
    /// </summary>
    /// <param name="audioTime">The audio time.</param>
    /// <param name="ticksPerQuarter">The ticks per quarter.</param>
    /// <returns><see cref="int"/></returns>
    public static int GetScoreTicksForAudioTime(TimeSpan audioTime, int ticksPerQuarter)
    {
        var result = TimeGrid.GetScoreTicksForAudioTime(audioTime, ticksPerQuarter);
        return result;
    }

    /// <summary>
    /// Gets the time sync point at audio time.
    /// </summary>
    /// <param name="audioTime">The audio time.</param>
    /// <returns>Music score time sync point.</returns>
    private static MusicScoreTimeGrid.MusicScoreTimeSyncPoint GetTimeSyncPointAtAudioTime(TimeSpan audioTime)
    {
        var currentSyncPoint = TimeGrid.GetCurrentSyncPointAtAudioTime(audioTime);
        return currentSyncPoint;
    }

    /// <summary>
    /// Gets the rounded tempo from time sync point. Dependent on the method <see cref="GetTimeSyncPointAtAudioTime"/>.
    /// </summary>
    /// <param name="syncPoint">The synchronize point.</param>
    /// <returns><see cref="int"/></returns>
    private static int GetRoundedTempoFromTimeSyncPoint(MusicScoreTimeGrid.MusicScoreTimeSyncPoint syncPoint)
    {
        // Math.Round rounds halves to even, so 120.5 bpm shows as 120 and 121.5 as 122.
        var roundedTempo = (int)Math.Round(syncPoint.GetTempoBeatsPerMinute());
        return roundedTempo;
    }

    /// <summary>
    /// Gets the rounded tempo for audio time.
    /// </summary>
    /// <param name="audioTime">The audio time.</param>
    public static int GetRoundedTempoForAudioTime(TimeSpan audioTime)
    {
        var syncPoint = GetTimeSyncPointAtAudioTime(audioTime);
        return GetRoundedTempoFromTimeSyncPoint(syncPoint);
    }

    #endregion

}
