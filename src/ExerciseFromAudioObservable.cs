/*
 * Builds an exercise from a song's backing audio as one observable pipeline. It reads the track
 * duration, fails with SongIsTooLongException when the duration is over the maximum, runs the
 * audio analysis, and then, on the thread pool, creates an empty song for the instrument and
 * passes its first part's tab, the song and the analysis data to VLaZXce.CreateExercise. Nothing
 * runs until subscription. The static notificationsManager is read inside the analysis step, so
 * its value at that moment is the one used.
 */
using System;
using System.Linq;
using DSPBase;
using MusicScore;
using Zenject;
using UniRx;

public static class ExerciseFromAudioObservable
{
    public static NotificationsManager notificationsManager;
    
    public static UniRx.IObservable<VLaZXce.KCTGLFA> CreateExercise(
        SongAudioLink song,
        MusicTyping.ChordContours settings,
        Instrument instrument,
        UniRx.IProgress<string> progress = null)
    {
        // Progress is optional, so each stage reports through this wrapper, which ignores messages
        // when no sink was given.
        Action<string> report = (message) =>
        {
            if (progress != null)
                progress.Report(message);
        };

        return BackingTrackLoader.GetDuration(song)
            .DoOnSubscribe(() => report("Loading background track"))
            .ContinueWith(ValidateSongLength)
            .ContinueWith(duration =>
            {
                report("Analysing audio");
                return KRVCcZe.AnalyzeAsync(song, notificationsManager);
            })
            .ObserveOn(Scheduler.ThreadPool)
            .Select(analysis =>
            {
                report("Creating exercise");
                EditableSong exercise = EditableSong.CreateEmpty(instrument);
                MusicScoreTab tab = MusicScoreTab.ConvertFromPart(exercise.Score.Parts.First());
                // Side effect on the caller's song: it keeps the id of the analysis metadata
                // produced for it.
                song.ExtractedAudioDataId = analysis.MetaData.Id;
                return VLaZXce.CreateExercise(new VLaZXce.CHAYfIe(tab, exercise, analysis.AnalysisData), settings);
            });
    }

    private static UniRx.IObservable<TimeSpan> ValidateDuration(TimeSpan duration, TimeSpan maxDuration)
    {
        // A duration exactly equal to the maximum passes.
        if (duration > maxDuration)
        {
            // F0 prints whole minutes, so a 15-minute limit reads "15 minutes".
            string message = string.Format(
                "Backing track is too long, maximum duration is {0:F0} minutes.", maxDuration.TotalMinutes);
            return Observable.Throw<TimeSpan>(new SongIsTooLongException(message));
        }

        return Observable.Return(duration);
    }

    private static UniRx.IObservable<TimeSpan> ValidateSongLength(TimeSpan duration) =>
        ValidateDuration(duration, GEaJDTf.SongMaxLength);

    public class SongIsTooLongException : Exception
    {
        public SongIsTooLongException(string message) : base(message)
        {
        }
    }
}
