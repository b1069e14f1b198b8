/*
 * Builds a playable exercise from a backing track as one observable chain. The chain reads the
 * track duration and fails with ExerciseCreationException if it exceeds GEaJDTf.SongMaxLength.
 * Otherwise it runs audio analysis, then, on the thread pool, turns an empty exercise for the
 * instrument into a tab that VLaZXce.CreateExercise fills from the analysis data. An optional
 * progress sink gets a message at each stage, and the static notificationsManager is passed into
 * the analysis.
 */
using System;
using UniRx;
using UnityEngine;
using LSG;
using System.Linq;

public static class BackingTrackExerciseFactory
{
    public static NotificationsManager notificationsManager;

    public class ExerciseCreationException : Exception
    {
        public ExerciseCreationException(string message) : base(message) {}
    }

    public static UniRx.IObservable<VLaZXce.KCTGLFA> CreateFromBackingTrack(SongAudioLink audioLink, MusicTyping.ChordContours transcriptionType, Instrument instrument, UniRx.IProgress<string> progress = null)
    {
        return BackingTrackLoader.GetDuration(audioLink)
        .DoOnSubscribe(() => progress?.Report("Loading background track"))
        .ContinueWith(x => {

            if (x > GEaJDTf.SongMaxLength)
            {
                var s = string.Format("Backing track is too long, maximum duration is {0:F0} minutes.",
                                                                                  GEaJDTf.SongMaxLength.TotalMinutes);
                // Throwing here ends the chain, so analysis is never started for an over-long
                // track.
                return Observable.Throw<TimeSpan>(new ExerciseCreationException(s));
            }
            else
            {
                return Observable.Return(x);
            }
        })
        .ContinueWith(_ =>
        {
            progress?.Report("Analysing audio");
            return KRVCcZe.AnalyzeAsync(audioLink, notificationsManager);
        })
        .ObserveOn(Scheduler.ThreadPool)
        .Select(analysisResult =>
        {
            // This runs after ObserveOn(Scheduler.ThreadPool), so exercise creation happens off
            // the calling thread.
            progress?.Report("Creating exercise");

            var exercise   = EditableExercise.CreateNew(instrument);
            var tab        = MusicScore.MusicScoreTab.ConvertFromPart(exercise.Score.Parts[0]);
            // Writes the analysis id back onto the caller's audioLink object, a side effect that
            // outlives the returned observable.
            audioLink.ExtractedAudioDataId = analysisResult.MetaData.Id;

            return VLaZXce.CreateExercise(new VLaZXce.CHAYfIe(tab, exercise, analysisResult.AnalysisData), transcriptionType);
        });
    }
}
