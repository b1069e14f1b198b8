using System.Collections.Generic;
using MusicScore;

/// <summary>
/// Keeps a score's audio alignment in step with the tab editor's measures after bars were added,
/// removed or trimmed.
/// </summary>
public static class ScoreDataAdjuster
{
    /// <summary>
    /// Entries of measures the tab no longer has are dropped. Measures after the last aligned one
    /// get start times that go on at the pace of the last two aligned entries (seconds a measure),
    /// with confidence 0. No alignment (null) stays null.
    /// </summary>
    public static AlignmentMetaData AdjustMeasures(MusicScoreTab musicScoreTab, AlignmentMetaData alignment)
    {
        if (alignment == null || alignment.measureIndexes == null)
        {
            return alignment;
        }
        int measureCount = musicScoreTab.TabMeasures.Count;
        var indexes = new List<int>();
        var startTimes = new List<float>();
        var confidences = new List<float>();
        for (int i = 0; i < alignment.measureIndexes.Length; i++)
        {
            if (alignment.measureIndexes[i] < measureCount)
            {
                indexes.Add(alignment.measureIndexes[i]);
                startTimes.Add(alignment.measureStartTimesInAudioSec[i]);
                confidences.Add(alignment.alignmentConfidences[i]);
            }
        }
        int n = indexes.Count;
        if (n >= 2 && indexes[n - 1] > indexes[n - 2])
        {
            int lastIndex = indexes[n - 1];
            float lastStart = startTimes[n - 1];
            float secondsPerMeasure = (lastStart - startTimes[n - 2]) / (lastIndex - indexes[n - 2]);
            for (int measure = lastIndex + 1; measure < measureCount; measure++)
            {
                indexes.Add(measure);
                startTimes.Add(lastStart + (measure - lastIndex) * secondsPerMeasure);
                confidences.Add(0f);
            }
        }
        return new AlignmentMetaData(indexes.ToArray(), startTimes.ToArray(), confidences.ToArray());
    }
}
