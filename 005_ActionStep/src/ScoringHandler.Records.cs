using System.Collections.Generic;

/// <summary>
/// The records of the song being played: one SongPlayInformation a played part, in the order
/// played, and what the end screens read from them (failure, correct notes, perfect parts,
/// timing).
/// </summary>
public partial class ScoringHandler
{
    private readonly List<SongPlayInformation> currentSongRecords = new List<SongPlayInformation>();

    public List<SongPlayInformation> CurrentSongRecords
    {
        get { return currentSongRecords; }
    }

    partial void ResetSongRecords()
    {
        currentSongRecords.Clear();
        SongStoppedDueToUserFailing = false;
    }

    /// <summary>Set when the song was stopped because the user missed too much.</summary>
    public bool SongStoppedDueToUserFailing { get; set; }

    /// <summary>Failed: stopped for failing, or some played part got no star.</summary>
    public bool PlayerFailedInSong()
    {
        return SongStoppedDueToUserFailing || currentSongRecords.Exists(record => record.StarCount == 0);
    }

    /// <summary>
    /// Stars earned in the song just played over the most its played parts can earn (three a
    /// part, as the star display shows), from 0 to 1; 0 when no part was played.
    /// </summary>
    public float GetLatestStarRatio()
    {
        if (currentSongRecords.Count == 0)
        {
            return 0f;
        }
        int stars = 0;
        foreach (var record in currentSongRecords)
        {
            stars += record.StarCount;
        }
        return (float)stars / (currentSongRecords.Count * 3);
    }

    public int GetLatestTotalScore()
    {
        return ScoreCalculator.TotalScore;
    }

    public int CurrentSongTotalCorrectlyPlayedEvents
    {
        get
        {
            int total = 0;
            foreach (var record in currentSongRecords)
            {
                total += record.TotalCorrectlyPlayedEvents;
            }
            return total;
        }
    }

    /// <summary>Correctly played events over all events of the played parts (0 to 1); 0 when none.</summary>
    public float CurrentSongCorrectNotesPercentage()
    {
        int events = 0;
        foreach (var record in currentSongRecords)
        {
            events += record.EventsInPart;
        }
        return events == 0 ? 0f : (float)CurrentSongTotalCorrectlyPlayedEvents / events;
    }

    /// <summary>Played parts in which every event was played correctly.</summary>
    public int HowManyPerfectPartsInCurrentlyPlayedSong()
    {
        return currentSongRecords.FindAll(record => record.TotalCorrectlyPlayedEvents == record.EventsInPart).Count;
    }

    /// <summary>The timing counts of all played parts added up.</summary>
    public KochavaMissionResultCollection CurrentSongTimingRecord
    {
        get
        {
            var timing = new int[5];
            foreach (var record in currentSongRecords)
            {
                if (record.CorrectlyPlayedEventsByTiming == null)
                {
                    continue;
                }
                for (int i = 0; i < timing.Length && i < record.CorrectlyPlayedEventsByTiming.Length; i++)
                {
                    timing[i] += record.CorrectlyPlayedEventsByTiming[i];
                }
            }
            return new KochavaMissionResultCollection(timing);
        }
    }
}
