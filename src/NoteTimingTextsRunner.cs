/*
 * Shows a floating timing text such as "A bit late" above the note for evaluated exercise events.
 * Awake registers ListenToSong, which replaces any earlier subscription with one to the
 * evaluator's EventEvaluated. Each result goes through HandleEvaluatedNote, which skips
 * recordings, meta events and no-feedback lessons, builds the text with GetTimingText, and passes
 * it to NoteTimingTexts placed above the note's ball hit position.
 */
using System;
using UniRx;
using UnityEngine;
using Drasaren.WelEvaluator;
using EventSuccessAndTiming = Drasaren.WelEvaluator.EventSuccessAndTiming;

public class NoteTimingTextsRunner : MonoBehaviour
{
    [SerializeField]
    private TabBlocks tabBlocks;
    [SerializeField]
    private NoteTimingTexts timingTexts;

    private readonly CompositeDisposable subscriptions = new CompositeDisposable();

    void Awake()
    {
        ExerciseSong.DoWithSongAndEvaluatorWhenInitialized(ListenToSong);
    }

    private void OnDestroy()
    {
        subscriptions.Clear();
    }

    private void ListenToSong(ExerciseSong song, WelEvaluator evaluator)
    {
        // Clearing first keeps a second initialisation from leaving two subscriptions, which would
        // play each text twice.
        subscriptions.Clear();
        subscriptions.Add(evaluator.EventEvaluated.Subscribe(result => HandleEvaluatedNote(song, result)));
    }

    private void HandleEvaluatedNote(ExerciseSong song, EventSuccessAndTiming result)
    {
        if(AdLessonController.Instance.NoFeedbackToUser)
            return;
        
        if (result.EvaluationMode == Drasaren.WelEvaluator.EvaluationMode.playingRecording)
            return;
            
        if (result.Event.Type.IsMetaEvent())
            return;

        bool showSimplifiedTexts = !MainGameplayController.Instance.IsTimingTextsEnabled();
        // In development mode, unless perfect-score cheat mode is on, raw millisecond offsets
        // replace the category words.
        bool showMillisecondsAsGood = PrivarenSettings.DevelopmentMode && !PrivarenSettings.CheatModeWithPerfectScores;
        string text = GetTimingText(song, result.TimingOffset, result.Event.Type, showSimplifiedTexts, showMillisecondsAsGood);
        if (!string.IsNullOrEmpty(text))
        {
            PlayTimingTextAnimation(song, result.EventId, text);
        }
    }

    public static string GetTimingText(ExerciseSong song, TimeSpan? timingOffset, ExerciseEventType eventType,
        bool showSimplifiedTexts, bool showMillisecondsToPlayer)
    {

        // A null offset yields null, so nothing is shown for events without timing.
        if (timingOffset == null || song == null)
            return null;

        if (showMillisecondsToPlayer)
        {
            // An offset of 12.6 ms gives "13 ms"; Math.Round rounds midpoints to even, so 12.5
            // gives "12 ms".
            return Math.Round(timingOffset.Value.TotalMilliseconds) + " ms";
        }
        
        var timingCategory = song.GetTiming(timingOffset.Value, eventType);
        return GetTextForTimingCategory(timingCategory, showSimplifiedTexts);
    }

    private static string GetTextForTimingCategory(GradeBitTimings timingCategory, bool showSimplifiedTexts)
    {
        // Simplified mode maps both bit categories to "Great" and early or late to "Good"; Perfect
        // and any other category fall through to the full list.
        if (showSimplifiedTexts)
        {
            switch (timingCategory)
            {
                case GradeBitTimings.BitEarly:
                case GradeBitTimings.BitLate:
                    return "Great";
                case GradeBitTimings.Early:
                case GradeBitTimings.Late:
                    return "Good";
            }
        }

        switch (timingCategory)
        {
            case GradeBitTimings.Early:
                return "Early";
            case GradeBitTimings.BitEarly:
                return "A bit early";
            case GradeBitTimings.Perfect:
                return "Perfect!";
            case GradeBitTimings.BitLate:
                return "A bit late";
            case GradeBitTimings.Late:
                return "Late";
            default:
                // Unknown categories return null, which HandleEvaluatedNote treats as nothing to
                // show.
                return null;
        }
    }

    // Plays the timing text ("early" etc) animation to show feedback on accuracy for a note.
    private void PlayTimingTextAnimation(ExerciseSong song, int eventIndex, string timingText)
    {
        Vector3? hit = tabBlocks.GetBallHitPositionForEvent(song[eventIndex]);
        if (!hit.HasValue)
            return;
        Vector3 pos = hit.Value;
        // The text is lifted half a unit above the hit point; NoteTimingTexts then adds its own
        // offset along the tilted up axis.
        pos.y += 0.5f;
        timingTexts.PlayTimingTextAnimation(pos, timingText);
    }
}
