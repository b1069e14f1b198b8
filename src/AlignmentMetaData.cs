/*
 * Holds a score-to-audio alignment as three parallel arrays: a measure index, an audio start time
 * in seconds, and a confidence value for each alignment point. The constructor rejects the data if
 * any array is null, the arrays are empty, or their lengths differ. An instance can be built by
 * Json.NET through the annotated constructor. It can then be turned into score-position sync
 * points, deep-copied, printed, or packed into a nested dictionary for export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;

[Serializable]
public class AlignmentMetaData {

    [Newtonsoft.Json.JsonConstructor]
    public AlignmentMetaData(int[] measureIndexes,
                             float[] measureStartTimesInAudioSec,
                             float[] alignmentConfidences) {
        // Null is checked before the lengths, because reading Length on a null array would throw a
        // NullReferenceException instead of this clearer error.
        if (measureIndexes == null || measureStartTimesInAudioSec == null || alignmentConfidences == null) {
            throw new ArgumentException("Incomplete alignment meta data.");
        }
        if (measureIndexes.Length == 0) {
            throw new ArgumentException("Zero alignment points.");
        }
        // All three arrays must have the same length so that index i refers to the same alignment
        // point in each of them.
        if (measureIndexes.Length != measureStartTimesInAudioSec.Length ||
            measureIndexes.Length != alignmentConfidences.Length) {
            throw new ArgumentException("AlignmentMetaData: " +
                                        "scoreMeasureIndexes.Length != measureStartTimesInAudioSec.Length || " +
                                        "scoreMeasureIndexes.Length != alignmentConfidences.Length");
        }
        this.measureIndexes = measureIndexes;
        this.measureStartTimesInAudioSec = measureStartTimesInAudioSec;
        this.alignmentConfidences = alignmentConfidences;
    }

    /// <summary>
    /// These setters are internal, so code in the same assembly can replace an array without going
    /// through the constructor's length checks.
    /// </summary>
    public int[] measureIndexes { get; internal set; }

    public float[] measureStartTimesInAudioSec { get; internal set; }

    public float[] alignmentConfidences { get; internal set; }

    public IEnumerable<ScorePositioned<TimeSpan> /* Audio time in seconds */> GetScoreToAudioSyncPoints(int labelIndexOffset) {
        // The measure of each sync point is labelIndexOffset plus the time's position, not the
        // value in measureIndexes; confidences are ignored. For example, an offset of 10 with
        // three start times gives measures 10, 11 and 12, and the other two ScorePosition
        // arguments are 0.
        return measureStartTimesInAudioSec.Select(TimeExtensions.SecondsToTimeSpan).Select((t, i) => new ScorePositioned<TimeSpan>(new ScorePosition(labelIndexOffset + i, 0, 0), t));
    }

    /// <summary>A copy with its own arrays, so that changing the copy leaves this one as it is.</summary>
    public AlignmentMetaData DeepClone() {
        // Building the copy through the constructor runs the same validation on the cloned arrays.
        return new AlignmentMetaData((int[])measureIndexes.Clone(),
                                     (float[])measureStartTimesInAudioSec.Clone(),
                                     (float[])alignmentConfidences.Clone());
    }

    public override string ToString() {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < measureIndexes.Length; i++) {
            // Each point prints on its own line as the measure index, then the start time
            // converted from seconds to a TimeSpan.
            sb.AppendLine(measureIndexes[i] + ": " + TimeExtensions.SecondsToTimeSpan(measureStartTimesInAudioSec[i]));
        }
        return sb.ToString();
    }

    public System.Collections.IDictionary ToDictionary() {
        Dictionary<string, object> metaData = new Dictionary<string, object>();

        metaData.Add("alignerVersion", "0.2");

        Dictionary<string, object> jsonAlignmentData = new Dictionary<string, object>();
        // The three arrays go under "data", keyed by the constructor parameter names. They are
        // stored by reference, so changing them later also changes the returned dictionary.
        jsonAlignmentData.Add("measureIndexes", measureIndexes);
        jsonAlignmentData.Add("measureStartTimesInAudioSec", measureStartTimesInAudioSec);
        jsonAlignmentData.Add("alignmentConfidences", alignmentConfidences);

        metaData.Add("data", jsonAlignmentData);

        return metaData;
    }
}
