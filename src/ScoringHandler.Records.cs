using System;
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

    /// <summary>What an evaluated event of the play brought: where it starts, played or not, its timing, the points it scored.</summary>
    private struct EvaluatedEvent
    {
        public readonly TimeSpan Start;
        public readonly bool Played;
        public readonly bool Timed;
        public readonly GradeBitTimings Grade;
        public readonly int Points;
        public readonly bool Chord;

        public EvaluatedEvent(TimeSpan start, bool played, bool timed, GradeBitTimings grade, int points, bool chord)
        {
            Chord = chord;
            Start = start;
            Played = played;
            Timed = timed;
            Grade = grade;
            Points = points;
        }
    }

    private readonly List<EvaluatedEvent> evaluatedEvents = new List<EvaluatedEvent>();

    /// <summary>
    /// The song has ended (before its end screen opens): one record a part played, from the events
    /// evaluated in it (its points, its events, the played ones by timing, Early to Late), kept in
    /// the player's history (SongPlayRecords) and sent to the server.
    /// </summary>
    private void RecordPlayedParts()
    {
        var controller = MainGameplayController.Instance;
        var exercise = LanleTor.Instance.GetExerciseSong().Exercise;
        if (controller == null || controller.LoadedSongData == null || controller.LoadedPartIds == null || exercise == null)
        {
            return;
        }
        var song = new SongData(controller.LoadedSongData, EvaluationInput.Latest.LoadedSongData.SongAndScore.Score);
        var sent = new List<AbstractSongPlayInformation>();
        foreach (int partId in controller.LoadedPartIds)
        {
            var part = exercise.PartInfoById(partId);
            if (part == null)
            {
                continue;
            }
            int points = 0;
            var timing = new int[5];
            foreach (var evaluated in evaluatedEvents)
            {
                if (evaluated.Start < part.Range.Start || evaluated.Start >= part.Range.End)
                {
                    continue;
                }
                points += evaluated.Points;
                if (evaluated.Played)
                {
                    timing[(int)(evaluated.Timed ? evaluated.Grade : GradeBitTimings.Perfect)]++;
                }
            }
            var record = new SongPlayInformation(song, partId, points, part.NonMetaEventCount, DateTime.UtcNow, !SongStoppedDueToUserFailing, timing);
            currentSongRecords.Add(record);
            SongPlayRecords.RecordSongPlay(record);
            sent.Add(record);
        }
        // The song task being played (a mission's or the daily lesson's) takes its progress from the parts.
        var task = MissionManager.CurrentTask as SongTask;
        if (task != null && task.SongId == controller.LoadedSongData.SongId)
        {
            task.UpdateProgress(currentSongRecords);
        }
        // Its stars count toward today's goal, as the server counts the scores sent.
        int stars = 0;
        sent.ForEach(record => stars += record.StarCount);
        DailyGoalManager.AddCount(DailyGoalType.Stars, stars);
        // A song of the daily lesson adds its events (those of the parts played, the right ones) and of them the
        // chords to the lesson's metrics.
        if (DailyLesson.IsStageRunning)
        {
            int events = 0;
            currentSongRecords.ForEach(record => events += record.EventsInPart);
            DailyLesson.UpdateMetrics(events, CurrentSongTotalCorrectlyPlayedEvents, evaluatedEvents.FindAll(e => e.Chord).Count, evaluatedEvents.FindAll(e => e.Chord && e.Played).Count);
        }
        ScoresHelper.SendScores(sent);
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
