/*
 * Keeps one auto-pause hint in step with gameplay. It shows the hint for an auto-pause event that
 * the evaluator reports as failed, or is waiting on while that event is on screen. It hides the
 * hint on any other evaluated event, on evaluator reset, on leaving main gameplay and on a change
 * of exercise definition. Initialize wires the global and controller events and asks for the
 * song's evaluator, whose streams are then subscribed through one shared disposable set.
 */
using System;
using UniRx;
using Drasaren.WelEvaluator;
using Privaren.Utilities;
using Unit = Privaren.Utilities.Unit;

public static class AutoPauseHintManager
{
    private static Action<EvaluationResetArgs> evaluatorReset;
    private static readonly CompositeDisposable evaluatorDisposable = new CompositeDisposable();

    public static void Initialize()
    {
        // Unregistering before registering, here and for the exit event, keeps repeated Initialize
        // calls from adding a handler twice.
        GlobalEventSystem.UnregisterListener(GlobalEventSystem.GlobalEvent.ExerciseDefinitionChanged, HandleExerciseDefinitionChanged);
        GlobalEventSystem.RegisterListener(GlobalEventSystem.GlobalEvent.ExerciseDefinitionChanged, HandleExerciseDefinitionChanged);

        MainGameplayController.OnExitMainGameplay -= HandleExitMainGameplay;
        MainGameplayController.OnExitMainGameplay += HandleExitMainGameplay;

        ExerciseSong.DoWithSongAndEvaluatorWhenInitialized(HandleEvaluatorInitialized);
    }

    /// <summary>
    /// The evaluator starts or stops waiting at an auto-pause event: while it waits for an event
    /// that is on screen (the blocks give it a screen position), the hint for that event shows;
    /// otherwise the hint hides.
    /// </summary>
    public static void NotifyAutoPause(AutoPauseArgs pauseArguments, Func<ExerciseEvent, UnityEngine.Vector2?> getScreenPosition)
    {
        if (!pauseArguments.Waiting || pauseArguments.Event == null || getScreenPosition(pauseArguments.Event) == null)
        {
            AutoPauseHint.Hide();
            return;
        }
        var song = LanleTor.Instance.GetExerciseSong();
        // Linear search for the event's index in the song; if the event is not found, the hint is
        // left as it was.
        for (int i = 0; i < song.GetExerciseEventCount(); i++)
        {
            if (song[i] == pauseArguments.Event)
            {
                AutoPauseHint.Show(i);
                return;
            }
        }
    }

    private static void HandleExerciseDefinitionChanged(object sender, string eventArgs)
    {
        HandleExitMainGameplay();
    }

    private static void HandleExitMainGameplay()
    {
        AutoPauseHint.Hide();
    }

    private static void HandleEvaluatorInitialized(ExerciseSong exerciseSong, WelEvaluator welEvaluator)
    {
        // Clear disposes the subscriptions to any earlier evaluator, so only the newest one drives
        // the hint.
        evaluatorDisposable.Clear();
        evaluatorDisposable.Add(welEvaluator.EventEvaluated.Subscribe(HandleSongMarksEvaluated));

        // The reset handler is built once and cached, so every evaluator gets the same delegate.
        evaluatorDisposable.Add(welEvaluator.AllEventsReset.Subscribe(evaluatorReset ?? (evaluatorReset = _ => AutoPauseHint.Hide())));
    }

    private static void HandleSongMarksEvaluated(EventSuccessAndTiming obj)
    {
        if (!MainGameplayController.Instance.InMainGamePlay)
        {
            // Not active, do nothing
            return;
        }

        if (obj.Event.Type.IsMetaEvent())
        {
            return;
        }

        // Only a failed auto-pause event shows its hint; any other non-meta result, including a
        // passed auto-pause event, hides it.
        if (obj.Event.IsAutoPauseEvent && !obj.Success)
        {
            AutoPauseHint.Show(obj.EventId);
        }
        else
        {
            AutoPauseHint.Hide();
        }
    }
}
