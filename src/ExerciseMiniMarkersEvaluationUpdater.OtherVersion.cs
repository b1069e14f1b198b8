/*
 * Keeps the minimap markers in step with live evaluation: once the song and evaluator are ready it
 * draws the whole exercise, redraws it when all events reset, and recolors single events with
 * success or failure colors as they are judged. Repaints only change pixels; a one-second timer
 * uploads the texture when a flag shows something changed, so many evaluations share one upload.
 */
using Drasaren.WelEvaluator;
using System;
using UniRx;
using UnityEngine;
using Privaren.Utilities;

public class ExerciseMiniMarkersEvaluationUpdater : MonoBehaviour
{
    /// <summary>
    /// Holds every subscription made in ListenToSong and is cleared on re-initialization and on
    /// destroy.
    /// </summary>
    readonly CompositeDisposable subscriptions = new CompositeDisposable();

    [SerializeField]
    ExerciseEventMiniMarkers miniMarkers;

    bool textureChanged = false;

    ExerciseSong exerciseSong;

    void Start()
    {
        ExerciseSong.DoWithSongAndEvaluatorWhenInitialized(ListenToSong);
    }

    void OnDestroy()
    {
        this.subscriptions.Clear();
    }

    void ListenToSong(ExerciseSong song, WelEvaluator evaluator)
    {
        // Clearing first drops the subscriptions for an earlier song, so repeated initialization
        // leaves no duplicate handlers.
        this.subscriptions.Clear();

        exerciseSong = song;

        miniMarkers.RenderExercise(exerciseSong);

        this.subscriptions.Add(
            evaluator.AllEventsReset.Subscribe(_ =>
            {
                miniMarkers.RenderExercise(exerciseSong);
            }));
         
        this.subscriptions.Add(
            evaluator.EventEvaluated.Subscribe(EvaluationsChanged));

        this.subscriptions.Add(
            Observable.Interval(TimeSpan.FromSeconds(1))
                      .Subscribe(_ =>
                      {
                          if (this.textureChanged)
                          {
                              this.miniMarkers.RefreshTexture();
                              this.textureChanged = false;
                          }
                      }));
    }

    /// <summary>
    /// These replace the instrument's per-string colors, so all strings of an evaluated event get
    /// one color.
    /// </summary>
    readonly Func<ExerciseEvent, int, UnityEngine.Color> getSuccessColorFunc = (ev, stringIndex) => ColorHandler.SuccessfullChordBlockColor;
    readonly Func<ExerciseEvent, int, UnityEngine.Color> getFailColorFunc = (ev, stringIndex) => ColorHandler.FailedChordBlockColor;

    void EvaluationsChanged(EventSuccessAndTiming result)
    {
        // With feedback turned off, evaluation results are not shown on the minimap.
        if(AdLessonController.Instance.NoFeedbackToUser)
        {
            return;
        }

        // Do not mark off unsuccessful auto pause events
        if(result.Event.IsAutoPauseEvent && !result.Success)
        {
            return;
        }

        if (result.Success)
        {
            this.miniMarkers.RenderSingleEvent(this.exerciseSong, result.Event, this.getSuccessColorFunc);
        }
        else
        {
            this.miniMarkers.RenderSingleEvent(this.exerciseSong, result.Event, this.getFailColorFunc);
        }

        // Read by the one-second timer, which uploads the texture and resets the flag.
        this.textureChanged = true;
    }
}
