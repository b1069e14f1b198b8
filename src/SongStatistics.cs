/*
 * Fills two bar graphs on a song's stats view: score history and timing accuracy. Initialize
 * reloads only when the song changes. Reload shows the loading state and draws empty graphs, then
 * asks ScoringHandler for stored scores. The callback hides the loading indicator and shows either
 * the failure state or the content. It then updates the score bars from the retrieved records and
 * the timing bars from the current song's records.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SongStatistics : MonoBehaviour
{
    private static readonly Color PerfectColor = new Color(0.52156866f, 0.7647059f, 0.1882353f);

    /// <summary>
    /// Bar counts fixed by the label arrays below; MinBarValue is the floor applied to every drawn
    /// bar.
    /// </summary>
    private const int ScoreBarCount = 15;
    private const int TimingBarCount = 5;
    private const float MinBarValue = 0.1f;

    public Fader LoadingIndicator;
    public Fader LoadingFailed;
    public Fader Content;

    public BarGraphView TimingGraph;
    public BarGraphView ScoreHistoryGraph;

    public SongData SongData { get; private set; }

    public void Initialize(SongData songData) 
    {
        // Skips a reload when the same song data is passed again.
        if (this.SongData == songData)
        {
            return;
        }

        this.SongData = songData;
        Reload();
    }

    public void Reload()
    {
        LoadingIndicator.Show();
        LoadingFailed.Hide();
        Content.Hide();
        SetupGraphs();
    }

    public void SetupGraphs()
    {
        string[] timingLabels = new [] {"Early", string.Empty, "Perfect", string.Empty, "Late"};
        // Zero-filled arrays draw empty bars until the records arrive.
        float[] timingStats = new float[TimingBarCount];
        var timingColors = new[] {Theme.Accents.Orange1, Theme.Accents.Gold, PerfectColor, Theme.Accents.Gold, Theme.Accents.Orange1};
        TimingGraph.SetupGraph("Timing Accuracy", timingLabels, timingStats, timingColors);

        string[] scoreLabels = new [] {"1", string.Empty, "5", string.Empty, "10", string.Empty, "15"};
        float[] scoreStats = new float[ScoreBarCount];
        ScoreHistoryGraph.SetupGraph("Score History", scoreLabels, scoreStats);
        
        ScoringHandler.Instance.RetrieveScores(SongData, OnCurrentSongRecordsHistoryLoaded);
    }

    private void OnCurrentSongRecordsHistoryLoaded(List<AbstractSongPlayInformation> records)
    {
        // The callback can arrive after the component is destroyed; Unity's overloaded equality
        // then reports it as null.
        if (this == null)
        {
            return;
        }

        LoadingIndicator.Hide();

        if (records == null)
        {
            LoadingFailed.Show();
            return;
        }

        Content.Show();

        // Score graph
        var scorePerSong = ComputeScoreHistory(records);

        var scoreStats = new float[scorePerSong.Count];
        
        // Get highest score
        var highestScore = 0;
        // Only the first 15 history entries count toward the highest score and get bars.
        for (var i = 0; i < scorePerSong.Count && i < ScoreBarCount; i++)
        {
            if (scorePerSong[i] > highestScore)
            {
                highestScore = scorePerSong[i];
            }
        }
        
        // Relative graph
        for (var i = 0; i < scorePerSong.Count && i < ScoreBarCount; i++)
        {
            // When every score is 0, all bars fall back to the minimum height.
            if (highestScore == 0)
            {
                scoreStats[i] = MinBarValue;
                continue;
            }
            
            // Bars are relative to the best score. For example, with a best of 200, 100 gives 0.5,
            // and 10 gives 0.05, raised to 0.1.
            scoreStats[i] = Mathf.Max((float) scorePerSong[i] / highestScore, MinBarValue);
        }
        
        ScoreHistoryGraph.UpdateBarValues(scoreStats);

        // Timing graph
        var currentSongRecords = ScoringHandler.Instance.CurrentSongRecords;
        var correctlyPlayedEventsByTiming = new int[TimingBarCount];

        foreach (var songRecord in currentSongRecords)
        {
            if (songRecord == null) 
            {
                continue;
            }
            for (var i = 0; i < songRecord.CorrectlyPlayedEventsByTiming.Length; i++)
            {
                correctlyPlayedEventsByTiming[i] += songRecord.CorrectlyPlayedEventsByTiming[i];
            }
        }

        // Clamping to 1 keeps the division defined when no events were counted, so every bar then
        // gets the minimum.
        var eventsWithHigestTimingAccuracy = Mathf.Max(correctlyPlayedEventsByTiming.Max(), 1); // Make sure the divident is not zero

        var timingStats = new float[correctlyPlayedEventsByTiming.Length];
        for (var i = 0; i < correctlyPlayedEventsByTiming.Length; i++)
        {
            // Counts {0,2,8,2,0} give {0.1,0.25,1,0.25,0.1} after the minimum floor.
            timingStats[i] = Mathf.Max((float) correctlyPlayedEventsByTiming[i] / eventsWithHigestTimingAccuracy, MinBarValue);
        }

        TimingGraph.UpdateBarValues(timingStats);
    }

    /// <summary>
    /// Walks from the last record to the first, summing records into one entry while the part index
    /// rises. A part index not above the previous one starts a new entry. The record starting an
    /// entry sets currentPart to its own part index. Parts 0,1,0,1 in walk
    /// order give two sums. An empty list gives one entry of 0.
    /// </summary>
    private List<int> ComputeScoreHistory(List<AbstractSongPlayInformation> records)
    {
        List<int> history = new List<int>();

        if (records == null)
        {
            return history;
        }

        // Starting at -1 means the first record's part index, 0 or above, continues the sum rather
        // than starting a new entry.
        int currentPart = -1;
        int runningScore = 0;

        for (int i = records.Count - 1; i >= 0; i--)
        {
            if (records[i] == null)
            {
                continue;
            }

            if (records[i].SongPartIndex <= currentPart)
            {
                history.Add(runningScore);

                runningScore = records[i].Score;
            }
            else
            {
                runningScore += records[i].Score;
            }
            currentPart = records[i].SongPartIndex;
        }

        history.Add(runningScore);

        return history;
    }
}
