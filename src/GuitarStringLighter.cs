/*
 * Lights a guitar string red when the evaluator reports it was played wrongly, and turns it white
 * again once its time runs out. Start registers ListenToSong, which subscribes
 * HighlightStringIfNeeded to evaluated events. That handler sets the string's colour and its entry
 * in lightTimeLeft, and Update counts those entries down every frame and clears the colour when
 * one reaches zero. OnDestroy disposes the subscription.
 */
using System;
using UniRx; // Note: for some reason, need to have this instead of System.Reactive as namespace
using UnityEngine;
using Drasaren.WelEvaluator;
using EventSuccessAndTiming = Drasaren.WelEvaluator.EventSuccessAndTiming;

public class GuitarStringLighter : MonoBehaviour
{
    [SerializeField]
    private GtrStringObjects gtrStringsRef;
    /// <summary>
    /// Remaining highlight time for each of six strings, indexed by string number; zero means the
    /// string is not lit, so WrongStringIndex must fall in 0..5.
    /// </summary>
    private readonly TimeSpan[] lightTimeLeft = new TimeSpan[6] ;

    private IDisposable evaluationSubscription;

    private static readonly TimeSpan HighlightMinDuration = TimeSpan.FromSeconds(0.3);
    private static readonly Color clearColor = Color.white;
    /// <summary>The colour of a string highlighted by the song (TabBlocks).</summary>
    public static readonly Color HighlightStringColor = Color.green;
    private static readonly Color wrongStringColor = Color.red;

    private void Start()
    {
        ExerciseSong.DoWithSongAndEvaluatorWhenInitialized(ListenToSong);
    }

    private void OnDestroy()
    {
        Disposable.SafeDispose(ref evaluationSubscription);
    }

    private void Update()
    {
        for (int i = 0; i < lightTimeLeft.Length; ++i)
        {
            // Entries already at zero are skipped, so the clear colour is set only once per
            // highlight.
            if (lightTimeLeft[i] <= TimeSpan.Zero)
                continue;

            var newTime = lightTimeLeft[i] - Time.deltaTime.SecondsToTimeSpan();
            if (newTime > TimeSpan.Zero)
            {
                lightTimeLeft[i] = newTime;
            }
            else
            {
                lightTimeLeft[i] = TimeSpan.Zero;
                gtrStringsRef.SetGuitarStringColor(i, clearColor);
            }
        }
    }

    public void ListenToSong(ExerciseSong song, WelEvaluator evaluator)
    {
        evaluationSubscription = evaluator.EventEvaluated.Subscribe(HighlightStringIfNeeded);
    }

    private void HighlightStringIfNeeded(EventSuccessAndTiming result)
    {
        if (!isActiveAndEnabled)
            return;

        if (AdLessonController.Instance.NoFeedbackToUser)
            return;

        // If there is a bass score, ignore warnings for reading from wrong instrument track (because that can happen normally).
        int minLevelForBass = ProfileManager.CurrentInstrument == Instrument.Bass ? 1 : 0;
        // A guitar player gets wrong-instrument warnings ignored only on level-0 songs, a bass
        // player on levels 0 and 1.
        bool ignoreWrongInstrumentWarnings = MainGameplayController.Instance != null && MainGameplayController.Instance.LoadedSongData != null &&
            MainGameplayController.Instance.LoadedSongData.Level <= minLevelForBass;

        if (result.WrongStringIndex != null && (ignoreWrongInstrumentWarnings || result.WrongStringKind != EventSuccessAndTiming.WrongStringType.WrongInstrument))
        {
            int wrongStringNum = result.WrongStringIndex.Value;
            // The string stays lit for the event's duration but at least 0.3 s; for example, a 0.1
            // s note stays red for 0.3 s, and another wrong hit restarts the timer.
            lightTimeLeft[wrongStringNum] = result.Event.Time.Duration.Max(HighlightMinDuration);
            gtrStringsRef.SetGuitarStringColor(wrongStringNum, wrongStringColor);
        }
    }
}
