/*
 * Sums counts of correctly played events per timing category from one array or from several song
 * progress records into five counters. Both constructors allocate the counters before adding data.
 * The class reports the total and each category's share relative to the largest category.
 */
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using DurationBasedSongProgressInfo = SongPlayInformation;
using TimingCategory = GradeBitTimings;

public class TimingResults {
    int[] EventTimings;

    public TimingResults(int[] timings) {
        Constructor();
        AddTimingData(timings);
    }

    public TimingResults(List<DurationBasedSongProgressInfo> progressInfos) {
        Constructor();
        foreach (DurationBasedSongProgressInfo currentProgress in progressInfos) {
            AddTimingData(currentProgress.CorrectlyPlayedEventsByTiming);
        }
    }

    /// <summary>
    /// Sum of all timing events since their creation
    /// </summary>
    public int TotalEvents {
        get {
            return EventTimings.Sum();
        }
    }

    /// <summary>
    /// Max event count out of its timing categories
    /// </summary>
    public int MaxEventCount {
        get {
            return EventTimings.Max();
        }
    }

    public float AmountPercentage(TimingCategory timing) {
        int maxEvent = MaxEventCount;
        if (maxEvent > 0) {
            // The share is relative to the largest category, not the total. For example, counts of
            // 2 and a maximum of 8 give 0.25, and all-zero counts give 0.
            return EventTimings[(int) timing] / (float)(maxEvent);
        }
        return 0f;
    }

    void Constructor() {
        // There is one counter per timing category, indexed by casting the category to int.
        EventTimings = new int[5];
    }

    void AddTimingData(int[] timings) {
            // The input must hold at least five entries, and any entries beyond the fifth are
            // ignored.
            for (int i = 0; i < EventTimings.Length; ++i) {
                EventTimings[i] += timings[i];
            }
        }
}
