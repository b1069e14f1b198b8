/*
 * Loads a song's score history and fills two graphs. Initialize stores the song and the played
 * part indices and starts a reload, which shows a loading state and asks ScoringHandler for up to
 * 15 records; the callback then shows either the failure state or the content. The score graph
 * plots one bar per attempt, and the timing graph plots how many correct events in the current
 * song's records fell into each timing rating.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class SongStatistics : MonoBehaviour
{
    public TSConMusicData SongData { get; private set; }

    private const int ScoreBarCount = 15;
    private const int TimingBarCount = 5;

    public Fader LoadingIndicator;
    public Fader LoadingFailed;
    public Fader Content;

    public BarGraph TimingGraph;
    public BarGraph ScoreHistoryGraph;

    private int[] attemptedPartIndices;

    public void Initialize(TSConMusicData songData, int[] attemptedPartIndices)
    {
        // Casting to object makes this a reference comparison; the same song object skips the
        // reload, while a different one refreshes everything.
        if ((object)SongData == (object)songData)
            return;

        SongData = songData;
        this.attemptedPartIndices = attemptedPartIndices;
        Reload();
    }

    public void Reload()
    {
        LoadingIndicator.Show();
        LoadingFailed.Hide();
        Content.Hide();

        SingletonBehaviour<ScoringHandler>.Instance.RetrieveScores(SongData, OnCurrentSongRecordsHistoryLoaded, attemptedPartIndices, ScoreBarCount);
    }

    private SongStatisticsGraphData[] GetScoreHistoryGraphData(IList<SongRecord> history, int? maxGraphBarsToAdd = null)
    {
        List<SongStatisticsGraphData> data = new List<SongStatisticsGraphData>();

        if (history == null || history.Count == 0)
        {
            return data.ToArray();
        }

        history = history.Where(historyPoint => historyPoint != null).OrderBy(historyPoint => historyPoint.TimeStamp).ToList();

        // With several parts, consecutive records whose part index rises form one attempt with
        // summed scores; a part index not above the previous one starts a new bar. Example: parts
        // 0,1,2,0,1 scoring 10,20,30,5,5 give bars 60 and 10.
        if (attemptedPartIndices.Length > 1)
        {
            var current = history[0].SongPartIndex;
            var sum = history[0].Score;
            for (int i = 1; i < history.Count; i++)
            {
                if (history[i].SongPartIndex <= current)
                {
                    data.Add(new SongStatisticsGraphData(sum));
                    sum = history[i].Score;
                }
                else
                {
                    sum += history[i].Score;
                }
                current = history[i].SongPartIndex;
            }

            data.Add(new SongStatisticsGraphData(sum));

            if (maxGraphBarsToAdd.HasValue)
            {
                // Keeps only the newest bars: 20 bars with a limit of 15 drop the first 5.
                data = data.Skip(Mathf.Max(0, data.Count - maxGraphBarsToAdd.Value)).ToList();
            }
        }
        else
        {
            if (maxGraphBarsToAdd.HasValue)
            {
                history = history.Skip(Mathf.Max(0, history.Count - maxGraphBarsToAdd.Value)).ToList();
            }

            data = history.Select(record => new SongStatisticsGraphData(record.Score)).ToList();
        }

        // Add labels
        if (data.Count > 0)
        {
            data.Last().Label = data.Last().Value.ToString();
        }

        return data.ToArray();
    }

    private void OnCurrentSongRecordsHistoryLoaded(List<SongRecord> history)
    {
        // The component may have been destroyed while scores loaded; Unity's null check on a
        // destroyed object stops the UI from being touched.
        if (this == null)
            return;

        LoadingIndicator.Hide();

        if (history == null)
        {
            LoadingFailed.Show();
            return;
        }

        Content.Show();

        // Score graph
        ScoreHistoryGraph.Plot(GetScoreHistoryGraphData(history, ScoreBarCount), true);

        // Timing graph
        int[] eventCountsPerTimingRating = new int[TimingBarCount];
        foreach (var songRecord in SingletonBehaviour<ScoringHandler>.Instance.CurrentSongRecords)
        {
            if (songRecord == null) continue;

            // Counts are matched by index to the five timing bars.
            for (int i = 0; i < songRecord.CorrectlyPlayedEventsByTiming.Length; i++)
            {
                eventCountsPerTimingRating[i] += songRecord.CorrectlyPlayedEventsByTiming[i];
            }
        }

        // The largest bin scales heights to 0–1, and the floor of 1 avoids dividing by zero when
        // nothing was played. Example: counts 2,4,8,4,2 give heights 0.25, 0.5, 1, 0.5, 0.25.
        var weigthScale = Mathf.Max(eventCountsPerTimingRating.Max(), 1);

        // Sorted timing types after the first become labels with every second one blank: positions
        // 0, 2 and 4 are labeled, 1 and 3 are empty.
        var timingBars = System.Enum.GetValues(typeof(Timing.TimingType))
            .Cast<Timing.TimingType>()
            .OrderBy(timingType => timingType)
            .Skip(1)
            .Select((timingType, index) => (index + 1) % 2 == 0 ? string.Empty : timingType.ToString())
            .ToArray();

        var colors = new Color[] { Colors.Badges.Orange1, Colors.Badges.Gold, Colors.Green, Colors.Badges.Gold, Colors.Badges.Orange1 };

        TimingGraph.Plot01(eventCountsPerTimingRating.Select((eventCount, index) => new SongStatisticsGraphData(eventCount / (float)weigthScale, timingBars[index], colors[index], eventCount.ToString())).ToArray(), true, null, false);
    }
}
