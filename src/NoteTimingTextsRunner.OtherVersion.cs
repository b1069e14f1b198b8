/*
 * Turns the song evaluator's results into floating feedback texts above the tab display. Once the
 * song and evaluator are ready, note and timing evaluations are subscribed to. A successful chord
 * shows a centred "Chord bonus!", other note results show their timing category or millisecond
 * offset, and bare timing results show "Partial". Timing texts first pass several filters, and
 * each text is placed at the event's ball hit position, raised by 0.5.
 */
using System;
using UnityEngine;
using Drasaren.WelEvaluator;
using UniRx;

public sealed class NoteTimingTextsRunner : MonoBehaviour {

    [SerializeField]
    private TabBlocks tabBlocks;

    [SerializeField]
    private NoteTimingTexts timingTexts;

    private bool timingTextsDisabled = false;

    private readonly CompositeDisposable subscriptions = new CompositeDisposable();


    private void Awake() {
        ExerciseSong.DoWithSongAndEvaluatorWhenInitialized(ListenToSong);
    }

    private void OnDestroy() {
        subscriptions.Clear();
    }


    private void ListenToSong(ExerciseSong song, WelEvaluator evaluator)
    {
        // Drops the subscriptions made for an earlier song, so handlers do not fire twice when
        // initialisation repeats.
        subscriptions.Clear();

        subscriptions.Add(evaluator.EventEvaluated.Subscribe(evaluation => HandleEvaluatedNote(song, evaluation)));
        subscriptions.Add(evaluator.EventTimingEvaluated.Subscribe(ev => HandleEvaluatedTiming(song, ev)));
        // The latest setting value is cached here and read in HandleEvaluatedTiming.
        subscriptions.Add(Settings.TimingTextsDisabled.Subscribe(isDisabled => timingTextsDisabled = isDisabled));
    }

    private void HandleEvaluatedNote(ExerciseSong song, EventSuccessAndTiming evaluation) {
        // NOTE: If we want in the future to give specific feedback for notes/chords based
        // on the timings of the separate notes, this behavior should not be changed but likely
        // the feedback logic should be done in addition to the current text display logic.
        if (evaluation.Event.Type == ExerciseEventType.Chord && evaluation.Success) {
            // This path skips the filters in HandleEvaluatedTiming, so the bonus shows even when
            // timing texts are disabled or user feedback is off.
            PlayTimingTextAnimation(song, evaluation.EventId, "Chord bonus!", true);
        } else {
            var timingEvaluation = new EventTiming(evaluation);
            HandleEvaluatedTiming(song, timingEvaluation, displayPartialEventsWeakerFeedback: false);
        }
    }

    /// <summary>
    /// The default of true applies to results from EventTimingEvaluated, which therefore show
    /// "Partial"; note results pass false to get the category text.
    /// </summary>
    private void HandleEvaluatedTiming(ExerciseSong song, EventTiming timingResult, bool displayPartialEventsWeakerFeedback = true) {
        if (AppController.Instance.NoFeedbackToUser)
            return;

        if (timingTextsDisabled)
            return;

        if (timingResult.EvaluationMode == EvaluationMode.Untimed)
            return;

        if (timingResult.TimingFeedbackAlreadyGiven)
            return;

        if (timingResult.Event.Type.IsMetaEvent())
            return;

        string displayText;
        if (displayPartialEventsWeakerFeedback) {
            displayText = "Partial";
        } else {
            // Raw milliseconds are shown only in development mode when the perfect-score cheat
            // mode is off.
            displayText = GetTimingText(song, timingResult.TimingOffset, timingResult.Event.Type, SettingsManager.Latest.UseGentleTimingTexts, AppSettings.DevelopmentMode && !AppSettings.CheatModeWithPerfectScores);
        }

        // GetTimingText returns null when the offset or song is missing or when the category has
        // no text, and nothing is shown in those cases.
        if (!string.IsNullOrEmpty(displayText))
            PlayTimingTextAnimation(song, timingResult.EventId, displayText);
    }


    public static string GetTimingText(
        ExerciseSong song, TimeSpan? timingOffset, ExerciseEventType eventType, bool useGentleTimingTexts, bool useMillisecondValues)
    {
        if (!timingOffset.HasValue || song == null)
            return null;

        if (useMillisecondValues) {
            // For example, an offset of -12.6 ms becomes "-13 ms".
            double milliseconds = Math.Round(timingOffset.Value.TotalMilliseconds);

            return string.Format("{0} ms", milliseconds);
        } else {
            TimingCategory category = song.GetTiming(timingOffset.Value, eventType);
            return GetTextForTimingCategory(category, useGentleTimingTexts);
        }
    }

    private static string GetTextForTimingCategory(TimingCategory category, bool useGentleTimingTexts) {
        // Gentle texts merge categories: both slight deviations read "Great" and both larger ones
        // read "Good".
        if (useGentleTimingTexts) {
            switch (category) //switch gentle timing texts:
            {
                case TimingCategory.Perfect:
                    return "Perfect!";
                case TimingCategory.BitEarly:
                case TimingCategory.BitLate:
                    return "Great";
                case TimingCategory.Early:
                case TimingCategory.Late:
                    return "Good";
                default:
                    return null;
            }
        } else {
            switch (category) {
                case TimingCategory.Early:
                    return "Early";
                case TimingCategory.BitEarly:
                    return "A bit early";
                case TimingCategory.Perfect:
                    return "Perfect!";
                case TimingCategory.BitLate:
                    return "A bit late";
                case TimingCategory.Late:
                    return "Late";
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Creates the timing text animation for the given note/event.
    /// </summary>
    private void PlayTimingTextAnimation(ExerciseSong song, int eventId, string timingText, bool horizontallyCentered = false) {
        // Events without a hit position get no text at all.
        Vector3? hitPositionMaybe = tabBlocks.GetBallHitPositionForEvent(song[eventId]);

        if (hitPositionMaybe.HasValue == false) {
            return;
        }

        var hitPositionVector = hitPositionMaybe.Value;
        hitPositionVector.y += 0.5f;

        if (horizontallyCentered) {
            // The midpoint of the event's span, e.g. a start of 2 s and an end of 3 s gives 2.5 s.
            // Only x moves there, so the raised hit height is kept.
            var timeBetweenStartAndEnd = (song[eventId].Time.Start + song[eventId].Time.End).ScaleBy(0.5);
            hitPositionVector.x = tabBlocks.GetBallTrajectoryPositionAtTime(timeBetweenStartAndEnd).x;
        }

        // Will not of course play if disabled.
        timingTexts.PlayTimingTextAnimation(hitPositionVector, timingText);
    }

}
